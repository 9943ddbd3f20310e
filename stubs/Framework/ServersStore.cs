// Stand-in for the outside store and billing plugins: purchases answer unpaid (Failed) unless a test
// asks for another answer; prices come from the game's IAP configs.
using System;
using RSG;

namespace TabTale.Plugins.Ilrd
{
	public enum PurchaseIAPResultCode { Success, Cancelled, Failed }

	public class PurchaseIAPResult
	{
		public PurchaseIAPResultCode result;
	}

	public class BuyItemResult
	{
		/// <summary>The store's answer; null when no purchase was attempted.</summary>
		public PurchaseIAPResult purchaseIAPResult;
	}

	public interface IStoreManager
	{
		/// <summary>Buys an item config through its IAP; a Success grants the item.</summary>
		IPromise<BuyItemResult> BuyItem(string itemConfigId);
	}

	/// <summary>
	/// Nothing is paid here: a purchase answers Failed, unless a test called AnswerNextPurchase for it. A Success
	/// grants the item to the inventory. An item with no IAP config, or a purchase while offline, fails.
	/// </summary>
	public class StoreManager : IStoreManager
	{
		PurchaseIAPResultCode? _nextAnswer;

		[Inject] internal ItemConfigModel itemConfigModel { get; set; }
		[Inject] internal IAPConfigModel iapConfigModel { get; set; }
		[Inject] internal InventoryStateModel inventoryStateModel { get; set; }
		[Inject] internal NetworkCheck networkCheck { get; set; }

		/// <summary>Test knob: the answer of the next purchase only (the default answer is Failed).</summary>
		public void AnswerNextPurchase(PurchaseIAPResultCode code) { _nextAnswer = code; }

		public IPromise<BuyItemResult> BuyItem(string itemConfigId)
		{
			PurchaseIAPResultCode code = _nextAnswer ?? PurchaseIAPResultCode.Failed;
			_nextAnswer = null;
			ItemConfigData item = itemConfigModel.GetItem(itemConfigId);
			if (item == null || iapConfigModel.GetConfig(item.iapConfigId) == null || !networkCheck.HasInternetConnection())
				code = PurchaseIAPResultCode.Failed;
			if (code == PurchaseIAPResultCode.Success)
				inventoryStateModel.AddItem(itemConfigId);
			return Promise<BuyItemResult>.Resolved(new BuyItemResult { purchaseIAPResult = new PurchaseIAPResult { result = code } });
		}
	}
}

namespace TabTale
{
	public interface IBillingService
	{
		/// <summary>The price of a store product as shown to the player; throws for an unknown product.</summary>
		string GetLocalizedPriceString(string iapId);
	}

	/// <summary>Prices from the game's IAP configs (their "price").</summary>
	internal class BillingService : IBillingService
	{
		[Inject] public IAPConfigModel iapConfigModel { get; set; }

		public string GetLocalizedPriceString(string iapId)
		{
			IAPConfigData config = iapId != null ? iapConfigModel.GetConfigByIAPId(iapId) : null;
			if (config == null || string.IsNullOrEmpty(config.price))
				throw new ArgumentException("No price for product " + iapId);
			return config.price;
		}
	}
}
