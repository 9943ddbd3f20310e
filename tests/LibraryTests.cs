// Jobs 20 (its deferred-removal rule), 21, 25 and 26, and the rules of the score labels and the gift delays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EnumExtensions;
using Example;
using TabTale;
using TabTale.Plugins.Ilrd;
using TabTale.RunnerCore;
using TabTale.RunnerCore.OlympicRun;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class LibraryTests : GameTest
	{
		static T Get<T>() { return BaseContext.Current.injectionBinder.GetInstance<T>(); }

		[Fact]
		public void Job26_LibraryCalls_PoolEnumsUtilityCloneAndRoutines()
		{
			// InstancePool: a freed copy comes back detached and inactive, and is handed out again.
			var prefab = Host.CreatePrefab("Row").AddComponent<BoxCollider>();
			var pool = new InstancePool<BoxCollider>(prefab);
			var row = pool.Obtain();
			Assert.False(row == prefab);
			Assert.Equal("Row", row.name);
			Assert.False(row.gameObject.activeSelf);
			row.transform.SetParent(new GameObject("Content").transform);
			row.gameObject.SetActive(true);
			pool.Free(row);
			Assert.True(row.transform.parent == null);
			Assert.False(row.gameObject.activeSelf);
			Assert.Same(row, pool.Obtain());
			Assert.NotSame(row, pool.Obtain());

			// EnumerationExtensions on a flags enum.
			var type = TTouchKit.TouchType.NONE.Add(TTouchKit.TouchType.DRAG);
			Assert.True(type.Has(TTouchKit.TouchType.DRAG) && type.Has(TTouchKit.TouchType.NONE));
			Assert.False(type.Has(TTouchKit.TouchType.TAP));
			Assert.True(type.Remove(TTouchKit.TouchType.DRAG).Remove(TTouchKit.TouchType.DRAG).Is(TTouchKit.TouchType.NONE));
			Assert.False(type.Is(TTouchKit.TouchType.DRAG));

			// Utility: Revolution wraps one step around [min, max]; SetLayer reaches every descendant.
			Assert.Equal(new[] { 4, 0, 2, 0, 4 }, new[] { -1, 9, 2, 0, 4 }.Select(n => Utility.Revolution(n, 0, 4)));
			var root = new GameObject("Root");
			var grandChild = new GameObject("GrandChild");
			grandChild.transform.SetParent(new GameObject("Child").transform);
			grandChild.transform.parent.SetParent(root.transform);
			root.transform.SetLayer(9);
			Assert.Equal(new[] { 9, 9, 9 }, new[] { root, grandChild.transform.parent.gameObject, grandChild }.Select(g => g.layer));

			// CinemaEpisodeData.Clone copies every field into a separate object.
			var episode = new CinemaEpisodeData { id = "e1", name = "Final", index = 3, videoId = "v", previewImage = "p", thumbnail = "t",
				videoUri = "u", coomingSoon = true, lastDateAsNewVideo = new DateTime(2016, 5, 1) };
			var copy = (CinemaEpisodeData)episode.Clone();
			Assert.NotSame(episode, copy);
			Assert.Equal(new object[] { "e1", "Final", 3, "v", "p", "t", "u", true, new DateTime(2016, 5, 1) },
				new object[] { copy.id, copy.name, copy.index, copy.videoId, copy.previewImage, copy.thumbnail, copy.videoUri, copy.coomingSoon, copy.lastDateAsNewVideo });
			copy.name = "Other";
			Assert.Equal("Final", episode.name);

			// Routines: start (first step next frame), asap (first step now), waits of a frame and of seconds,
			// destroy, flush and replay.
			var log = new List<string>();
			IEnumerable Fiber(string name)
			{
				log.Add(name + "1");
				yield return null;
				log.Add(name + "2");
				yield return 0.5f;
				log.Add(name + "3");
			}
			string Take() { var s = string.Join(" ", log); log.Clear(); return s; }
			string Step() { Host.Step(0.25f); return Take(); }
			var core = RoutineManager.Core;
			var a = core.startRoutine(Fiber("a"));
			Assert.Empty(log);
			Assert.Equal("a1", Step());
			Assert.Equal("a2", Step());
			Assert.Equal("", Step());
			Assert.Equal("a3", Step());
			Assert.True(a.finished);

			var b = core.startRoutineAsap(Fiber("b"));
			Assert.Equal("b1", Take());
			Assert.Equal("b2", Step());
			core.destroyRoutine(b);
			Assert.True(b.finished);
			Assert.Equal("", Step() + Step());

			var c = core.startRoutine(Fiber("c"));
			core.flushRoutine(c);
			Assert.Equal("c1 c2 c3", Take());
			Assert.True(c.finished);

			var d = core.startRoutine(Fiber("d"));
			Assert.Equal("d1", Step());
			Assert.Equal("d2", Step());
			var old = d;
			core.replayRoutine(ref d);
			Assert.True(old.finished && !d.finished);
			Assert.Equal("d1", Step());
			Assert.Equal("d2", Step());
		}

		/// <summary>Presses at the first point, moves to each next one a frame apart, holds for more frames, releases.</summary>
		static void Gesture(int hold, params Vector3[] path)
		{
			Host.SetMousePosition(path[0]);
			Host.SetMouseButton(true);
			Frames(1);
			foreach (var point in path.Skip(1))
			{
				Host.SetMousePosition(point);
				Frames(1);
			}
			Frames(hold);
			Host.SetMouseButton(false);
			Frames(1);
		}

		[Fact]
		public void Job25_Gestures_TapSwipeDragAndLongPress()
		{
			var kit = TTouchKit.Core;
			var log = new List<string>();
			var moves = new List<Vector3>();
			float longpressTime = 0f;
			kit.tapGestureEvent += p => log.Add("tap " + p.x + "," + p.y);
			kit.swipeGestureEvent += (p, power, direction) => log.Add("swipe " + direction + " " + (int)Math.Round(power));
			kit.DragGestureStartEvent += p => log.Add("drag start");
			kit.DragGestureEvent += (p, previous) => moves.Add(p - previous);
			kit.DragGestureEndEvent += (p, previous, duration) => log.Add("drag end");
			kit.LongpressGestureStartEvent += p => log.Add("longpress start");
			kit.LongpressGestureEndEvent += (p, duration) => { log.Add("longpress end"); longpressTime = duration; };
			string Take() { var s = string.Join(", ", log); log.Clear(); return s; }

			Gesture(0, new Vector3(100, 200, 0));
			Assert.Equal("tap 100,200", Take());

			Gesture(0, new Vector3(100, 200, 0), new Vector3(160, 210, 0));
			Assert.Equal("swipe RIGHT 61", Take());

			// A slow drag (longer than a swipe) reports each frame's move.
			Gesture(0, Enumerable.Range(0, 40).Select(i => new Vector3(100 + 10 * i, 200, 0)).ToArray());
			Assert.Equal("drag start, drag end", Take());
			Assert.Equal(39, moves.Count);
			Assert.All(moves, m => Assert.Equal(new Vector3(10, 0, 0), m));

			// Holding still: a drag by time, then a long press from 0.23 s, ended (and timed) at the release.
			Gesture(40, new Vector3(300, 300, 0));
			Assert.Equal("drag start, longpress start, longpress end, drag end", Take());
			Assert.InRange(longpressTime, 0.4f, 0.5f);
		}

		/// <summary>The axis comes from the path length along each axis, the sign from the net displacement; the
		/// power is the straight distance from start to end.</summary>
		[Theory]
		[InlineData("LEFT", 61, -60, 10)]
		[InlineData("UP", 61, 10, 60)]
		[InlineData("DOWN", 61, 10, -60)]
		[InlineData("UP", 28, 20, 20)]
		[InlineData("RIGHT", 20, 40, 0, 0, 0, 0, -20)]
		public void TTouchKit_SwipeDirectionAndPower(string direction, int power, params int[] offsets)
		{
			string swipe = null;
			TTouchKit.Core.swipeGestureEvent += (p, pw, d) => swipe = d + " " + (int)Math.Round(pw);
			var start = new Vector3(300, 300, 0);
			var path = new[] { start }.Concat(Enumerable.Range(0, offsets.Length / 2)
				.Select(i => start + new Vector3(offsets[2 * i], offsets[2 * i + 1], 0))).ToArray();
			Gesture(0, path);
			Assert.Equal(direction + " " + power, swipe);
		}

		[Fact]
		public void Job21_TransitionScreen_KeysPlayTransitionsCallbacksOnce()
		{
			var s = Scene.Build();
			Frames(300);   // the start's own transition plays out
			var screen = s.Transition.screen.gameObject;
			Assert.False(screen.activeSelf);
			int start = 0, mid = 0, end = 0;
			EventManager.Events.transitionScreenStart += () => start++;
			EventManager.Events.transitionScreenMid += () => mid++;
			EventManager.Events.transitionScreenEnd += () => end++;
			string Counts() { return start + " " + mid + " " + end; }
			// Each transition's delays spread out from its seed stripe, which starts at once whatever delay it had.
			void Press(KeyCode key) { foreach (var x in s.Transition.stripes) x.delay = 1f; Host.PressKey(key); }
			void SeedStripeFirst() { Assert.Single(s.Transition.stripes, x => x.delay == 0f); }

			// Q: the full transition covers the screen, is full at half time and uncovers it at the end.
			Press(KeyCode.Q);
			Frames(60);
			Assert.Equal("1 0 0", Counts());
			Assert.True(screen.activeSelf);
			Frames(30);
			Assert.Equal("1 1 0", Counts());
			Frames(70);
			Assert.Equal("1 1 1", Counts());
			Assert.False(screen.activeSelf);
			SeedStripeFirst();

			// W: in leaves the screen covered; E: out starts from the middle, keeps the tilt and uncovers it;
			// R: out with a new tilt.
			Press(KeyCode.W);
			Frames(160);
			Assert.Equal("2 2 2", Counts());
			Assert.True(screen.activeSelf);
			SeedStripeFirst();
			float angle = s.Transition.screenAngle;
			Press(KeyCode.E);
			Frames(1);
			Assert.Equal("3 3 2", Counts());
			Frames(80);
			Assert.Equal("3 3 3", Counts());
			Assert.False(screen.activeSelf);
			SeedStripeFirst();
			Assert.Equal(angle, s.Transition.screenAngle);
			Press(KeyCode.R);
			Frames(80);
			Assert.Equal("4 4 4", Counts());
			Assert.False(screen.activeSelf);
			SeedStripeFirst();
			Assert.NotEqual(angle, s.Transition.screenAngle);

			// The callbacks given to Transition fire once each, and not for the next (in) transition.
			int onStart = 0, onMid = 0, onEnd = 0;
			s.Transition.Transition(() => onStart++, () => onMid++, () => onEnd++);
			Assert.Equal(1, onStart);
			Frames(160);
			Host.PressKey(KeyCode.W);
			Frames(160);
			Assert.Equal(new[] { 1, 1, 1 }, new[] { onStart, onMid, onEnd });
			Assert.Equal("6 6 6", Counts());
		}

		[Fact]
		public void BackButtonManager_RemovalDuringPressIsDeferredAndNotRepeated()
		{
			Scene.Build();
			Frames(5);
			var manager = Get<BackButtonManager>();
			manager.clearAll();
			int lowerCalls = 0, countDuringPress = 0;
			BackButtonHandlerDelegate lower = () => { lowerCalls++; return false; };
			BackButtonHandlerDelegate upper = () => { manager.RemoveBackButtonHandler(lower); countDuringPress = manager.numberOfHandlers; return false; };
			manager.AddBackButtonHandler(lower);
			manager.AddBackButtonHandler(upper);

			Host.PressKey(KeyCode.Escape);
			Frames(1);
			Assert.Equal(2, countDuringPress);
			Assert.Equal(1, manager.numberOfHandlers);

			// Re-added after that press, it is the newest handler and stays through the next presses.
			manager.AddBackButtonHandler(lower);
			Host.PressKey(KeyCode.Escape);
			Frames(1);
			Assert.Equal(2, manager.numberOfHandlers);
			Host.PressKey(KeyCode.Escape);
			Frames(1);
			Assert.Equal(2, lowerCalls);
			Assert.Equal(2, manager.numberOfHandlers);
		}

		[Fact]
		public void RoutineManager_ZeroWaitNestedStartReplayAfterEndAndEndlessFlush()
		{
			var core = RoutineManager.Core;
			var log = new List<string>();
			IEnumerable Zero() { log.Add("z1"); yield return 0f; log.Add("z2"); }
			IEnumerable Inner() { log.Add("i1"); yield break; }
			IEnumerable Outer() { log.Add("o1"); core.startRoutine(Inner()); yield return null; }
			IEnumerable Endless() { while (true) yield return null; }
			string Step() { Host.Step(0.25f); var s = string.Join(" ", log); log.Clear(); return s; }

			// A wait of zero seconds resumes on the next frame.
			var zero = core.startRoutineAsap(Zero());
			Assert.Equal("z1 z2", Step());
			Assert.True(zero.finished);

			// A routine started by another's step waits for the next frame.
			core.startRoutine(Outer());
			Assert.Equal("o1", Step());
			Assert.Equal("i1", Step());

			// A finished routine replays from its beginning.
			core.replayRoutine(ref zero);
			Assert.False(zero.finished);
			Assert.Equal("z1", Step());

			// Flushing a fiber that never ends still returns, and stops it.
			var endless = core.startRoutine(Endless());
			core.flushRoutine(endless);
			Assert.True(endless.finished);
		}

		[Theory]
		[InlineData(9999, "9999")]
		[InlineData(12345, "12.3K")]
		[InlineData(2500000, "2.5M")]
		public void LeaderboardView_ScoreToLabel(int score, string label)
		{
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;   // the label uses the device's decimal mark
			try { Assert.Equal(label, LeaderboardView.ScoreToLabel(score)); }
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Theory]
		[InlineData(DelayType.Days)]
		[InlineData(DelayType.Hours)]
		[InlineData(DelayType.Minutes)]
		public void GiftService_DelayTypeSetsTheCooldown(DelayType delayType)
		{
			Scene.Build();
			var gifts = Get<GiftService>();
			var clock = Get<ServerTime>();
			var config = Get<RewardConfigModel>().GetConfig("gifts");
			var saved = (config.delayType, config.delays[0]);
			var unit = delayType == DelayType.Days ? TimeSpan.FromDays(1) : delayType == DelayType.Hours ? TimeSpan.FromHours(1) : TimeSpan.FromMinutes(1);
			void AssertLeft(double seconds) { Assert.InRange(gifts.GetSecondsToNextGift().TotalSeconds, seconds - 2, seconds + 2); }
			string zone = Environment.GetEnvironmentVariable("TZ");
			try
			{
				// A local clock away from UTC (and without summer time), so that mixing UTC and local dates shows.
				Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
				TimeZoneInfo.ClearCachedData();
				config.delayType = delayType;
				config.delays[0] = 3;
				Assert.True(gifts.GiftAvailable());
				Assert.NotNull(gifts.GetRandomGift());
				Assert.False(gifts.GiftAvailable());
				AssertLeft(3 * unit.TotalSeconds);
				clock.Skip(3 * unit - TimeSpan.FromSeconds(30));
				AssertLeft(30);
				Assert.False(gifts.GiftAvailable());
				clock.Skip(TimeSpan.FromMinutes(1));
				AssertLeft(-30);
				Assert.True(gifts.GiftAvailable());
			}
			finally
			{
				(config.delayType, config.delays[0]) = saved;
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}
	}
}
