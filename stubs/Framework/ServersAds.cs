// Stand-in for the outside ad network: a rewarded-video ad that is ready (while online) and reports
// itself watched, and interstitials that print that one was requested.
using UnityEngine;

namespace TabTale.Publishing
{
	public interface IRewardedAds
	{
		bool IsAdReady();
	}

	/// <summary>
	/// Answers RequestRewardedAdsSignal(reward): when ready, RewardedAdWillShowSignal, prints "Ads: rewarded video
	/// watched", then RewardedAdResultSignal(true, reward); when not, RewardedAdResultSignal(false, reward).
	/// </summary>
	public class RewardedAds : IRewardedAds
	{
		bool _ready = true;

		[Inject] internal RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }
		[Inject] internal RewardedAdWillShowSignal rewardedAdWillShowSignal { get; set; }
		[Inject] internal NetworkCheck networkCheck { get; set; }

		[PostConstruct]
		internal void Init()
		{
			requestRewardedAdsSignal.AddListener(OnRequest);
		}

		/// <summary>Ready when the host has not said otherwise and the device is online.</summary>
		public bool IsAdReady() { return _ready && networkCheck.HasInternetConnection(); }

		/// <summary>Host/test knob: whether an ad is ready.</summary>
		public void SetReady(bool ready) { _ready = ready; }

		void OnRequest(GameElementData reward)
		{
			// The result signal is looked up now: the game binds its own shared instance after this ad was made.
			var binder = BaseContext.Current != null ? BaseContext.Current.injectionBinder : GameApplication.Instance.CrossContextBinder;
			var result = binder.GetInstance<RewardedAdResultSignal>();
			if (!IsAdReady())
			{
				result.Dispatch(false, reward);
				return;
			}
			rewardedAdWillShowSignal.Dispatch();
			Debug.Log("Ads: rewarded video watched");
			result.Dispatch(true, reward);
		}
	}

	/// <summary>Prints "Ads: interstitial requested" on each RequestInterstitialSignal.</summary>
	internal class InterstitialAds
	{
		[Inject] public RequestInterstitialSignal requestInterstitialSignal { get; set; }

		[PostConstruct]
		public void Init()
		{
			requestInterstitialSignal.AddListener(OnRequest);
		}

		void OnRequest()
		{
			Debug.Log("Ads: interstitial requested");
		}
	}
}
