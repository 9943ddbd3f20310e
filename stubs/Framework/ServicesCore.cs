// Stand-in for the outside framework's device services: server time (this machine's clock), network
// check, sound manager (prints), remote images (WWW), regional service (this machine's region),
// player info (a numeric player id) and the back-button service (the Escape key).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TabTale
{
	/// <summary>The "server" clock: this machine's clock, moved forward by the host knob Skip (kept in PlayerPrefs,
	/// so a skip also counts after a restart).</summary>
	public class ServerTime
	{
		const string OffsetKey = "TabTale.ServerTime.Offset";

		TimeSpan Offset
		{
			get
			{
				long ticks;
				return long.TryParse(PlayerPrefs.GetString(OffsetKey, "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
					? TimeSpan.FromTicks(ticks) : TimeSpan.Zero;
			}
		}

		/// <summary>Now, in UTC (the form the reward state and the ticker store).</summary>
		internal DateTime UtcNow { get { return DateTime.UtcNow + Offset; } }

		public DateTime GetLocalTime() { return UtcNow.ToLocalTime(); }

		/// <summary>A server (UTC) date in local time; a local date is returned as it is.</summary>
		public DateTime ToLocal(DateTime date)
		{
			return date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
		}

		/// <summary>Host/test knob: moves this clock forward (or back, with a negative span).</summary>
		public void Skip(TimeSpan span)
		{
			PlayerPrefs.SetString(OffsetKey, (Offset + span).Ticks.ToString(CultureInfo.InvariantCulture));
		}
	}

	/// <summary>Online unless the host says otherwise (SetConnection).</summary>
	public class NetworkCheck
	{
		bool _online = true;

		/// <summary>Dispatched with the new state when the connection changes.</summary>
		public Signal<bool> networkConnectionChangedSignal = new Signal<bool>();

		public bool HasInternetConnection() { return _online; }

		/// <summary>Host/test knob: sets the connection; dispatches networkConnectionChangedSignal on a change.</summary>
		public void SetConnection(bool hasInternet)
		{
			if (_online == hasInternet)
				return;
			_online = hasInternet;
			networkConnectionChangedSignal.Dispatch(hasInternet);
		}
	}

	public enum SoundLayer { Main, Music }

	/// <summary>Prints what plays on which layer ("Sound: play Jump on Main", "... loop") and what stops.</summary>
	public class SoundManager
	{
		public void PlaySound(Enum sound, SoundLayer layer = SoundLayer.Main, bool loop = false)
		{
			Debug.Log("Sound: play " + sound + " on " + layer + (loop ? " loop" : ""));
		}

		public void StopSoundLayer(SoundLayer layer)
		{
			Debug.Log("Sound: stop " + layer);
		}
	}

	/// <summary>Image downloads. There is no network here: a WWW loads only local files (a path or file:// URL);
	/// loaded ones are cached by URL.</summary>
	public class RemoteImageService
	{
		readonly Dictionary<string, WWW> _cache = new Dictionary<string, WWW>();

		public WWW getCachedWWW(string url)
		{
			WWW www;
			if (url != null && _cache.TryGetValue(url, out www))
				return www;
			www = new WWW(url);
			if (url != null && www.texture != null)
				_cache[url] = www;
			return www;
		}
	}

	/// <summary>The region of this machine (its English country name).</summary>
	public class RegionalService
	{
		/// <summary>Used when this machine's region is the invariant one.</summary>
		internal const string FallbackAlpha2 = "US";

		/// <summary>The ISO alpha-2 code of this machine's region (FallbackAlpha2 when it has none).</summary>
		internal static string RegionAlpha2()
		{
			string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			return code == null || code.Length != 2 || code == "IV" ? FallbackAlpha2 : code.ToUpperInvariant();
		}

		/// <summary>The English name of a country (the code itself when .NET does not know it).</summary>
		internal static string EnglishName(string alpha2)
		{
			try { return new RegionInfo(alpha2).EnglishName; }
			catch (ArgumentException) { return alpha2; }
		}

		/// <summary>Resolves at once with the English name of this machine's region, e.g. "France".</summary>
		public RSG.IPromise<string> GetCountryName(bool useCache)
		{
			return RSG.Promise<string>.Resolved(EnglishName(RegionAlpha2()));
		}
	}

	/// <summary>The player's numeric id: made on first use and kept in PlayerPrefs.</summary>
	public class PlayerInfoService
	{
		const string Key = "TabTale.PlayerInfo.NumericalPlayerId";

		public string NumericalPlayerId
		{
			get
			{
				string id = PlayerPrefs.GetString(Key, string.Empty);
				if (string.IsNullOrEmpty(id))
				{
					id = new System.Random().Next(100000000, int.MaxValue).ToString(CultureInfo.InvariantCulture);
					PlayerPrefs.SetString(Key, id);
				}
				return id;
			}
		}
	}

	public interface IBackButtonListener
	{
		/// <summary>True when the press was handled (no older listener is asked then).</summary>
		bool HandleBackButtonPress();
	}

	public interface IBackButtonService
	{
		void AddListener(IBackButtonListener listener);
	}

	/// <summary>The device back button is the Escape key here: each press asks the listeners, newest first, until one
	/// handles it.</summary>
	internal class BackButtonService : IBackButtonService
	{
		readonly List<IBackButtonListener> _listeners = new List<IBackButtonListener>();

		[PostConstruct]
		public void Init()
		{
			GameApplication.Instance.onUpdate += CheckBackButton;
		}

		public void AddListener(IBackButtonListener listener)
		{
			if (listener != null && !_listeners.Contains(listener))
				_listeners.Add(listener);
		}

		void CheckBackButton()
		{
			if (!Input.GetKeyDown(KeyCode.Escape))
				return;
			IBackButtonListener[] listeners = _listeners.ToArray();
			for (int i = listeners.Length - 1; i >= 0; i--)
				if (listeners[i].HandleBackButtonPress())
					break;
		}
	}
}
