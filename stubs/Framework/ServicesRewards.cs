// Stand-in for the outside framework's reward services: RewardService (reward eligibility by the
// config's delay, collecting credits the wallet and records the date) and TickerService (the gift
// cooldown timer, kept in PlayerPrefs, with TimerLoopCompleteSignal when it ends).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale
{
	/// <summary>Pays out reward configs (RewardConfigData: delays, delayType and the reward items it pays from).</summary>
	public class RewardService
	{
		[Inject] public RewardConfigModel rewardConfigModel { get; set; }
		[Inject] public RewardStateModel rewardStateModel { get; set; }
		[Inject] internal RewardItemConfigModel rewardItemConfigModel { get; set; }
		[Inject] internal CurrencyStateModel currencyStateModel { get; set; }
		[Inject] internal ServerTime serverTime { get; set; }

		/// <summary>When the reward is next due (UTC): the last reward date plus the first delay; MinValue if never given.</summary>
		internal DateTime NextRewardTime(string id)
		{
			RewardConfigData config = rewardConfigModel.GetConfig(id);
			DateTime last = rewardStateModel.GetLastRewardedDate(id);
			if (config == null || last == DateTime.MinValue || config.delays == null || config.delays.Count == 0)
				return last;
			switch (config.delayType)
			{
				case DelayType.Days: return last.AddDays(config.delays[0]);
				case DelayType.Hours: return last.AddHours(config.delays[0]);
				default: return last.AddMinutes(config.delays[0]);
			}
		}

		/// <summary>True when the config exists and its delay has passed since it last paid out (or it never did).</summary>
		public bool EligbleForReward(string id)
		{
			return rewardConfigModel.GetConfig(id) != null && serverTime.UtcNow >= NextRewardTime(id);
		}

		/// <summary>Pays every reward item of the config (amounts summed per currency), records the date, returns what was paid.</summary>
		public List<GameElementData> CollectReward(string id)
		{
			var paid = new List<GameElementData>();
			foreach (GameElementData reward in RewardItems(id).SelectMany(x => x.rewards))
			{
				GameElementData sum = paid.FirstOrDefault(x => x.key == reward.key);
				if (sum == null)
					paid.Add(sum = new GameElementData { key = reward.key });
				sum.value += reward.value;
			}
			return Pay(id, paid, true);
		}

		/// <summary>When eligible: pays one of the config's reward items at random and records the date; else pays nothing (empty list).</summary>
		public List<GameElementData> CollectRandomReward(string id)
		{
			if (!EligbleForReward(id))
				return new List<GameElementData>();
			return Pay(id, RandomRewards(id), true);
		}

		/// <summary>Pays one of the config's reward items at random now, whatever the delay, and leaves the last reward date alone.</summary>
		public List<GameElementData> CollectImmediateRandomReward(string id)
		{
			return Pay(id, RandomRewards(id), false);
		}

		List<RewardItemConfigData> RewardItems(string id)
		{
			RewardConfigData config = rewardConfigModel.GetConfig(id);
			if (config == null || config.rewardItemIds == null)
				return new List<RewardItemConfigData>();
			return config.rewardItemIds.Select(x => rewardItemConfigModel.GetConfig(x)).Where(x => x != null && x.rewards != null).ToList();
		}

		List<GameElementData> RandomRewards(string id)
		{
			List<RewardItemConfigData> items = RewardItems(id);
			if (items.Count == 0)
				return new List<GameElementData>();
			return items[UnityEngine.Random.Range(0, items.Count)].rewards
				.Select(x => new GameElementData { key = x.key, value = x.value }).ToList();
		}

		List<GameElementData> Pay(string id, List<GameElementData> rewards, bool recordDate)
		{
			foreach (GameElementData reward in rewards)
			{
				Currency currency;
				if (Enum.TryParse(reward.key, out currency))
					currencyStateModel.IncreaseCurrency(currency, reward.value);
				else
					Debug.LogWarning("RewardService: reward key " + reward.key + " is not a Currency");
			}
			if (recordDate)
				rewardStateModel.SetLastRewardedDate(id, serverTime.UtcNow);
			return rewards;
		}
	}

	/// <summary>
	/// Countdown timers by id, their end times kept in PlayerPrefs. The reward timer ends when the "gifts" reward is
	/// due again; each frame an ended timer is dropped and TimerLoopCompleteSignal(id) dispatched.
	/// </summary>
	public class TickerService
	{
		const string Key = "TabTale.Ticker";
		const string GiftsConfigId = "gifts";
		Dictionary<string, DateTime> _ends;

		[Inject] internal ServerTime serverTime { get; set; }
		[Inject] internal RewardService rewardService { get; set; }
		[Inject] internal TimerLoopCompleteSignal timerLoopCompleteSignal { get; set; }

		public string RewardTimerID { get { return GiftsConfigId; } }

		[PostConstruct]
		internal void Init()
		{
			_ends = ModelStore.Load(Key, () => new Dictionary<string, DateTime>());
			GameApplication.Instance.onUpdate += Tick;
		}

		public bool IsTimerRunning(string id)
		{
			DateTime end;
			return _ends.TryGetValue(id, out end) && serverTime.UtcNow < end;
		}

		/// <summary>The reward timer is not running and the gift is due.</summary>
		public bool RewardTimerExpired()
		{
			return !IsTimerRunning(RewardTimerID) && rewardService.EligbleForReward(GiftsConfigId);
		}

		/// <summary>Drops the timer without a signal.</summary>
		public void StopTimer(string id)
		{
			if (_ends.Remove(id))
				ModelStore.Save(Key, _ends);
		}

		/// <summary>The time left as "hh:mm:ss" (hours may pass 24), "00:00:00" when the timer is not running.</summary>
		public string TimerCounter(string id)
		{
			DateTime end;
			TimeSpan left = _ends.TryGetValue(id, out end) ? end - serverTime.UtcNow : TimeSpan.Zero;
			if (left < TimeSpan.Zero)
				left = TimeSpan.Zero;
			return string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
		}

		/// <summary>Starts the reward timer to end when the "gifts" reward is due again; nothing when it is due already.</summary>
		public void StartRewardTimer()
		{
			DateTime end = rewardService.NextRewardTime(GiftsConfigId);
			if (end <= serverTime.UtcNow)
				return;
			_ends[RewardTimerID] = end;
			ModelStore.Save(Key, _ends);
		}

		void Tick()
		{
			if (_ends.Count == 0)
				return;
			DateTime now = serverTime.UtcNow;
			foreach (string id in _ends.Where(x => x.Value <= now).Select(x => x.Key).ToList())
			{
				StopTimer(id);
				timerLoopCompleteSignal.Dispatch(id);
			}
		}
	}
}
