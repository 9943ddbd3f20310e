using System;
using System.Collections.Generic;
using System.Globalization;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// A country by its ISO 3166-1 codes. An unknown country has empty codes other than the one it
	/// was asked for, and no flag.
	/// </summary>
	public class ISO3166Country
	{
		public string Alpha2;
		public string Alpha3;

		public ISO3166Country(string alpha2, string alpha3)
		{
			Alpha2 = alpha2;
			Alpha3 = alpha3;
		}
	}

	/// <summary>
	/// Maps countries to the game's flag sprites. FlagAlpha3 is the order of GameController.flags:
	/// flag i is the country FlagAlpha3[i]. The lookups never return null.
	/// </summary>
	public static class FlagMapper
	{
		public static readonly string[] FlagAlpha3 =
		{
			"USA", "GBR", "DEU", "FRA", "BRA", "JPN", "ISR", "ITA", "ESP", "RUS",
			"CHN", "CAN", "AUS", "IND", "MEX", "ARG", "NLD", "SWE", "NOR", "KOR",
			"POL", "PRT", "TUR", "ZAF", "NGA", "KEN", "JAM", "UKR", "CHE", "BEL"
		};

		private static Dictionary<string, RegionInfo> _byName;

		public static ISO3166Country FromAlpha2(string alpha2)
		{
			if (alpha2 != null && alpha2.Length == 2)
			{
				try
				{
					return FromRegion(new RegionInfo(alpha2));
				}
				catch (ArgumentException)
				{
				}
			}
			return new ISO3166Country(alpha2 ?? string.Empty, string.Empty);
		}

		/// <summary>
		/// Takes a country's English, local-language or native name, in any letter case.
		/// </summary>
		public static ISO3166Country FromName(string name)
		{
			if (_byName == null)
			{
				_byName = new Dictionary<string, RegionInfo>(StringComparer.OrdinalIgnoreCase);
				foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
				{
					RegionInfo region;
					try { region = new RegionInfo(culture.Name); }
					catch (ArgumentException) { continue; }
					_byName[region.NativeName] = region;
					_byName[region.DisplayName] = region;
					_byName[region.EnglishName] = region;
				}
			}
			RegionInfo found;
			if (name != null && _byName.TryGetValue(name.Trim(), out found))
			{
				return FromRegion(found);
			}
			return new ISO3166Country(string.Empty, string.Empty);
		}

		/// <summary>
		/// The index of the country's flag in GameController.flags, or -1 when it has none.
		/// </summary>
		public static int Alpha3ToIndex(string alpha3)
		{
			return string.IsNullOrEmpty(alpha3) ? -1 : Array.IndexOf(FlagAlpha3, alpha3.ToUpperInvariant());
		}

		private static ISO3166Country FromRegion(RegionInfo region)
		{
			return new ISO3166Country(region.TwoLetterISORegionName, region.ThreeLetterISORegionName);
		}
	}
}
