// Stand-in for the Unity engine: the frame loop (Host, not Unity API: it does the player's part), Time, Input,
// KeyCode, LayerMask, Resources, PlayerPrefs, Debug, Application, RuntimePlatform and Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>The host side of the stand-in: steps frames and fills what Unity would take from the scene and the device.</summary>
	public static class Host
	{
		internal static int frameCount { get; private set; }

		/// <summary>Raised at the end of Reset (the framework drops its static instances on it).</summary>
		public static event Action Resetting;

		/// <summary>One frame: Time, input, pending Starts, Updates, coroutines, trigger checks, then deferred Destroys.</summary>
		public static void Step(float dt)
		{
			frameCount++;
			Time.Advance(dt);
			Input.BeginFrame();
			Engine.RunStarts();
			Engine.RunUpdates();
			Engine.RunCoroutines();
			Physics.CheckTriggers();
			Engine.FlushDestroys();
			Input.EndFrame();
		}

		/// <summary>Mouse button 0; a change makes GetMouseButtonDown/Up true in the next Step.</summary>
		public static void SetMouseButton(bool held) { Input.queue.Enqueue(held); }
		public static void SetMousePosition(Vector3 pixels) { Input.position = pixels; }
		/// <summary>GetKeyDown(key) is true during the next Step only.</summary>
		public static void PressKey(KeyCode key) { Input.pending.Add(key); }
		public static void SetLayer(int index, string name) { LayerMask.names[index] = name; }

		/// <summary>An active GameObject kept under an inactive hidden holder: it never wakes, its copies do.</summary>
		public static GameObject CreatePrefab(string name)
		{
			var go = new GameObject(name);
			go.transform.Link(Engine.Holder.transform);
			return go;
		}

		/// <summary>A Resources asset, e.g. "Tile/Tile": a prefab GameObject or one of its components, or any other Object.</summary>
		public static void AddAsset(string path, Object asset) { Resources.assets[Resources.Norm(path)] = asset; }
		public static void SetPlatform(RuntimePlatform platform) { Application.platform = platform; }
		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		/// <summary>Sends OnApplicationPause(paused) to every awake MonoBehaviour on an active object.</summary>
		public static void SetApplicationPause(bool paused) { Engine.SendToAll("OnApplicationPause", typeof(bool), paused); }

		/// <summary>Every live scene GameObject (prefabs excluded), in creation order.</summary>
		public static IEnumerable<GameObject> Objects()
		{
			return Engine.objects.Where(g => !g.destroyed && !ReferenceEquals(g, Engine.holder) && !g.IsPrefab()).ToArray();
		}

		/// <summary>Destroys every object at once (no messages), clears assets, layers, input, Time, platform, screen and
		/// the PlayerPrefs cache, then raises Resetting.</summary>
		public static void Reset()
		{
			Engine.Clear();
			Physics.touching.Clear();
			Resources.assets.Clear();
			LayerMask.ResetNames();
			Input.Clear();
			Time.Clear();
			PlayerPrefs.store = null;
			Application.platform = RuntimePlatform.LinuxEditor;
			SetScreen(1080, 1920);
			frameCount = 0;
			if (Resetting != null) Resetting();
		}
	}

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float fixedDeltaTime { get; internal set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = smoothDeltaTime = dt * timeScale;
			time += deltaTime;
			unscaledTime += dt;
		}

		internal static void Clear()
		{
			deltaTime = smoothDeltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}

	public static class Input
	{
		internal static readonly Queue<bool> queue = new Queue<bool>();
		internal static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static Vector3 position;
		static bool held, pressed, released;

		public static Vector3 mousePosition { get { return position; } }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && released; }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		// One button change per frame, so a press and a release set between two frames give a Down and then an Up.
		internal static void BeginFrame()
		{
			while (queue.Count > 0)
			{
				bool v = queue.Dequeue();
				if (v == held) continue;
				pressed = v;
				released = !v;
				held = v;
				break;
			}
			down.UnionWith(pending);
			pending.Clear();
		}

		internal static void EndFrame() { pressed = released = false; down.Clear(); }

		internal static void Clear()
		{
			queue.Clear(); pending.Clear(); down.Clear();
			held = pressed = released = false;
			position = Vector3.zero;
		}
	}

	public enum KeyCode
	{
		Escape = 27, E = 101, Q = 113, R = 114, W = 119, X = 120
	}

	public struct LayerMask
	{
		internal static readonly string[] names = new string[32];
		static LayerMask() { ResetNames(); }

		/// <summary>The layer index of a name, -1 if unknown.</summary>
		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(names, layerName); }

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames)
			{
				int i = NameToLayer(n);
				if (i >= 0) mask |= 1 << i;
			}
			return mask;
		}

		// Unity's built-in layers; the host adds the game's own.
		internal static void ResetNames()
		{
			Array.Clear(names, 0, names.Length);
			names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
		}
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		internal static string Norm(string path) { return (path ?? "").Replace('\\', '/').Trim('/'); }

		/// <summary>The prefab's GameObject (or the asset itself), null when the path is missing.</summary>
		public static Object Load(string path) { return As<Object>(Find(path)); }

		/// <summary>For a component type, that component on the prefab root.</summary>
		public static T Load<T>(string path) where T : Object { return As<T>(Find(path)); }

		/// <summary>The T of every asset directly in the folder.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = Norm(path);
			var list = new List<T>();
			foreach (var pair in assets)
			{
				int slash = pair.Key.LastIndexOf('/');
				if ((slash < 0 ? "" : pair.Key.Substring(0, slash)) != folder) continue;
				var t = As<T>(pair.Value);
				if (t != null) list.Add(t);
			}
			return list.ToArray();
		}

		static Object Find(string path)
		{
			Object a;
			return assets.TryGetValue(Norm(path), out a) && Object.Alive(a) ? a : null;
		}

		static T As<T>(Object asset) where T : Object
		{
			var go = asset as GameObject ?? (asset as Component)?.gameObject;
			if (go == null) return asset as T;
			if (typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
			return go as T;
		}
	}

	/// <summary>Kept in a JSON file named by the PLAYERPREFS_FILE environment variable (default game.playerprefs in the
	/// current directory), written on every Set* and Save.</summary>
	public static class PlayerPrefs
	{
		internal class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions json = new JsonSerializerOptions
		{
			IncludeFields = true, WriteIndented = true
		};
		internal static Store store;

		static string FilePath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(p) ? "game.playerprefs" : p;
			}
		}

		static Store S
		{
			get
			{
				if (store != null) return store;
				try { store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), json) : null; }
				catch (Exception e) { Console.Error.WriteLine("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); }
				return store = store ?? new Store();
			}
		}

		static void Set<T>(Dictionary<string, T> into, string key, T value)
		{
			var s = S;
			s.ints.Remove(key); s.strings.Remove(key);
			into[key] = value;
			Save();
		}

		static T Get<T>(Dictionary<string, T> from, string key, T defaultValue)
		{
			T v;
			return key != null && from.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(S.ints, key, value); }
		public static void SetString(string key, string value) { Set(S.strings, key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(S.ints, key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(S.strings, key, defaultValue); }

		public static void Save()
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(S, json));
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8, Android = 11, LinuxEditor = 16
	}

	public static class Application
	{
		/// <summary>Set by Host.SetPlatform; by default the editor, where neither Android nor IPhonePlayer matches.</summary>
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxEditor;
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1080;
		internal static int height { get; set; } = 1920;
	}
}
