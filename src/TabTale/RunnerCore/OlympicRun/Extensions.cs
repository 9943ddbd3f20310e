using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	public static class StringExtensions
	{
		/// <summary>
		/// Capitalises each word, e.g. "UNITED STATES" and "united states" become "United States".
		/// </summary>
		public static string ToTitle(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(value.ToLowerInvariant());
		}
	}

	public static class CollectionExtensions
	{
		/// <summary>
		/// A uniformly random element, or the default value when the list is empty.
		/// </summary>
		public static T GetRandomItem<T>(this IList<T> items)
		{
			if (items == null || items.Count == 0)
			{
				return default(T);
			}
			return items[Random.Range(0, items.Count)];
		}
	}

	public static class TransformExtensions
	{
		/// <summary>
		/// Destroys every child; as with any Destroy, they go at the end of the frame.
		/// </summary>
		public static void RemoveAllChildren(this Transform parent)
		{
			foreach (Transform child in parent)
			{
				Object.Destroy(child.gameObject);
			}
		}
	}
}
