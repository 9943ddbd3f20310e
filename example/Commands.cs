// The start's command reader: one command line at a time drives the engine stand-in (frames, touches, keys, clicks)
// and prints a status on request. It also prints the game's events (states, transitions, jumps, hits, messages).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TabTale;
using TabTale.Publishing;
using TabTale.RunnerCore.OlympicRun;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public class Commands
	{
		public const float FrameTime = 1f / 60f;
		readonly SceneParts s;
		Vector3 pressedAt;
		string lastMessage = "";

		/// <summary>Call right after Scene.Build, before any frame, so the first Loading and Ready are traced.</summary>
		public Commands(SceneParts scene)
		{
			s = scene;
			Host.SetMousePosition(Centre);
			var e = EventManager.Events;
			e.gameStateChanged += state => Console.WriteLine("State: " + state);
			e.transitionScreenStart += () => Console.WriteLine("Transition: start");
			e.transitionScreenMid += () => Console.WriteLine("Transition: mid");
			e.transitionScreenEnd += () => Console.WriteLine("Transition: end");
			e.playerJumped += result => Console.WriteLine("Jump: " + result);
			e.obstacleHit += o => Console.WriteLine("Hit: " + o.description.visualKey);
			e.raceFinished += place => Console.WriteLine("Finished: " + place);
			e.countrySelected += c => Console.WriteLine("Country selected: " + c.Alpha3);
			Get<SocialServiceAuthenticateSignal>().AddListener((ok, message) => Console.WriteLine("Platform sign-in: " + ok + ", " + message));
			var touch = TTouchKit.Core;
			touch.tapGestureEvent += p => Console.WriteLine("Gesture: tap at " + p);
			touch.swipeGestureEvent += (p, power, direction) => Console.WriteLine("Gesture: swipe " + direction + " power " + power.ToString("F0", CultureInfo.InvariantCulture));
			touch.DragGestureStartEvent += p => Console.WriteLine("Gesture: drag from " + p);
			touch.DragGestureEndEvent += (p, q, d) => Console.WriteLine("Gesture: drag to " + p + " in " + d.ToString("F2", CultureInfo.InvariantCulture) + " s");
			touch.LongpressGestureStartEvent += p => Console.WriteLine("Gesture: long press at " + p);
			touch.LongpressGestureEndEvent += (p, d) => Console.WriteLine("Gesture: long press ended after " + d.ToString("F2", CultureInfo.InvariantCulture) + " s");
		}

		static Vector3 Centre { get { return new Vector3(Scene.Width / 2, Scene.Height / 2, 0f); } }

		static T Get<T>() { return BaseContext.Current.injectionBinder.GetInstance<T>(); }

		/// <summary>Runs one command line, writing what happens to Console.Out. Returns false if it was not understood.</summary>
		public bool Run(string line)
		{
			var a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#")) return true;
			Console.WriteLine("> " + string.Join(" ", a));
			string arg = a.Length > 1 ? a[1] : "";
			try
			{
				switch (a[0].ToLowerInvariant())
				{
					case "frames": Frames(int.Parse(arg)); return true;
					case "tap": Press(Centre); Frames(1); Release(); Frames(1); return true;
					case "press": Press(Point(a)); return true;
					case "move": Host.SetMousePosition(Point(a)); return true;
					case "release": Release(); return true;
					case "key": Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Frames(1); return true;
					case "click": Click(arg); return true;
					case "toggle": Toggle(arg); return true;
					case "pause": Host.SetApplicationPause(true); return true;
					case "resume": Host.SetApplicationPause(false); return true;
					case "net": Get<NetworkCheck>().SetConnection(arg == "on"); return true;
					case "ads": ((RewardedAds)Get<IRewardedAds>()).SetReady(arg == "on"); return true;
					case "skip": Get<ServerTime>().Skip(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture))); return true;
					case "name": Get<SetPlayerNameSignal>().Dispatch(string.Join(" ", a.Skip(1))); return true;
					case "show": Show(); return true;
				}
				Console.WriteLine("Unknown command: " + line.Trim());
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("Bad command: " + line.Trim() + " (" + e.Message + ")");
			}
			catch (Exception e) { Console.Error.WriteLine("Exception: " + e); }   // logged as the engine does; the program goes on
			return false;
		}

		/// <summary>Steps n frames of 1/60 s, printing each new message the track canvas shows.</summary>
		public void Frames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Host.Step(FrameTime);
				var text = s.Messages._text;
				if (s.Messages.gameObject.activeInHierarchy && text.text != lastMessage)
					Console.WriteLine("Message: " + (lastMessage = text.text));
			}
		}

		void Press(Vector3 at) { Host.SetMousePosition(pressedAt = at); Host.SetMouseButton(true); }

		// A release where the press was is a click on the full-screen button on top, as Unity's event system does.
		void Release()
		{
			Host.SetMouseButton(false);
			if (Input.mousePosition != pressedAt || s.Overlays.Any(s.Shown)) return;
			var target = s.TapTargets.FirstOrDefault(b => s.Shown(b.gameObject) && b.interactable);
			if (target != null) target.onClick.Invoke();
		}

		static Vector3 Point(string[] a)
		{
			return new Vector3(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture), 0f);
		}

		T Active<T>(string name) where T : Component
		{
			return Host.Objects().Where(g => g.name == name && s.Shown(g)).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
		}

		/// <summary>Presses the Button of the active object of that name, if interactable.</summary>
		public void Click(string name)
		{
			var b = Active<Button>(name);
			if (b == null) Console.WriteLine("No active button named " + name);
			else if (!b.interactable) Console.WriteLine(name + " is not interactable");
			else b.onClick.Invoke();
		}

		/// <summary>Taps the Toggle of the active object of that name.</summary>
		public void Toggle(string name)
		{
			var t = Active<UnityEngine.UI.Toggle>(name);
			if (t == null) Console.WriteLine("No active toggle named " + name);
			else if (!t.isOn || t.transform.parent.Cast<Transform>().Count(c => c.GetComponent<UnityEngine.UI.Toggle>() != null) < 2) t.isOn = !t.isOn;
			// (a toggle among sibling toggles is in a ToggleGroup: tapping the one that is on leaves it on)
		}

		/// <summary>The game state, the runners, and the text of every active Text.</summary>
		public void Show()
		{
			var g = s.Game;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "State: {0}  distance: {1:F1}  speed: {2:F1}  run coins: {3}  wallet: {4}  goal: {5:F0}",
				g.state, g.distance, g.speed, g.runCurrency, g.currencyStateModel.GetCurrencyAmount(Currency.Soft), g.goalDistance));
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Runner: {0} z={1:F1} height={2:F1}  npcs z@speed: {3}  camera z={4:F1} size={5:F1}  backgrounds z: {6}",
				s.Player.playerVisual != null ? s.Player.playerVisual.name : "-", s.Player.transform.position.z,
				s.Player.transform.GetChild(0).localPosition.y, string.Join(" ", s.Npcs.Select(n => string.Format(CultureInfo.InvariantCulture, "{0:F1}@{1:F1}", n.transform.position.z, n.speed))),
				s.Camera.transform.position.z, s.Camera.GetComponentInChildren<Camera>().orthographicSize,
				string.Join(" ", s.Backgrounds.Select(b => b.transform.position.z.ToString("F1", CultureInfo.InvariantCulture)))));
			var parts = s.Track.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).GroupBy(t => t.name).Select(p =>
				string.Format(CultureInfo.InvariantCulture, "{0} x{1} z {2:F0}..{3:F0}{4}", p.Key, p.Count(), p.Min(t => t.position.z), p.Max(t => t.position.z),
					p.Count(t => t.GetComponent<Obstacle>() != null && t.GetComponent<Obstacle>().particle != null) is int n && n > 0 ? " (" + n + " knocked down)" : ""));
			Console.WriteLine("Track: " + string.Join(", ", parts));
			var live = Host.Objects().Where(o => o.transform.parent == null).SelectMany(o => Tree(o.transform)).Where(s.Shown).ToArray();
			var flags = live.Select(o => o.GetComponent<FlagView>()).Where(f => f != null && f.selfRenderer2D != null && f.selfRenderer2D.sprite != null);
			Console.WriteLine("Flags: " + string.Join(" ", flags.Select(f => f.transform.parent.name + "=" + f.selfRenderer2D.sprite.name)));
			foreach (var t in live.SelectMany(o => o.GetComponents<Text>()).Where(t => t.text != ""))
				Console.WriteLine("  " + Path(t.transform) + ": " + t.text.Replace("\n", " | "));
			if (s.Characters.screen.gameObject.activeInHierarchy)
				Console.WriteLine("Carousel: " + string.Join(", ", s.Characters.charactersData.Select((c, i) => (i == s.Characters.currentNodeId ? "[" : "")
					+ c.itemConfigData.name + (c.owned ? " (owned" + (c.inUse ? ", in use)" : ")") : "") + (i == s.Characters.currentNodeId ? "]" : ""))));
			if (s.Pregame.screen.gameObject.activeInHierarchy)
				Console.WriteLine("Podium: " + string.Join(", ", s.Pregame.platformPlaces.Select(p => p.name + "=" + (p.childCount > 0 ? p.GetChild(0).name : "-"))));
			Console.WriteLine("Buttons: " + string.Join(", ", live.Select(o => o.GetComponent<Button>()).Where(b => b != null)
				.Select(b => b.name + (b.interactable ? "" : " (off)"))));
			var toggles = live.Select(o => o.GetComponent<UnityEngine.UI.Toggle>()).Where(t => t != null).ToArray();
			if (toggles.Length > 0) Console.WriteLine("Toggles: " + string.Join(", ", toggles.Select(t => t.name + (t.isOn ? " (on)" : ""))));
		}

		// Depth first in sibling order, as a UI list is drawn.
		static IEnumerable<GameObject> Tree(Transform t)
		{
			return new[] { t.gameObject }.Concat(t.Cast<Transform>().SelectMany(Tree));
		}

		// The object's name under its two nearest parents, e.g. "ReadyPanel/Play/Label" or "Rows/Row1/Place".
		static string Path(Transform t)
		{
			string path = t.name;
			for (int i = 0; i < 2 && t.parent != null && t.parent.name != "Canvas"; i++) path = (t = t.parent).name + "/" + path;
			return path;
		}
	}
}
