/*
 * Shows the player's total soft currency, adding the coins gathered in the current run when a game
 * exists. Awake caches the child Text. The label is refreshed on register, on each
 * updateCurrencySignal dispatch and on every game state change. The new state is not checked, so
 * any change triggers a refresh.
 */
using TabTale;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
	public class TotalCurrencyPanel : GameActor
  {
    private Text _text;

    [Inject]
    public CurrencyStateModel currencyStateModel { get; set; }

    [Inject]
    public UpdateCurrencySignal updateCurrencySignal { get; set; }

    protected override void Awake()
    {
      base.Awake();

      _text = GetComponentInChildren<Text>(true);
    }

    protected override void OnRegister()
    {
      base.OnRegister();
      ReadCurrency();
    }

    protected override void AddListeners()
    {
      base.AddListeners();
      updateCurrencySignal.AddListener(OnCurrencyChanged);
    }

    protected override void RemoveListeners()
    {
      base.RemoveListeners();
      updateCurrencySignal.RemoveListener(OnCurrencyChanged);
    }

    private void OnCurrencyChanged(CurrencyStateData data)
    {
      ReadCurrency();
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
      ReadCurrency();
    }

    private void ReadCurrency()
    {
      if (_text == null)
      {
        _text = GetComponentInChildren<Text>(true);
      }
    
      // Stays zero when there is no game, so only the stored soft amount is shown.
      int runnerCoins = 0;
      if (GameController.Game != null)
      {
        runnerCoins = GameController.Game.runCurrency;
      }

      // "D3" pads to at least three digits: 7 shows as "007", while 1234 stays "1234".
      _text.text = (runnerCoins + currencyStateModel.GetCurrencyAmount(Currency.Soft)).ToString("D3");
    }
  }
}
