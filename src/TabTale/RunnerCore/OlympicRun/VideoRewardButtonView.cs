/*
 * A button that offers a rewarded video for coins. A tap does anything only when an ad is ready:
 * it subscribes to the result signal, logs an analytics event and requests an ad with the first
 * reward of the "VideoReward" config. The result handler grants the reward if the video was
 * watched, switches styles and unsubscribes, and Reset restores the on style.
 */
using TabTale.Analytics;
using System.Collections.Generic;
using TabTale.Publishing;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
  public class VideoRewardButtonView : GameView, IInitializable, IResetable
  {
    public Button btn;
    public Text textCoins;

    public RectTransform onStyle;
    public RectTransform offStyle;
    public ParticleSystem coinsBurst;

    [Inject]
    public RewardedAdResultSignal rewardedAdResultSignal { get; set; }

    [Inject]
    public IRewardedAds rewardedAds { get; set; }

    [Inject]
    public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

    [Inject]
    public RewardItemConfigModel rewardItemConfigModel { get; set; }

    [Inject]
    public CurrencyStateModel currencyStateModel { get; set; }

    [Inject]
    public IAnalyticsService analytics { get; set; }

    public void Init()
    {
      btn.onClick.RemoveAllListeners();
      btn.onClick.AddListener(OnTap);
    }

    void Start()
    {
      base.Start();
    }

    public void OnTap()
    {
      if (!rewardedAds.IsAdReady())
      {
        return;
      }

      rewardedAdResultSignal.AddListener(OnRewardVideoSignal);

      var eventParemeter = new Dictionary<string, object>();
      analytics.LogEvent("RV_For_Coins", eventParemeter, false);

      RewardItemConfigData rewardConfig = rewardItemConfigModel.GetConfig("VideoReward");

      GameElementData rewardData = rewardConfig.rewards[0];
      requestRewardedAdsSignal.Dispatch(rewardData);
    }

    private void OnRewardVideoSignal(bool watched, GameElementData reward)
    {
      onStyle.gameObject.SetActive(false);

      if (watched)
      {
        // reward.key must name a Currency enum member, or Enum.Parse throws; a value of 50 shows
        // "+50".
        currencyStateModel.IncreaseCurrency(((Currency)System.Enum.Parse(typeof(Currency), reward.key)), reward.value);
        textCoins.text = "+" + reward.value;
        coinsBurst.Stop();
        coinsBurst.Clear();
        coinsBurst.Play();
      }

      // The on style is hidden either way, so an unwatched ad leaves both styles hidden until
      // Reset.
      offStyle.gameObject.SetActive(watched);

      rewardedAdResultSignal.RemoveListener(OnRewardVideoSignal);

      EventManager.Events.currencyChanged.Invoke();
    }

    public void Reset()
    {
      onStyle.gameObject.SetActive(true);
      offStyle.gameObject.SetActive(false);
    }
  }
}
