// The jobs the game does for a player, one test each, played through the example's scene and commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Example;
using TabTale;
using TabTale.RunnerCore.OlympicRun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = TabTale.RunnerCore.OlympicRun.GameController.State;
using Row = TabTale.RunnerCore.OlympicRun.PlayerInfoView;

namespace Tests
{
	/// <summary>The example's scene and command reader, and the moves the job tests share.</summary>
	public abstract class SceneTest : GameTest
	{
		/// <summary>
		/// The scene built by the latest Start; each Start replaces it, so a test that calls Start
		/// more than once reads only the newest scene.
		/// </summary>
		protected SceneParts s;
		/// <summary>
		/// The command reader bound to s; Run, Until, Drag and every frame step drive the scene
		/// through it.
		/// </summary>
		protected Commands c;

		/// <summary>Builds the scene (a first launch unless tutorial is false) and lets the start play out to Ready.</summary>
		protected void Start(RuntimePlatform? platform = null, bool tutorial = true)
		{
			// Fixing the culture keeps formatted and parsed numbers, such as the F-formatted run
			// time and the parsed total distance, independent of the machine's settings.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// A fixed seed makes the stub's random draws repeat from one run of a test to the
			// next; a second Start in the same test reseeds them the same way.
			UnityEngine.Random.InitState(7);
			// The flag is written before the scene is built so the launch reads it. When tutorial
			// is true nothing is written, so a value left by an earlier launch, as in Job10, still
			// applies.
			if (!tutorial) PlayerPrefs.SetInt("isTutorial", 0);
			s = Scene.Build(platform);
			c = new Commands(s);
			// 160 frames cover loading and the opening transition; Job01 checks that these ended
			// in Ready.
			Run("frames 160");
		}

		/// <summary>Runs command lines; a command the example refuses, or a click it cannot do, fails the test.</summary>
		protected void Run(params string[] lines)
		{
			foreach (var line in lines)
			{
				// Only text printed by this one line is checked, so a message from an earlier line
				// cannot fail a later one.
				int mark = Printed.Length;
				// The command line itself is the failure message, naming what the reader refused.
				Assert.True(c.Run(line), line);
				var said = Printed.Substring(mark);
				// A click on a missing or non-interactable button is caught from these printed
				// phrases, in addition to the return value above.
				Assert.False(said.Contains("No active button") || said.Contains("is not interactable"), said);
			}
		}

		/// <summary>
		/// The text printed after a mark taken earlier from Printed.Length, used to check what one
		/// step printed.
		/// </summary>
		protected string Since(int mark) { return Printed.Substring(mark); }

		/// <summary>
		/// Counts the matches of part. Splitting gives one piece more than there are matches, so
		/// "a,b,a" split on "a" gives three pieces and the result is 2. Overlapping matches count
		/// once.
		/// </summary>
		protected static int Count(string text, string part) { return text.Split(part).Length - 1; }

		/// <summary>
		/// An instance from the current context's injection binder, used below for models, signals
		/// and services.
		/// </summary>
		protected static T Get<T>() { return BaseContext.Current.injectionBinder.GetInstance<T>(); }

		/// <summary>The answer of an outside service (the team server answers on the next frame).</summary>
		protected T Answer<T>(RSG.IPromise<T> promise)
		{
			// The callback may run at once or on a later frame. done records which one happened,
			// so Until stops as soon as the answer is in.
			bool done = false;
			T answer = default(T);
			promise.Done(x => { answer = x; done = true; });
			// At most five frames; with no answer by then, Until fails the test.
			Until(() => done, 5);
			return answer;
		}

		protected void Until(Func<bool> done, int frames = 900)
		{
			// The condition is checked before each frame, so one that already holds costs no
			// frames. The loop stops after frames steps.
			for (int i = 0; i < frames && !done(); i++) c.Frames(1);
			// Checked once more after the last step, so a condition reached on the final frame
			// still passes.
			Assert.True(done(), "condition not reached in " + frames + " frames");
		}

		/// <summary>Play, the countdown, then the tap area's Run command (input on, no waiting).</summary>
		protected void Go()
		{
			// The countdown runs inside Until's frames. The tap-area click then starts the runner
			// without its start wait, which Job24 relies on.
			Run("click Play");
			Until(() => s.Game.state == State.Playing);
			Run("click TapArea");
		}

		/// <summary>
		/// Nothing steers, so the race runs on until an obstacle or the finish ends it, within
		/// Until's default 900 frames.
		/// </summary>
		protected void Crash() { Until(() => s.Game.state == State.End); }

		/// <summary>Races until an end screen offers the video (the last stripe's offer is drawn at random).</summary>
		protected void EndWithVideoOffer()
		{
			Go();
			Crash();
			// Up to ten more races. Each restart waits the same 160 frames as Start before racing
			// again.
			for (int i = 0; i < 10 && !Offers().Contains(Content.Type.VIDEO); i++)
			{
				Run("click Restart", "frames 160");
				Go();
				Crash();
			}
			// Fails the test if ten restarts never drew the video offer.
			Assert.Contains(Content.Type.VIDEO, Offers());
		}

		/// <summary>A drag of dx pixels across the carousel in nine frames, then the carousel settles.</summary>
		protected void Drag(int dx)
		{
			// Moves from x = 360 on row 640 to 360 + dx in two steps. For example, dx = 150 goes
			// to 435 and then 510. Integer halving rounds only the middle point; the end point is
			// exact. The last 50 frames let the carousel settle.
			Run("press 360 640", "frames 3", "move " + (360 + dx / 2) + " 640", "frames 3", "move " + (360 + dx) + " 640", "frames 3", "release", "frames 50");
		}

