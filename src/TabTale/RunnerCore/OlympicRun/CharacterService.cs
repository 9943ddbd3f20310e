using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Resources paths of the character "Model" prefabs named by the item configs.
	/// </summary>
	public class CharacterService
	{
		[Inject]
		public ItemConfigModel itemConfigModel { get; set; }

		[Inject]
		public InventoryStateModel inventoryStateModel { get; set; }

		/// <summary>
		/// The character in use; with none in use, the DEFAULT character, else the first one.
		/// </summary>
		public string GetPlayerCharacterAssetPath()
		{
			List<ItemConfigData> characters = GetCharacterConfigs();
			ItemConfigData chosen = characters.FirstOrDefault(x => IsInUse(x.id))
				?? characters.FirstOrDefault(x => x.index == (int)ECharacterPositionIndex.DEFAULT)
				?? characters.FirstOrDefault();
			return GetModelPath(chosen);
		}

		public string GetRandomCharacterAssetPath()
		{
			List<ItemConfigData> characters = GetCharacterConfigs();
			return characters.Count == 0 ? string.Empty : GetModelPath(characters[Random.Range(0, characters.Count)]);
		}

		/// <summary>
		/// Every character config that has a model, in index order.
		/// </summary>
		internal List<ItemConfigData> GetCharacterConfigs()
		{
			string category = EItemConfigCategories.CHARACTER.ToString();
			return itemConfigModel.GetAllItems()
				.Where(x => x.category == category && !string.IsNullOrEmpty(GetModelPath(x)))
				.OrderBy(x => x.index).ToList();
		}

		private static string GetModelPath(ItemConfigData config)
		{
			AssetData asset = config == null || config.assets == null ? null
				: config.assets.FirstOrDefault(x => x.assetType == AssetType.Prefab && x.id == "Model");
			return asset != null ? asset.value : string.Empty;
		}

		private bool IsInUse(string itemConfigId)
		{
			ItemData item = inventoryStateModel.GetItem(itemConfigId);
			return item != null && item.inUse;
		}
	}
}
