// Stand-in for the outside framework's config models: the loader of the game's data file
// (the framework fetched its configs from its servers; here they come from one JSON file),
// the team server's seed file, and the JSON helper the models persist with.
//
// Data/GameConfig.json (src/Data, copied beside the program), read with System.Text.Json,
// fields included, enums written as their names:
// {
//   "items": [ItemConfigData]            every item config: {"id": "Runner1", "name": "Rookie",
//                                        "index": 0, "category": "CHARACTER", "iapConfigId": null or an
//                                        "iaps" id, "assets": [{"assetType": "Prefab", "id": "Model",
//                                        "value": "Characters/Runner1"}], "properties": [{"id": "Facebook"}]}
//                                        index 0 is the default character, -1 "not set", others 1, 2, ...
//   "inventory": [ItemData]              what a new player owns: {"itemConfigId": "Runner1", "inUse": true}
//   "iaps": [IAPConfigData]              {"id": "unlock_runner3", "iapId": "com.game.runner3", "price": "$0.99"}
//   "rewards": [RewardConfigData]        {"id": "gifts", "delays": [4], "delayType": "Hours",
//                                        "rewardItemIds": ["GiftSmall", ...]} (ids of "rewardItems")
//   "rewardItems": [RewardItemConfigData] {"id": "VideoReward", "rewards": [{"key": "Soft", "value": 25}]}
//                                        (each key an exact Currency name)
// }
// Data/Teams.json (stubs/Framework/Data, copied likewise): the team server's seed, a list of TeamData:
// [{"id": "US", "score": 1200, "rankChange": 1, "teamInfo": {"name": "United States", "countryId": "US",
//   "fansCount": 350}}, ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace TabTale
{
	internal class GameConfig
	{
		public List<ItemConfigData> items = new List<ItemConfigData>();
		public List<ItemData> inventory = new List<ItemData>();
		public List<IAPConfigData> iaps = new List<IAPConfigData>();
		public List<RewardConfigData> rewards = new List<RewardConfigData>();
		public List<RewardItemConfigData> rewardItems = new List<RewardItemConfigData>();

		static GameConfig _loaded;

		/// <summary>The game's data file, read once from Data/GameConfig.json beside the program.</summary>
		public static GameConfig Load()
		{
			if (_loaded == null)
				_loaded = ModelStore.ReadDataFile<GameConfig>("GameConfig.json");
			return _loaded;
		}
	}

	/// <summary>The team server's seed: Data/Teams.json beside the program.</summary>
	internal static class TeamSeed
	{
		/// <summary>A fresh list of fresh teams on every call.</summary>
		public static List<TeamData> Load()
		{
			return ModelStore.ReadDataFile<List<TeamData>>("Teams.json");
		}
	}

	/// <summary>JSON reading and writing for the config loader and the persisted models (PlayerPrefs keys).</summary>
	internal static class ModelStore
	{
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			IncludeFields = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			Converters = { new JsonStringEnumConverter() }
		};

		public static T ReadDataFile<T>(string fileName)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Data", fileName);
			if (!File.Exists(path))
				throw new FileNotFoundException("Framework data file missing beside the program", path);
			return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json);
		}

		/// <summary>The value saved under key, or a new one from create when nothing (or nothing readable) is saved.</summary>
		public static T Load<T>(string key, Func<T> create)
		{
			string json = PlayerPrefs.GetString(key, string.Empty);
			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					T value = JsonSerializer.Deserialize<T>(json, Json);
					if (value != null)
						return value;
				}
				catch (JsonException e)
				{
					Debug.LogWarning("Ignoring unreadable saved state " + key + ": " + e.Message);
				}
			}
			return create();
		}

		public static void Save<T>(string key, T value)
		{
			PlayerPrefs.SetString(key, JsonSerializer.Serialize(value, Json));
		}

		/// <summary>A deep copy through JSON, so callers cannot change a model's state behind its back.</summary>
		public static T Copy<T>(T value)
		{
			return value == null ? value : JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Json), Json);
		}
	}
}
