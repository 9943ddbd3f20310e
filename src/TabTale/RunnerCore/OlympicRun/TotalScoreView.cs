/*
 * Shows the total distance ever run as "TOTAL DISTANCE: " followed by the ScoreToLabel label, with
 * no unit suffix. RequireComponent guarantees the Text is on the same object, so GetComponent
 * finds it. The label is read once on register and again each time the game reaches the End state.
 */
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
  [RequireComponent(typeof(Text))]
	public class TotalScoreView : GameActor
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

      // Outside a run the stored TOTAL_SCORE is shown as the total.
      int allScore = null != progressStateModel.GetProgress("TOTAL_SCORE") ? progressStateModel.GetProgress("TOTAL_SCORE").value : 0;
      // During a run, the truncated run distance is added to the stored total, or used alone when
      // there is no TOTAL_SCORE entry: a stored 5000 and a distance of 321.9 show 5321.
      if (GameController.Game != null)
      {
        allScore = null != progressStateModel.GetProgress("TOTAL_SCORE")
          ? progressStateModel.GetProgress("TOTAL_SCORE").value + (int)GameController.Game.distance
          : (int)GameController.Game.distance;
      }
      _text.text = "TOTAL DISTANCE: " + LeaderboardView.ScoreToLabel(allScore);
    }
  }
}
