/*
 * Shows the stored top score as a marker in the world, labelled with the score and an "m" suffix.
 * Awake caches the child Text, searching inactive children too. OnRegister subscribes to game
 * state changes and reads the score at once, and each later change to the Ready state reads it
 * again. ReadTopScore moves the object to a local z equal to the score and hides it while the
 * score is zero.
 */
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
  public class TopScoreLineView : GameActor
  {
    private Text _text;

    [Inject]
    public ProgressStateModel progressStateModel { get; set; }

    protected override void Awake()
    {
      base.Awake();

      _text = GetComponentInChildren<Text>(true);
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
      if (newState == GameController.State.Ready)
      {
        ReadTopScore();
      }
    }
    private void ReadTopScore()
    {
      if (_text == null)
      {
        _text = GetComponentInChildren<Text>(true);
      }

      int value = progressStateModel.GetTopScore();
      _text.text = value.ToString() + "m";

      // Example: a top score of 420 puts the marker at local (0, 0.05, 420).
      transform.localPosition = new Vector3(0, 0.05f, value);

      gameObject.SetActive(true);
      if (value == 0) gameObject.SetActive(false);
    }
  }
}
