// Stand-in for the outside framework's player-state models: match, progress, currency, inventory
// and reward state. Each keeps its state as a small JSON string in PlayerPrefs (one key per model),
// so it survives a restart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TabTale
{
	public enum MatchStatus { None, Playing, Won, Lost }

	public enum Currency { Soft }

	public class PlayerMatchData
	{
		public int score;
	}

	internal class MatchStateData
	{
		public MatchStatus status = MatchStatus.None;
		public PlayerMatchData player = new PlayerMatchData();
	}

	/// <summary>The current (or last) run: its status and the player's score.</summary>
	public class MatchStateModel
	{
		const string Key = "TabTale.MatchState";
		MatchStateData _state;

		[Inject] internal ProgressStateModel progressStateModel { get; set; }
		[Inject] internal MatchScoreUpdatedSignal matchScoreUpdatedSignal { get; set; }
		[Inject] internal TopScoreSignal topScoreSignal { get; set; }
		[Inject] internal MatchEndSignal matchEndSignal { get; set; }

		MatchStateData State { get { return _state ?? (_state = ModelStore.Load(Key, () => new MatchStateData())); } }

		public MatchStatus MatchStatus { get { return State.status; } }

		public PlayerMatchData Player { get { return State.player; } }

		public void StartMatch()
		{
			State.status = MatchStatus.Playing;
			State.player.score = 0;
			ModelStore.Save(Key, State);
		}

		public void SetScore(int score)
		{
			State.player.score = score;
			ModelStore.Save(Key, State);
			matchScoreUpdatedSignal.Dispatch(score);
		}

		/// <summary>Records the top score (TopScoreSignal when this run beats it), saves, then MatchEndSignal.</summary>
		public void EndMatch(MatchStatus status)
		{
			State.status = status;
			ModelStore.Save(Key, State);
			int score = State.player.score;
			if (score > progressStateModel.GetTopScore())
			{
				progressStateModel.SetTopScore(score);
				topScoreSignal.Dispatch(score);
			}
			matchEndSignal.Dispatch(status);
		}
	}

	public class ProgressData
	{
		public int value;
	}

	internal class ProgressStateData
	{
		public int topScore;
		public Dictionary<string, int> progress = new Dictionary<string, int>();
	}

	/// <summary>The best single run and keyed progress counters such as "TOTAL_SCORE".</summary>
	public class ProgressStateModel
	{
		const string Key = "TabTale.ProgressState";
		ProgressStateData _state;

		ProgressStateData State { get { return _state ?? (_state = ModelStore.Load(Key, () => new ProgressStateData())); } }

		public int GetTopScore() { return State.topScore; }

		internal void SetTopScore(int score)
		{
			State.topScore = score;
			ModelStore.Save(Key, State);
		}

		/// <summary>Null when nothing was ever recorded under key.</summary>
		public ProgressData GetProgress(string key)
		{
			int value;
			return State.progress.TryGetValue(key, out value) ? new ProgressData { value = value } : null;
		}

		public void IncreaseProgress(string key, int amount)
		{
			int value;
			State.progress.TryGetValue(key, out value);
			State.progress[key] = value + amount;
			ModelStore.Save(Key, State);
		}

		public void ResetProgress(string key, int value)
		{
			State.progress[key] = value;
			ModelStore.Save(Key, State);
		}
	}

	/// <summary>One currency's amount; also the UpdateCurrencySignal payload.</summary>
	public class CurrencyStateData
	{
		public Currency currency;
		public int amount;
	}

	/// <summary>The wallet.</summary>
	public class CurrencyStateModel
	{
		const string Key = "TabTale.CurrencyState";
		List<CurrencyStateData> _state;

		[Inject] internal UpdateCurrencySignal updateCurrencySignal { get; set; }

		List<CurrencyStateData> State { get { return _state ?? (_state = ModelStore.Load(Key, () => new List<CurrencyStateData>())); } }

		public int GetCurrencyAmount(Currency currency)
		{
			CurrencyStateData data = State.FirstOrDefault(x => x.currency == currency);
			return data != null ? data.amount : 0;
		}

		/// <summary>Adds amount (may be negative); dispatches UpdateCurrencySignal with the new amount.</summary>
		public void IncreaseCurrency(Currency currency, int amount)
		{
			if (amount == 0)
				return;
			CurrencyStateData data = State.FirstOrDefault(x => x.currency == currency);
			if (data == null)
				State.Add(data = new CurrencyStateData { currency = currency });
			data.amount += amount;
			ModelStore.Save(Key, State);
			updateCurrencySignal.Dispatch(new CurrencyStateData { currency = currency, amount = data.amount });
		}
	}

	/// <summary>An owned item.</summary>
	public class ItemData
	{
		public string itemConfigId;
		public bool inUse;
	}

	/// <summary>Owned items; a new player owns the data file's "inventory" items.</summary>
	public class InventoryStateModel
	{
		const string Key = "TabTale.InventoryState";
		List<ItemData> _state;

		List<ItemData> State
		{
			get { return _state ?? (_state = ModelStore.Load(Key, () => ModelStore.Copy(GameConfig.Load().inventory))); }
		}

		/// <summary>A copy of the owned item, null when not owned.</summary>
		public ItemData GetItem(string itemConfigId)
		{
			ItemData item = State.FirstOrDefault(x => x.itemConfigId == itemConfigId);
			return item != null ? new ItemData { itemConfigId = item.itemConfigId, inUse = item.inUse } : null;
		}

		/// <summary>Grants an item (not in use); owning it already changes nothing.</summary>
		internal void AddItem(string itemConfigId)
		{
			if (State.Any(x => x.itemConfigId == itemConfigId))
				return;
			State.Add(new ItemData { itemConfigId = itemConfigId });
			ModelStore.Save(Key, State);
		}

		public void SetItemInUse(string itemConfigId) { SetInUse(itemConfigId, true); }

		public void SetItemUnUsed(string itemConfigId) { SetInUse(itemConfigId, false); }

		void SetInUse(string itemConfigId, bool inUse)
		{
			ItemData item = State.FirstOrDefault(x => x.itemConfigId == itemConfigId);
			if (item == null || item.inUse == inUse)
				return;
			item.inUse = inUse;
			ModelStore.Save(Key, State);
		}
	}

	/// <summary>When each reward config last paid out (dates as the caller gives them, server time).</summary>
	public class RewardStateModel
	{
		const string Key = "TabTale.RewardState";
		Dictionary<string, DateTime> _state;

		Dictionary<string, DateTime> State
		{
			get { return _state ?? (_state = ModelStore.Load(Key, () => new Dictionary<string, DateTime>())); }
		}

		/// <summary>DateTime.MinValue (UTC) when the reward was never given.</summary>
		public DateTime GetLastRewardedDate(string id)
		{
			DateTime date;
			return State.TryGetValue(id, out date) ? date : DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
		}

		internal void SetLastRewardedDate(string id, DateTime date)
		{
			State[id] = date;
			ModelStore.Save(Key, State);
		}
	}
}
