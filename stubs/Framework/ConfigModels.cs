// Stand-in for the outside framework's config models and their data classes: item, IAP, reward
// and reward-item configs, served from the game's data file (see ConfigLoader.cs for its format).
using System.Collections.Generic;
using System.Linq;

namespace TabTale
{
	public enum AssetType { Prefab }

	public enum DelayType { Days, Hours, Minutes }

	public class AssetData
	{
		public AssetType assetType;
		public string id;
		/// <summary>A Resources path for a Prefab.</summary>
		public string value;
	}

	public class GenericPropertyData
	{
		public string id;
	}

	public class ItemConfigData
	{
		public string id;
		public string name;
		public int index;
		public string category;
		public string iapConfigId;
		public List<AssetData> assets = new List<AssetData>();
		public List<GenericPropertyData> properties = new List<GenericPropertyData>();
	}

	internal class IAPConfigData
	{
		public string id;
		/// <summary>The store's product id.</summary>
		public string iapId;
		/// <summary>The price as the store shows it, e.g. "$0.99".</summary>
		public string price;
	}

	public class GameElementData
	{
		/// <summary>A Currency name, e.g. "Soft".</summary>
		public string key;
		public int value;
	}

	public class RewardConfigData
	{
		public string id;
		public List<int> delays = new List<int>();
		public DelayType delayType;
		/// <summary>Ids of the RewardItemConfigData this reward pays out from.</summary>
		public List<string> rewardItemIds = new List<string>();
	}

	public class RewardItemConfigData
	{
		public string id;
		public List<GameElementData> rewards = new List<GameElementData>();
	}

	public class ItemConfigModel
	{
		/// <summary>A new list each call (callers remove entries from it).</summary>
		public List<ItemConfigData> GetAllItems()
		{
			return new List<ItemConfigData>(GameConfig.Load().items);
		}

		public ItemConfigData GetItem(string id)
		{
			return GameConfig.Load().items.FirstOrDefault(x => x.id == id);
		}
	}

	public class IAPConfigModel
	{
		internal IAPConfigData GetConfig(string iapConfigId)
		{
			return GameConfig.Load().iaps.FirstOrDefault(x => x.id == iapConfigId);
		}

		/// <summary>The store product id of an IAP config, null when there is no such config.</summary>
		public string GetIAPId(string iapConfigId)
		{
			IAPConfigData config = GetConfig(iapConfigId);
			return config != null ? config.iapId : null;
		}

		/// <summary>The IAP config selling a store product id (the billing stand-in reads its price).</summary>
		internal IAPConfigData GetConfigByIAPId(string iapId)
		{
			return GameConfig.Load().iaps.FirstOrDefault(x => x.iapId == iapId);
		}
	}

	public class RewardConfigModel
	{
		public RewardConfigData GetConfig(string id)
		{
			return GameConfig.Load().rewards.FirstOrDefault(x => x.id == id);
		}
	}

	public class RewardItemConfigModel
	{
		public RewardItemConfigData GetConfig(string id)
		{
			return GameConfig.Load().rewardItems.FirstOrDefault(x => x.id == id);
		}
	}

	/// <summary>Injected by the game (NotificationView) but none of its members are used.</summary>
	public class GeneralParameterConfigModel
	{
	}
}