		/// <summary>
		/// The runner's world z, which these tests treat as the distance run.
		/// </summary>
		protected float Z { get { return s.Player.transform.position.z; } }

		/// <summary>
		/// Jump height is the first child's local y. Job03 takes 0 as landed.
		/// </summary>
		protected float Height { get { return s.Player.transform.GetChild(0).localPosition.y; } }

		/// <summary>
		/// Only active direct children of the track count. Matching is by prefix, so "Obstacle"
		/// also matches longer names that start with it.
		/// </summary>
		protected IEnumerable<Transform> TrackParts(string name)
		{
			return s.Track.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith(name));
		}

		/// <summary>The centre obstacle of the next row ahead of the runner.</summary>
		protected Obstacle NextRow()
		{
			// Only the centre lane (|x| < 0.1) counts. Rows less than 0.6 units ahead are skipped
			// so a row being passed is not picked. First throws when no row is left.
			return TrackParts("Obstacle").Where(t => Mathf.Abs(t.position.x) < 0.1f && t.position.z > Z + 0.6f)
				.OrderBy(t => t.position.z).First().GetComponent<Obstacle>();
		}

		/// <summary>Taps when the next row is `error` units farther than the ideal take-off point (half a jump ahead).</summary>
		protected void JumpAt(float error)
		{
			Until(() =>
			{
				// The ideal take-off is the runner's z one frame later (Z + v * Frame) plus half a
				// jump's length (duration × speed / 2). For example, speed 10 and duration 0.6
				// give 3 units, so with error 0 the tap waits until the row is within 3.09 units
				// of next frame's z.
				float v = s.Game.speed;
				return NextRow().transform.position.z - (Z + v * Frame) - s.Player.jumpDuration * v * 0.5f <= error + 0.09f;
			});
			Run("tap");
		}

		/// <summary>
		/// The message label's text, such as READY?, SET., GO! or the finish place.
		/// </summary>
		protected string Message { get { return s.Messages._text.text; } }

		/// <summary>A scene object by name, or by "Parent/Name".</summary>
		protected static GameObject Find(string path)
		{
			// With a slash, the object's direct parent must have the first part as its name. Only
			// the first and last parts are used. First throws when nothing matches.
			var names = path.Split('/');
			return Host.Objects().First(o => o.name == names[^1] && (names.Length == 1 || o.transform.parent != null && o.transform.parent.name == names[0]));
		}

		protected static string TextOf(string name) { return Find(name).GetComponent<Text>().text; }

		protected static int Progress(string key)
		{
			// -1 marks a key with no stored progress, so it differs from a stored 0, which Job17
			// expects after joining another team.
			var p = Get<ProgressStateModel>().GetProgress(key);
			return p == null ? -1 : p.value;
		}

		protected static int Wallet { get { return Get<CurrencyStateModel>().GetCurrencyAmount(Currency.Soft); } }

		/// <summary>
		/// The three-letter country code for a two-letter one; flag sprites are named by it.
		/// </summary>
		protected static string Alpha3(string alpha2) { return FlagMapper.FromAlpha2(alpha2).Alpha3; }

		protected Sprite PlayerFlag { get { return s.Player.GetComponentInChildren<FlagView>().selfRenderer2D.sprite; } }

		/// <summary>The offers placed in the active stripes, top first.</summary>
		protected Content.Type[] Offers()
		{
			// Each active stripe gives the type of its first direct child that has a Content
			// component, in the stripes' list order. First throws if a stripe has none.
			return s.Notifications.stripes.Where(x => x.gameObject.activeSelf)
				.Select(x => x.transform.Cast<Transform>().Select(t => t.GetComponent<Content>()).First(o => o != null).type).ToArray();
		}

