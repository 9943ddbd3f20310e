/*
 * Shows the best distance so far in a Text on the same object, as "TOP", a line break, the label
 * from LeaderboardView.ScoreToLabel and "m". OnRegister subscribes to game state changes and reads
 * once. After that, only the End state triggers a new read, so the shown value changes when a run
 * finishes.
 */
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
	public class TopScoreView : GameActor
  {
    private Text _text;

    [Inject]
    public ProgressStateModel progressStateModel { get; set; }

    protected override void Awake()
    {
      base.Awake();

      _text = GetComponent<Text>();
    }

    protected override void Start()
    {
      base.Start();
      RemoveAllStates();
    }

    protected override void OnRegister()
    {
      base.OnRegister();
      Subscribe();
      ReadTopScore();
    }

    public override void Subscribe()
    {
      base.Subscribe();
      EventManager.Events.gameStateChanged += OnGameStateChangerd;
    }

    public override void Unsubscribe()
    {
      base.Unsubscribe();
      EventManager.Events.gameStateChanged -= OnGameStateChangerd;
    }

    private void OnGameStateChangerd(GameController.State newState)
    {
      if (newState == GameController.State.End)
      {
        ReadTopScore();
      }
    }
    private void ReadTopScore()
    {
      if (_text == null)
      {
        _text = GetComponent<Text>();
      }

      int topScore = progressStateModel.GetTopScore();
      if (GameController.Game != null)
      {
        // When a game exists, the run's distance, truncated to int, replaces the stored top score
        // if it is larger: a stored 850 and a distance of 912.7 show 912.
        topScore = Mathf.Max(progressStateModel.GetTopScore(), (int)GameController.Game.distance);
      }
      _text.text = "TOP\n" + LeaderboardView.ScoreToLabel(topScore) + "m";
    }
  }
}
