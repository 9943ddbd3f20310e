// Stand-in for the outside analytics service: prints each event with its parameters, and timed events
// when they start and end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace TabTale.Analytics
{
	public interface IAnalyticsService
	{
		/// <summary>Logs an event; timed starts an event that EndLogEvent ends.</summary>
		void LogEvent(string eventName, Dictionary<string, object> parameters, bool timed = false);
		/// <summary>Ends a timed event; nothing when it was not started.</summary>
		void EndLogEvent(string eventName, Dictionary<string, object> parameters);
	}

	/// <summary>Prints "Analytics: Run_Score {score=12}", "Analytics: start Run_Duration {}", "Analytics: end Run_Duration {}".</summary>
	public class AnalyticsService : IAnalyticsService
	{
		readonly HashSet<string> _timed = new HashSet<string>();

		public void LogEvent(string eventName, Dictionary<string, object> parameters, bool timed = false)
		{
			if (timed)
				_timed.Add(eventName);
			Debug.Log("Analytics: " + (timed ? "start " : "") + eventName + " " + Format(parameters));
		}

		public void EndLogEvent(string eventName, Dictionary<string, object> parameters)
		{
			if (_timed.Remove(eventName))
				Debug.Log("Analytics: end " + eventName + " " + Format(parameters));
		}

		static string Format(Dictionary<string, object> parameters)
		{
			if (parameters == null)
				return "{}";
			return "{" + string.Join(", ", parameters.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}";
		}
	}
}