		protected Row[] Rows()
		{
			// Active children of the leaderboard content that carry a row view, in sibling order.
			// Children without the view, such as a login button, are left out.
			return s.Leaderboard.content.Cast<Transform>().Select(t => t.GetComponent<Row>()).Where(r => r != null && r.gameObject.activeSelf).ToArray();
		}
	}

	public class JobTests : SceneTest
	{
		[Fact]
		public void Job01_Start_ReadyWithTrackRunnersCameraAndMessage()
		{
			// The log order proves Loading came before Ready, and that the transition started
			// before it ended.
			Start();
			Assert.Equal(State.Ready, s.Game.state);
			Assert.True(Printed.IndexOf("State: Loading") < Printed.IndexOf("State: Ready"));
			Assert.True(Printed.IndexOf("Transition: start") < Printed.IndexOf("Transition: end"));
			Assert.False(s.Transition.screen.gameObject.activeSelf);
			Assert.True(TrackParts("Tile").Count() >= 2);
			// The first row spans five lanes 3 units apart; NextRow's |x| < 0.1 filter narrows it
			// to the centre one.
			Assert.Equal(new[] { -6f, -3f, 0f, 3f, 6f }, TrackParts("Obstacle").Where(t => t.position.z == 50f).Select(t => t.position.x).OrderBy(x => x));
			Assert.Contains(s.Track.transform.Cast<Transform>(), t => new[] { "Tree", "Stand", "Banner" }.Contains(t.name));
			Assert.Equal(4, s.Game.npcs.Count);
			Assert.All(s.Npcs, n => Assert.True(n.transform.position.z == 0f && n.playerVisual != null));
			// Assert.Equal goes through Vector3.Equals, which is exact per component, not the
			// approximate ==. The camera must sit exactly 8 up and 12 behind the runner.
			Assert.Equal(s.Player.transform.position + new Vector3(0f, 8f, -12f), s.Camera.transform.position);
			Assert.True(s.Messages.gameObject.activeSelf);
			Assert.Equal("READY?", Message);
		}

		[Fact]
		public void Job02_Race_CountdownGoThenRunnerRunsAndTrackStreams()
		{
			Start();
			// Tile positions before the race, compared later to show tiles were added ahead and
			// recycled behind.
			var tiles = TrackParts("Tile").Select(t => t.position.z).ToArray();
			Run("click Play");
			Assert.Equal(State.Count, s.Game.state);
			Assert.Contains("Sound: play Set", Printed);
			// 60 frames into the countdown, the second call shows while the state is still Count.
			Run("frames 60");
			Assert.Equal("SET.", Message);
			Assert.Equal(State.Count, s.Game.state);
			Until(() => s.Game.state == State.Playing);
			Assert.Equal("GO!", Message);
			Assert.Contains("Sound: play Go", Printed);
			Assert.Equal(0f, Z);
			Run("frames 40");   // past the longest wait before running
			Assert.True(Z > 0f);
			Run("click TapArea");
			// One jump clears the row at 50. The runner then crashes or goes on; this test needs
			// it past 75, and expects another row at 130.
			JumpAt(0f);
			Until(() => Z > 75f);
			// The distance follows the runner's z to within 0.2.
			Assert.Equal(Z, s.Game.distance, 0.2f);
			// "F" in the invariant culture gives two decimals, so the label reads, for example,
			// 7.25s.
			Assert.Equal(s.Game.runDuration.ToString("F") + "s", TextOf("Time"));
			Assert.True(s.Game.runDuration > 6f);
			var now = TrackParts("Tile").Select(t => t.position.z).ToArray();
			Assert.True(now.Max() > tiles.Max() && now.Min() > tiles.Min());   // spawned ahead, recycled behind
			Assert.Contains(130f, TrackParts("Obstacle").Select(t => t.position.z));
			// Only obstacles may stay active more than 60 units behind the runner.
			Assert.DoesNotContain(s.Track.transform.Cast<Transform>(), t => t.gameObject.activeSelf && t.name != "Obstacle" && t.position.z < Z - 60f);
		}

		[Fact]
		public void Job03_JumpAndTiming_PerfectJumpThenSpinThenLanding()
		{
			Start();
			Go();
			JumpAt(0f);
			Assert.Contains("Jump: Perfect", Printed);
			Assert.Equal("PERFECT!", Message);
			Assert.Contains("Sound: play PerfectJump", Printed);
			// After the perfect jump the speed is 10.5; Job04 reads the same figure back after a
			// hit.
			Assert.Equal(10.5f, s.Game.speed);
			Run("frames 26");   // past the hurdle, still in the air
			Assert.True(Height > 2f);
			float peak = 0f;
			// In the air, the first tap starts a spin and the second does nothing, so only two
			// jump sounds have played.
			Run("tap", "tap");  // a spin, then nothing: two jumps until landing
			Assert.Equal(2, Count(Printed, "Sound: play Jump on"));
			Until(() => { peak = Mathf.Max(peak, Height); return Height == 0f; });
			// The spin arcs from the height it began at, so the peak goes past the normal
			// jumpHeight.
			Assert.True(peak > s.Player.jumpHeight);   // the spin arcs from the height it started at
			Assert.Equal("Run", s.Player.selfAnimator.lastTrigger);
			Assert.Equal(State.Playing, s.Game.state);
			// Back on the ground, a tap jumps again, making three jump sounds.
			Run("tap");
			Assert.Equal(3, Count(Printed, "Sound: play Jump on"));
		}

		[Fact]
		public void Job04_HitAndEnd_DeathLogsCreditsCoinsAndSavesTheRun()
		{
			Start();
			Go();
			JumpAt(0f);   // over the hurdles, through their coin
			Crash();      // into the pool
			Assert.Contains("Hit: Pool", Printed);
			Assert.Contains("Sound: play Pool on Main", Printed);
			Assert.Contains("Sound: play Death on Main", Printed);
			Assert.Contains("Sound: stop Music", Printed);
			Assert.True(Find("DeathFx").activeSelf);
			Assert.False(s.Player.playerVisual.gameObject.activeSelf);
			Assert.Equal(10f, s.Game.speed);   // 10.5 less the hit's slowdown, kept at the minimum
			int d = (int)s.Game.distance;
			// The score is the whole distance divided by 5 with integer division; for example, 83
			// units give 16.
			Assert.Contains("Analytics: Run_Score {score=" + d / 5 + "}", Printed);
			Assert.Contains("Analytics: Run_Coins {coins=1}", Printed);
			Assert.Equal(1, Wallet);
			// Progress, top score and the lost match are checked only after 120 frames, once the
			// end message has shown.
			Run("frames 120");
			Assert.Contains("Message: OBSTACLE HIT!", Printed);
			Assert.Equal(d, Get<ProgressStateModel>().GetTopScore());
			Assert.Equal(d, Progress(GameController.PROGRESS_KEY));
			Assert.Equal(MatchStatus.Lost, Get<MatchStateModel>().MatchStatus);
		}

		[Fact]
		public void Job05_Coins_JumpingThroughTheCoinCountsAndPulses()
		{
			Start();
			Go();
			// The coin is a child of the next row's centre obstacle, taken before the jump passes
			// it.
			var coin = NextRow().GetComponentInChildren<Pickup>();
			Assert.NotNull(coin);
			var icon = Find("RunCoins").GetComponentInChildren<Image>().transform;
			JumpAt(0f);
			// The count must rise within 40 frames of the tap.
			Until(() => s.Game.runCurrency == 1, 40);
			Assert.False(coin.gameObject.activeSelf);
			Assert.Contains("Sound: play Coin on Main", Printed);
			// The count shows three digits, zero-padded.
			Assert.Equal("001", TextOf("Count"));
			Run("frames 10");
			// Ten frames in, the icon is pulsing above scale 1; 60 frames later it is back at
			// exactly 1.
			Assert.True(icon.localScale.x > 1f);
			Run("frames 60");
			Assert.Equal(1f, icon.localScale.x);
			Crash();
			Assert.Equal("001", TextOf("Amount"));
		}

		[Fact]
		public void Job06_FinishLine_PlaceMessageAndRaceFinished()
		{
			Start();
			Go();
			FinishPlace? place = null;
			int ahead = 0, coins = 0;
			float atLine = 0f;
			// The handlers are added after Go, so only coins picked up during the race are
			// counted. At the finish, the handler records the place, the number of NPCs ahead and
			// the distance at the line.
			EventManager.Events.coinCollected += coin => coins++;
			EventManager.Events.raceFinished += p => { place = p; ahead = s.Npcs.Count(n => n.transform.position.z > Z); atLine = s.Game.distance; };
			// Only rows before the goal are jumped. Past that point, single frames run until the
			// finish event or a crash ends the loop; a crash leaves place null and fails below.
			while (place == null && s.Game.state == State.Playing)
			{
				if (NextRow().transform.position.z < s.Game.goalDistance) JumpAt(0f);
				else Run("frames 1");
			}
			Assert.Equal(s.Game.goalDistance, s.Finish.transform.position.z);
			Assert.NotNull(place);
			// Place equals the NPCs ahead plus one, so two ahead gives #3. The cast means the
			// enum's values are the place numbers.
			Assert.Equal(ahead + 1, (int)place);
			Assert.Equal("#" + (ahead + 1), Message);
			Assert.Equal(State.End, s.Game.state);
			Assert.True(coins > 0);   // the End request credits the run's coins
			Assert.Contains("Analytics: Run_Coins {coins=" + coins + "}", Printed);
			Assert.Equal(coins, Wallet);
			Run("frames 120");   // the runner runs on behind the end screen; the match is saved at the line
			Assert.Equal((int)atLine, Progress(GameController.PROGRESS_KEY));
		}

		[Fact]
		public void Job07_NpcRunners_OwnPaceJumpBeforeObstaclesSpeedChanges()
		{
			Start();
			Run("click Play");
			var takeOff = new float[4];
			// Records each NPC's z on the first frame its first child leaves the ground. Runs
			// until every NPC passes 100, within 1500 frames.
			Until(() =>
			{
				for (int i = 0; i < 4; i++)
					if (takeOff[i] == 0f && s.Npcs[i].transform.GetChild(0).localPosition.y > 0f) takeOff[i] = s.Npcs[i].transform.position.z;
				return s.Npcs.All(n => n.transform.position.z > 100f);
			}, 1500);
			Assert.All(takeOff, z => Assert.InRange(z, 40f, 49f));   // at the trigger, before the row at 50
			// Four distinct z values show that each NPC keeps its own pace.
			Assert.Equal(4, s.Npcs.Select(n => n.transform.position.z).Distinct().Count());
			Assert.Contains(s.Npcs, n => n.speed != 10f);
			Assert.All(s.Npcs, n => Assert.InRange(n.speed, 10f, 16f));
		}

		[Fact]
		public void Job08_Restart_InterstitialTransitionSaveAndNewRace()
		{
			Start();
			Go();
			Crash();
			// The distance and the log mark are taken before the restart, so later checks read
			// only what the restart printed.
			int d = (int)s.Game.distance, mark = Printed.Length;
			Run("click Restart");
			// The interstitial is requested at the click, while the state stays End until the
			// transition runs.
			Assert.Contains("Ads: interstitial requested", Since(mark));
			Assert.Equal(State.End, s.Game.state);
			Run("frames 160");
			var said = Since(mark);
			Assert.Contains("Transition: mid", said);
			Assert.Contains("State: Loading", said);
			Assert.Contains("State: Ready", said);
			Assert.Equal(State.Ready, s.Game.state);
			Assert.Equal(0f, s.Game.runDuration);   // the race clock stopped at End
			Assert.Equal(d, Progress(GameController.PROGRESS_KEY));   // saved once
			Assert.Equal(0f, Z);
			Assert.Equal(0f, s.Game.distance);
			Assert.True(s.Player.playerVisual.gameObject.activeSelf);
			// All five obstacles of the first row are back at z 50, with no particle left on them.
			Assert.Equal(5, TrackParts("Obstacle").Count(t => t.position.z == 50f && t.GetComponent<Obstacle>().particle == null));
			Assert.All(s.Npcs, n => Assert.Equal(0f, n.transform.position.z));
			Assert.Equal("READY?", Message);
		}

		[Fact]
		public void Job09_Pause_TimeStopsUntilTheResumeButton()
		{
			Start();
			Run("pause");
			Assert.Equal(State.Ready, s.Game.state);   // only a running race pauses
			Go();
			Run("frames 30", "pause");
			Assert.Equal(State.Paused, s.Game.state);
			Assert.Equal(0f, Time.timeScale);
			float z = Z, t = s.Game.runDuration;
			// The resume command alone does not unpause: z and the race clock stay put until the
			// Resume button is clicked.
			Run("frames 30", "resume", "frames 5");
			Assert.Equal(State.Paused, s.Game.state);
			Assert.Equal(z, Z);
			Assert.Equal(t, s.Game.runDuration);
			Run("click Resume", "frames 5");
			Assert.Equal(State.Playing, s.Game.state);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(Z > z);
			// Resuming does not replay the Go sound.
			Assert.Equal(1, Count(Printed, "Sound: play Go"));
		}

		[Fact]
		public void Job10_Tutorial_TapEndsItAndItStaysEndedAfterARestart()
		{
			Start();
			Assert.True(s.Game.isTutorial);
			Assert.True(s.Tutorial.gameObject.activeSelf);
			Assert.False(s.Pregame.gameObject.activeSelf);
			// A tap ends the tutorial and clears its flag.
			Run("tap");
			Assert.False(s.Tutorial.gameObject.activeSelf);
			Assert.False(s.Game.isTutorial);

			Host.Reset();   // the program ends; the next launch reads the same PlayerPrefs file
			Start();
			Assert.False(s.Game.isTutorial);
			Assert.False(s.Tutorial.gameObject.activeSelf);
			Assert.True(s.Pregame.screen.gameObject.activeInHierarchy);
		}

		[Fact]
		public void Job11_CharacterSelection_CarouselButtonsSelectAndBack()
		{
			Start();
			Run("click Characters", "frames 80");
			var cs = s.Characters;
			Assert.True(cs.screen.gameObject.activeSelf);
			Assert.Equal(5, cs.charactersData.Count);
			// Five characters, of which only the first two show a checkmark.
			Assert.Equal(new[] { true, true, false, false, false }, cs.charactersData.Select(x => x.checkmark.gameObject.activeSelf));
			Assert.Equal("Rookie", s.Unlock.characterNameText.text);
			Assert.True(s.Unlock.btnSelected.gameObject.activeSelf);
			// Checks the shown name and that exactly the given button is active among the five
			// unlock-screen buttons. Passing a button outside that set expects all five hidden.
			void Shows(string name, Component button)
			{
				Assert.Equal(name, s.Unlock.characterNameText.text);
				var shown = new Component[] { s.Unlock.btnUnlock, s.Unlock.btnSelect, s.Unlock.btnSelected, s.Unlock.btnOffline, s.Unlock.btnFacebook };
				Assert.Equal(shown.Select(b => b == button), shown.Select(b => b.gameObject.activeSelf));
			}
			// A 150-pixel drag moves one node.
			Drag(150);
			Shows("Sprinter", s.Unlock.btnSelect);
			Drag(250);   // a quick, longer swipe moves several nodes
			Shows("Marathoner", s.Unlock.btnUnlock);
			Assert.Equal("$2.99", s.Unlock.btnUnlockPriceText.text);
			Run("net off");   // the shown buttons follow the network at once
			Shows("Marathoner", s.Unlock.btnOffline);
			Run("net on");
			Shows("Marathoner", s.Unlock.btnUnlock);
			Drag(-150);
			Shows("Champion", s.Unlock.btnFacebook);
			Drag(-150);
			Shows("Hurdler", s.Unlock.btnUnlock);
			Assert.Equal("$1.99", s.Unlock.btnUnlockPriceText.text);
			Drag(-150);
			Shows("Sprinter", s.Unlock.btnSelect);
			Run("click Select", "frames 160");
			// Selecting Sprinter swaps the runner's model for a Runner2 clone and marks that item
			// as in use.
			Assert.Equal("Runner2(Clone)", s.Player.playerVisual.name);
			Assert.Contains("Analytics: Character_Change", Printed);
			Assert.False(cs.screen.gameObject.activeSelf);
			Assert.True(Get<InventoryStateModel>().GetItem("Runner2").inUse);

			Run("click Characters", "frames 80");
			Assert.True(s.Unlock.btnSelected.gameObject.activeSelf);
			// Escape closes the character screen without selecting, as Job20 also shows.
			Run("key Escape", "frames 160");
			Assert.False(cs.screen.gameObject.activeSelf);
		}

		[Fact]
		public void Job12_Gift_CoinsUnlockScreenCooldownAndReadyAgain()
		{
			Start();
			Go();
			Crash();
			Assert.True(s.Gift.gift.interactable);
			Assert.True(s.Gift.onStyle.gameObject.activeSelf);
			Run("click Gift");
			Assert.Equal(100, Wallet);
			Assert.Contains("Analytics: Gift_Coins", Printed);
			Assert.True(s.GiftUnlock.gameObject.activeSelf);
			Assert.True(s.GiftUnlock.tapInfo.gameObject.activeSelf);
			Assert.False(s.Gift.gift.interactable);
			// A tap 30 frames after the click opens the gift; 80 more frames let +100 show.
			Run("frames 30", "tap", "frames 80");
			Assert.Equal("+100", s.GiftUnlock.plusCoins.text);
			Run("click Continue", "frames 2");
			Assert.False(s.GiftUnlock.gameObject.activeSelf);
			// The cooldown counter starts just under four hours.
			Assert.StartsWith("03:59:", s.Gift.giftCounter.text);
			Assert.False(s.Gift.gift.interactable);
			Assert.True(s.Gift.offStyle.gameObject.activeSelf);
			// Skipping 14400 seconds, exactly four hours, ends the cooldown.
			Run("skip 14400", "frames 2");
			Assert.True(s.Gift.gift.interactable);
			Assert.True(s.Gift.onStyle.gameObject.activeSelf);
			Assert.Equal("00:00:00", s.Gift.giftCounter.text);
			Run("click Gift", "frames 30");   // the next gift waits for its own tap
			Assert.True(s.GiftUnlock.tapInfo.gameObject.activeSelf);
			Assert.False(s.GiftUnlock.btnContinue.gameObject.activeSelf);
			Run("tap", "frames 80");
			Assert.True(s.GiftUnlock.btnContinue.gameObject.activeSelf);
		}

		[Fact]
		public void Job13_VideoReward_ReadyAdCreditsCoinsNoAdDoesNothing()
		{
			Start();
			EndWithVideoOffer();
			int wallet = Wallet;
			// 100 frames let the end screen finish first; with ads off, the video click must
			// change nothing.
			Run("frames 100", "ads off", "click Video");
			Assert.Equal(wallet, Wallet);
			Assert.DoesNotContain("Ads: rewarded video watched", Printed);
			Assert.DoesNotContain("Analytics: RV_For_Coins", Printed);
			Run("ads on", "click Video");
			Assert.Contains("Ads: rewarded video watched", Printed);
			Assert.Contains("Analytics: RV_For_Coins", Printed);
			// A watched video adds exactly 25 coins and switches the button to its off style.
			Assert.Equal(wallet + 25, Wallet);
			Assert.Equal("+25", s.Video.textCoins.text);
			Assert.True(s.Video.offStyle.gameObject.activeSelf);
			Assert.False(s.Video.onStyle.gameObject.activeSelf);
		}

		[Fact]
		public void Job14_EndScreenNotifications_OffersInStripesThenTheSave()
		{
			Start();
			Go();
			Crash();
			var offers = Offers();
			Assert.Equal(new[] { Content.Type.PRIZE, Content.Type.GIFT, Content.Type.LEADERBOARD }, offers.Take(3));   // first end: tutorial
			Assert.Contains(offers[3], new[] { Content.Type.VIDEO, Content.Type.FACEBOOK, Content.Type.RATEUS });
			Assert.Equal(4, offers.Length);
			Assert.Equal(4, s.Notifications.content.Count(x => x.gameObject.activeInHierarchy));
			Run("frames 85");   // the save waits for the last stripe: 3 x 0.25 + 0.8 s
			Assert.Equal(MatchStatus.Playing, Get<MatchStateModel>().MatchStatus);
			// After 100 frames in all, the match is saved as lost, with the whole distance as
			// progress.
			Run("frames 15");
			Assert.Equal(MatchStatus.Lost, Get<MatchStateModel>().MatchStatus);
			Assert.Equal((int)s.Game.distance, Progress(GameController.PROGRESS_KEY));
		}

		[Fact]
		public void Job15_Leaderboards_GlobalCountryAndFriendsTabs()
		{
			Start();
			var team = Get<TeamStateModel>().GetTeamId();
			Run("click Leaderboard", "frames 1");
			Assert.True(s.LeaderboardScreen.activeSelf);
			// The country tab is labelled with the three-letter code of the player's team.
			Assert.Equal(Alpha3(team), s.Leaderboard.countryToggle.GetComponentInChildren<Text>().text);
			var teams = Answer(Get<ITeamSyncService>().GetTopTeams(false)).OrderByDescending(t => t.score).ToList();   // the server owes no order
			var rows = Rows();
			Assert.Equal(teams.Count, rows.Length);
			Assert.Equal(teams.Select(t => t.teamInfo.name.ToTitle()), rows.Select(r => r.name.text));
			Assert.Equal(teams.Select(t => LeaderboardView.ScoreToLabel(t.score)), rows.Select(r => r.score.text));
			Assert.Equal(teams.Select(t => Alpha3(t.id)), rows.Select(r => r.icon.sprite.name));
			// Places are three-digit, zero-padded numbers followed by a dot.
			Assert.Equal(new[] { "001.", "002.", "003." }, rows.Take(3).Select(r => r.place.text));
			// The first three rows get the medal panels; the fourth gets the plain one.
			Assert.Equal(new[] { "Gold", "Silver", "Bronze", "OtherRow" }, rows.Take(4).Select(r => r.panel.sprite.name));

			Run("toggle Country", "frames 3");
			rows = Rows();
			// Single throws unless exactly one row carries the player's panel sprite.
			var me = rows.Single(r => r.panel.sprite == s.Leaderboard.player);
			Assert.Equal("(me) Player", me.name.text);
			Assert.Equal(rows.Select(r => r.scoreValue).OrderByDescending(v => v), rows.Select(r => r.scoreValue));
			// Places run from 001. upward without gaps, matching the score order checked above.
			Assert.Equal(Enumerable.Range(1, rows.Length).Select(i => i.ToString("D3") + "."), rows.Select(r => r.place.text));

			Run("toggle Friends", "frames 3");
			// Before sign-in, the friends tab has no rows, only a button.
			Assert.Empty(Rows());
			Assert.NotNull(s.Leaderboard.content.GetComponentInChildren<Button>());   // log in first

			((SocialNetworkService)Get<ISocialNetworkService>()).SignInLocalUser("Maya", "42");
			Run("toggle Friends", "frames 5");
			rows = Rows();
			// The friends come first in score order, and the signed-in user comes last.
			Assert.Equal(new[] { "Alex Runner", "Maya Sprint", "Tom Hurdle", "Maya" }, rows.Select(r => r.name.text));
			Assert.Equal(new[] { "001.", "002.", "003.", "004." }, rows.Select(r => r.place.text));
		}

		[Fact]
		public void Job16_PregameLeaderboard_TopFiveAndPodiumUntilAPress()
		{
			// Not a first launch, so the pregame board shows instead of the tutorial.
			Start(tutorial: false);
			var p = s.Pregame;
			Assert.True(p.screen.gameObject.activeInHierarchy);
			Assert.False(p.loadingLabel.gameObject.activeSelf);
			var teams = Answer(Get<ITeamSyncService>().GetTopTeams(false)).OrderByDescending(t => t.score).ToList();   // the server owes no order
			Assert.Equal(new[] { "1.", "2.", "3.", "4.", "5." }, p.listItems.Select(i => i.placeNumber.text));
			Assert.Equal(teams.Take(5).Select(t => t.teamInfo.name.ToTitle()), p.listItems.Select(i => i.countryName.text));
			Assert.Equal(teams.Take(5).Select(t => Alpha3(t.id)), p.listItems.Select(i => i.countryFlag.sprite.name));
			Assert.Equal(teams.Take(5).Select(t => PregameLeaderboard.ScoreToLabel(t.score)), p.listItems.Select(i => i.metersCounter.text));
			// Zip stops at the shorter list, so only the five shown items are checked against the
			// top five teams.
			foreach (var (item, t) in p.listItems.Zip(teams))
			{
				var arrows = new[] { "Same", "Down", "Up" }.Select(n => item.transform.FindChild(n).gameObject.activeSelf).ToArray();
				// Exactly one arrow is active: Same for no change, Down for a negative rank change
				// and Up for a positive one.
				Assert.Equal(new[] { t.rankChange == 0, t.rankChange < 0, t.rankChange > 0 }, arrows);
			}
			Assert.All(p.platformPlaces, place => Assert.Equal(1, place.childCount));
			// Any press closes the board.
			Run("press 100 100", "frames 1", "release");
			Assert.False(p.screen.gameObject.activeSelf);
		}

		[Fact]
		public void Job17_TeamsAndFlags_PlayerFlagJoinAnotherCountryFromEnd()
		{
			Start();
			var team = Get<TeamStateModel>().GetTeamId();
			Assert.False(string.IsNullOrEmpty(team));   // a new player joins this machine's team
			Assert.Equal(Alpha3(team), PlayerFlag.name);
			Go();
			Crash();
			Run("frames 100");
			Assert.True(Progress(GameController.PROGRESS_KEY) > 0);
			// Picks a team other than the current one.
			string pick = team == "FR" ? "JP" : "FR";
			int mark = Printed.Length;
			// Flag buttons are named Flag plus the three-letter code. The runner's flag changes on
			// the click, before Join.
			Run("click OpenLeaderboard", "frames 1", "click Flag" + Alpha3(pick));
			Assert.Equal(Alpha3(pick), PlayerFlag.name);
			Run("click Join", "frames 1");
			Assert.Equal(pick, Get<TeamStateModel>().GetTeamId());
			// Joining resets the stored progress under the game's key to 0.
			Assert.Equal(0, Progress(GameController.PROGRESS_KEY));
			Assert.Contains("Analytics: Change_Team", Printed);
			Assert.Equal(2, Count(Since(mark), "Analytics: Leaderboard"));   // opened, then refreshed
			Assert.Equal(Alpha3(pick), s.Leaderboard.countryToggle.GetComponentInChildren<Text>().text);
			Run("frames 160");
			Assert.Equal(State.Ready, s.Game.state);
			Assert.Equal(Alpha3(pick), PlayerFlag.name);
		}

		[Fact]
		public void Job18_EndScreenCountryView_TeamAndTotalCountUpByTheRun()
		{
			Start();
			Go();
			Crash();
			var view = s.EndCountry;
			var team = Get<TeamStateModel>().GetTeamId();
			// start is the team's score before this run is added.
			int d = (int)s.Game.distance, start = Answer(Get<ITeamSyncService>().GetTeamData(team)).score;
			Assert.Equal(Alpha3(team), view.infoView.icon.sprite.name);
			Run("frames 10");
			// Ten frames in, both counters are mid-way: above start and below start + d for the
			// team, and below d for the total.
			Assert.InRange(view.infoView.scoreValue, start + 1, start + d - 1);
			int total = int.Parse(view.totalScore.text.Substring("TOTAL DISTANCE: ".Length));
			Assert.InRange(total, 0, d - 1);
			Run("frames 200");
			// After 200 frames more, the team score has risen by exactly the run's whole distance.
			Assert.Equal(start + d, view.infoView.scoreValue);
			Assert.Equal(LeaderboardView.ScoreToLabel(start + d), view.infoView.score.text);
			Assert.Equal("TOTAL DISTANCE: " + d, view.totalScore.text);
		}

		[Fact]
		public void Job19_PlatformSignInButtonsAndTheUrlButton()
		{
			var answers = new List<bool>();
			// Sign-in answers are collected across the scenes; each platform's button answers
			// false here.
			Start(RuntimePlatform.IPhonePlayer);
			Get<SocialServiceAuthenticateSignal>().AddListener((ok, why) => answers.Add(ok));
			Assert.False(Find("GooglePlay").activeSelf);
			Run("click GameCenter");
			Assert.Equal(new[] { false }, answers);
			// A failed sign-in leaves the tick hidden.
			Assert.False(Find("Tick").activeSelf);

			Start(RuntimePlatform.Android);
			Get<SocialServiceAuthenticateSignal>().AddListener((ok, why) => answers.Add(ok));
			Assert.False(Find("GameCenter").activeSelf);
			Run("click GooglePlay");
			Assert.Equal(new[] { false, false }, answers);
			// On Android, the Google Play button stays shown after the failed sign-in.
			Assert.True(Find("GooglePlay").activeSelf);

			Start();
			// On the default platform, neither sign-in button shows.
			Assert.False(Find("GameCenter").activeSelf || Find("GooglePlay").activeSelf);
			Run("click Privacy");
			Assert.Contains("OpenURL: https://example.com/privacy", Printed);
		}

		[Fact]
		public void Job20_BackButton_NewestHandlerClosesItsScreen()
		{
			Start();
			// Escape closes the newest screen first, the character screen, and the tutorial stays.
			// The next Escape ends the tutorial.
			Run("click Characters", "frames 160", "key Escape", "frames 160");
			Assert.False(s.Characters.screen.gameObject.activeSelf);
			Assert.True(s.Tutorial.gameObject.activeSelf);
			Run("key Escape");
			Assert.False(s.Tutorial.gameObject.activeSelf);
			Assert.False(s.Game.isTutorial);

			Start(tutorial: false);
			Assert.True(s.Pregame.screen.gameObject.activeSelf);
			Run("key Escape");
			Assert.False(s.Pregame.screen.gameObject.activeSelf);
		}

		[Fact]
		public void Job22_PlayerInfo_TopScoreAndNameFollowTheirSignals()
		{
			Start();
			var info = Find("PlayerInfo").GetComponent<TabTale.PlayerInfoView>();
			Assert.Equal("0", info.topScore.text);
			Assert.Equal("Player", info.playerName.text);
			Go();
			Crash();
			int d = (int)s.Game.distance;
			Run("frames 100");
			Assert.Equal(d.ToString(), info.topScore.text);
			// A TopScoreSignal sets the label directly. A MatchScoreUpdatedSignal of 3 then puts
			// back the stored top score d, not 3.
			Get<TopScoreSignal>().Dispatch(5);
			Assert.Equal("5", info.topScore.text);
			Get<MatchScoreUpdatedSignal>().Dispatch(3);
			Assert.Equal(d.ToString(), info.topScore.text);
			((SocialNetworkService)Get<ISocialNetworkService>()).SignInLocalUser("Maya", "42");
			Assert.Equal("Maya", info.playerName.text);
		}

		[Fact]
		public void Job23_ContextCommands_PlayerNameTeamRefreshAndTopScore()
		{
			Start();
			var teams = Get<TeamStateModel>();
			Get<SetPlayerNameSignal>().Dispatch("Ana");
			Assert.Equal("Ana", Get<SocialStateModel>().GetPlayerName());
			Assert.Equal("Ana", teams.GetState().playerName);
			Assert.Equal("Ana", TextOf("PlayerName"));

			// The team name, the runner's flag and the country label are spoiled first. Ending a
			// match must then restore all three from the stored team and set the team score to the
			// match's 30.
			var stale = teams.GetState();
			string name = stale.teamInfo.name;
			stale.teamInfo.name = "Stale";
			teams.SetState(stale);
			s.Player.GetComponentInChildren<FlagView>().selfRenderer2D.sprite = null;
			s.Leaderboard.countryToggle.GetComponentInChildren<Text>().text = "";
			var match = Get<MatchStateModel>();
			match.StartMatch();
			match.SetScore(30);
			match.EndMatch(MatchStatus.Lost);
			Run("frames 1");
			Assert.Equal(name, teams.GetState().teamInfo.name);
			Assert.Equal(Alpha3(teams.GetTeamId()), PlayerFlag.name);
			Assert.Equal(Alpha3(teams.GetTeamId()), s.Leaderboard.countryToggle.GetComponentInChildren<Text>().text);
			Assert.Equal(30, teams.GetState().score);
		}

		[Fact]
		public void Job24_HudAndPanels_ViewsPanelsTapAreaAndBackgrounds()
		{
			Start();
			string[] panels = { "ReadyPanel", "PlayingPanel", "PausedPanel", "EndPanel" };
			// Exactly the named panel is active among the four.
			void Shown(string panel) { Assert.Equal(panels.Select(p => p == panel), panels.Select(p => Find(p).activeSelf)); }
			Shown("ReadyPanel");
			Assert.Equal("1.0.6", Find("Version").GetComponent<Text>().text);
			Assert.False(Find("TopScoreLine").activeSelf);   // no top score yet
			var backgrounds = s.Backgrounds.Select(b => b.transform.position.z).ToArray();
			Run("click Play");
			Until(() => s.Game.state == State.Playing);
			Shown("PlayingPanel");
			Run("click TapArea", "frames 1");   // runs at once, without the wait
			Assert.True(Z > 0f);
			Run("pause");
			Shown("PausedPanel");
			Run("click Resume");
			Crash();
			Shown("EndPanel");
			int d = (int)s.Game.distance;
			Assert.Equal("TOP\n" + d + "m", TextOf("EndPanel/TopScore"));
			Assert.Equal("TOTAL DISTANCE: " + d, TextOf("EndPanel/TotalScore"));
			for (int i = 0; i < 2; i++)
			{
				float z = s.Backgrounds[i].transform.position.z;
				// Each of the two backgrounds has moved forward by more than half the run and sits
				// ahead of the runner, within its offset.
				Assert.True(z > backgrounds[i] + d / 2 && z > Z && z < Z + s.Backgrounds[i].offset);
			}
			Run("click Restart", "frames 160");
			Shown("ReadyPanel");
			var line = Find("TopScoreLine");
			Assert.True(line.activeSelf);
			Assert.Equal(d + "m", line.GetComponentInChildren<Text>().text);
			// The top-score line stands at a z equal to the top score.
			Assert.Equal((float)d, line.transform.localPosition.z);
		}
	}
}
