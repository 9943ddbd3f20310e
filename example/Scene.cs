// The start: does Unity's part for the game's first scene. It fills the layer and asset tables with blank
// placeholders and builds the scene in code with the values an inspector would hold. Each part is filled while
// inactive and then woken, as a loaded scene is: its fields are set before its Awake. Start runs in the order the
// components were added, so the parts that must hear the first Loading and Ready are added before GameController.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TabTale;
using TabTale.RunnerCore.OlympicRun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Range = TabTale.RunnerCore.OlympicRun.Range;

namespace Example
{
	/// <summary>The main parts of the built scene, for the commands and for tests.</summary>
	public class SceneParts
	{
		/// <summary>
		/// Set by GameControllerPart, one of the last steps of Build. Show in Commands reads the
		/// state, distance, speed and coins from it.
		/// </summary>
		public GameController Game;
		public PlayerController Player;
		/// <summary>
		/// Filled by Build as Npc1 to Npc4, at x -6, -3, 3 and 6, with perfect chances 20, 35, 50
		/// and 65.
		/// </summary>
		public List<NpcController> Npcs = new List<NpcController>();
		public Track Track; public FinishLine Finish; public CameraController Camera; public TrackCanvasView Messages;
		public TransitionScreen Transition; public TutorialPanel Tutorial; public PregameLeaderboard Pregame;
		public CharacterSelection Characters; public UnlockButtonView Unlock;
		public NotificationView Notifications; public GiftButtonView Gift; public GiftUnlockView GiftUnlock; public VideoRewardButtonView Video;
		public EndScreenCountryView EndCountry; public LeaderboardView Leaderboard; public GameObject LeaderboardScreen;
		/// <summary>
		/// The near background first, then the far one, in the order Backgrounds adds them.
		/// </summary>
		public List<Paralax> Backgrounds = new List<Paralax>();
		/// <summary>Full-screen buttons, topmost first: a tap that does not move clicks the first active one.</summary>
		public List<Button> TapTargets = new List<Button>();
		/// <summary>Screens drawn over the tap targets: while one is shown a tap reaches no tap target.</summary>
		public List<GameObject> Overlays = new List<GameObject>();
		/// <summary>Screens kept active but not drawn (a disabled Canvas in Unity): their scripts run, nothing shows.</summary>
		public HashSet<GameObject> Undrawn = new HashSet<GameObject>();

		/// <summary>Active and drawn: what a player sees and can touch.</summary>
		public bool Shown(GameObject go)
		{
			// An inactive object is never shown, whatever the Undrawn set holds.
			if (!go.activeInHierarchy) return false;
			// Walks from the object itself up to its root. If it or any parent is in Undrawn, it
			// is hidden. For example, every child of LeaderboardScreen counts as hidden while that
			// screen is in Undrawn, even though all of them are active.
			for (var t = go.transform; t != null; t = t.parent)
				if (Undrawn.Contains(t.gameObject)) return false;
			return true;
		}
	}

	/// <summary>
	/// Keeps the scene under construction in the static fields canvas and s. Each Build replaces
	/// both, so a later Build makes any SceneParts returned earlier refer to a reset engine.
	/// </summary>
	public static class Scene
	{
		/// <summary>
		/// Commands uses these for its screen centre. With integer division that is (360, 640, 0).
		/// </summary>
		public const int Width = 720, Height = 1280;
		/// <summary>
		/// Build gives these layer numbers their names. The obstacle prefab is put on layer 8 and
		/// the coin prefab on layer 9.
		/// </summary>
		public const int ObstacleLayer = 8, PickupLayer = 9, CarouselLayer = 16;
		/// <summary>
		/// Set by Build before any UI part is made. Every builder that parents under canvas must
		/// run after that.
		/// </summary>
		static Transform canvas;
		/// <summary>
		/// The builders write their parts here and read earlier ones back. Backgrounds needs
		/// s.Player, GiftButton needs s.GiftUnlock and ReadyPanel needs s.Characters, which fixes
		/// their order in Build.
		/// </summary>
		static SceneParts s;

		/// <summary>Resets the engine stand-in, then builds the scene. Run frames with Host.Step afterwards.</summary>
		public static SceneParts Build(RuntimePlatform? platform = null)
		{
			// Runs first, so every object and asset created below goes into a fresh engine.
			Host.Reset();
			Obstacle.visuals = null;   // static pools of the previous scene's prefabs
			Obstacle.effects = null;
			// Without a platform option the engine keeps whatever platform Host.Reset leaves.
			if (platform.HasValue) Host.SetPlatform(platform.Value);
			Host.SetScreen(Width, Height);
			Host.SetLayer(ObstacleLayer, "Obstacle");
			Host.SetLayer(PickupLayer, "Pickup");
			Host.SetLayer(CarouselLayer, "Carousel");
			s = new SceneParts();
			// Assets reads item data through BaseContext.Current, and it runs only after this
			// GameRoot part is active.
			Part("GameRoot", null, go => go.AddComponent<GameRoot>());
			Assets();
			Part("EventManager", null, go => go.AddComponent<EventManager>());
			// A root part with no parent, so Part adds no RectTransform and the fill adds one
			// itself. Every later UI part is parented under this canvas.
			canvas = Part("Canvas", null, go => go.AddComponent<RectTransform>()).transform;
			s.Transition = TransitionPart();
			// The player runs in the middle lane at x 0, between two NPCs on each side.
			s.Player = Runner<PlayerController>("Player", 0f);
			// The name is built from Count before Add, so the names run from Npc1 to Npc4.
			foreach (var (x, chance) in new[] { (-6f, 20), (-3f, 35), (3f, 50), (6f, 65) })
				s.Npcs.Add(Runner<NpcController>("Npc" + (s.Npcs.Count + 1), x, chance));   // each its own pace
			// The camera, track, finish line and track canvas are root objects in world space.
			// Only the HUD and the screens below go under the canvas.
			s.Camera = CameraRig();
			s.Track = TrackPart();
			s.Finish = FinishPart();
			s.Messages = TrackCanvas();
			TopScoreLine();
			Backgrounds();
			Hud();
			s.Tutorial = TutorialPart();
			s.Characters = CharactersPart();
			s.GiftUnlock = GiftUnlockPart();
			s.Notifications = NotificationsPart();
			s.Pregame = PregamePart();
			ReadyPanel();
			PlayingPanel();
			// A state panel whose only child is a Resume button that requests Playing.
			StatePanel("PausedPanel", GameController.State.Paused, p => StateButton("Resume", p, GameController.State.Playing));
			EndPanel();
			s.Game = GameControllerPart();
			LeaderboardPart();   // its OnRegister reads GameController.Game
			// A tap on a tap target is blocked only while one of these is Shown. The leaderboard
			// screen stays active, so it blocks only while it is out of Undrawn.
			s.Overlays.AddRange(new[] { s.GiftUnlock.gameObject, s.Characters.screen.gameObject, s.LeaderboardScreen });
			return s;
		}

		// ---- parts of the scene ----

		static void Assets()
		{
			// Asset registers a blank prefab under the given path. The other names below are the
			// keys the track and effects look up.
			Asset("Tile/Tile", "Tile");
			foreach (var name in new[] { "Tree", "Stand", "Banner" }) Asset("Scenery/" + name, name);
			// These names match the visualKey values in TrackPart's obstacle descriptions.
			foreach (var name in new[] { "Hurdle", "Pool", "HighHurdle" }) Asset("ObstacleVisual/" + name, name);
			foreach (var name in new[] { "HurdleBreak", "Splash" })
				Host.AddAsset("Effects/" + name, Host.CreatePrefab(name).AddComponent<ParticleSystem>());
			Asset("General/Checkmark", "Checkmark");

			// The root carries the solid collider on the obstacle layer. The trigger child below
			// has a separate box for NPCs.
			var obstacle = Host.CreatePrefab("Obstacle");
			obstacle.layer = ObstacleLayer;
			obstacle.AddComponent<Rigidbody>();
			obstacle.AddComponent<BoxCollider>();
			var trigger = Child("NpcTrigger", obstacle.transform);   // Default layer: only NPCs react to it
			// A 2 by 2 by 0.5 box whose centre is raised by 1, so it spans heights 0 to 2 like a
			// runner's body.
			Box(trigger, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 0.5f));
			trigger.AddComponent<NpcTrigger>();
			Host.AddAsset("Obstacle/Obstacle", obstacle.AddComponent<Obstacle>());

			// A 1.5 unit cube trigger area at the centre, on the pickup layer, with an empty
			// Visual child.
			var coin = Host.CreatePrefab("Coin");
			coin.layer = PickupLayer;
			coin.AddComponent<Rigidbody>();
			Box(coin, Vector3.zero, Vector3.one * 1.5f);
			Child("Visual", coin.transform);
			Host.AddAsset("Currency/Coin", coin.AddComponent<Pickup>());

			foreach (var pair in new[] { ("UI/LabelLoading", "LOADING..."), ("UI/LabelOffline", "NO INTERNET CONNECTION") })
			{
				// Substring(3) drops the "UI/" prefix, so the prefabs are named LabelLoading and
				// LabelOffline. They are registered under the full path.
				var label = Host.CreatePrefab(pair.Item1.Substring(3)).AddComponent<Text>();
				label.text = pair.Item2;
				Host.AddAsset(pair.Item1, label);
			}
			// A button prefab with a labelled child, registered as its Button component.
			var login = Host.CreatePrefab("LeaderboardFacebookLoginButton");
			Label("Label", login.transform, "LOG IN WITH FACEBOOK");
			Host.AddAsset("UI/LeaderboardFacebookLoginButton", login.AddComponent<Button>());

			// Every character model the data names, each with an Animator on its root.
			var items = BaseContext.Current.injectionBinder.GetInstance<ItemConfigModel>().GetAllItems();
			// Only assets of type Prefab get a model. Any other asset type in the item data is
			// left out.
			foreach (var asset in items.SelectMany(i => i.assets).Where(a => a.assetType == AssetType.Prefab))
			{
				// The prefab is named after the last path segment, so "a/b/Runner" gives "Runner".
				// A value with no slash keeps its whole text, because LastIndexOf returns -1 and
				// +1 makes the start index 0.
				var model = Host.CreatePrefab(asset.value.Substring(asset.value.LastIndexOf('/') + 1));
				model.AddComponent<Animator>();
				Child("Mesh", model.transform).AddComponent<MeshRenderer>();
				Host.AddAsset(asset.value, model);
			}
		}

		static TransitionScreen TransitionPart()
		{
			return Part("TransitionScreen", canvas, go =>
			{
				var t = go.AddComponent<TransitionScreen>();
				var screen = Ui("Screen", go.transform);
				screen.gameObject.SetActive(false);
				// The same inactive RectTransform serves as both screen and canvas for the
				// transition.
				t.screen = t.canvas = screen;
				t.stripePanel = Ui("Stripes", screen);
				// Six stripes placed at y = (i - 2.5) * 220, which gives -550, -330, -110, 110,
				// 330 and 550: evenly spaced and symmetric about the centre.
				t.stripes = Enumerable.Range(0, 6).Select(i =>
				{
					var r = Ui("Stripe" + i, t.stripePanel);
					r.localPosition = new Vector3(0f, (i - 2.5f) * 220f, 0f);
					return new TransitionScreen.Stripe { rectTransform = r };
				}).ToArray();
				t.medal = Img("Medal", screen);
				t.gameName = Img("GameName", screen);
				t.runningChikica = Child("Runner", screen).transform;
				t.pixelFire = Child("PixelFire", screen).AddComponent<ParticleSystem>();
				t.stripeTranslationEase = Curve(0, 0, 1, 1);
				// Rises from 0 to 1 by time 0.3, holds until 0.7, then falls back to 0 at time 1.
				t.headlineEase = Curve(0, 0, 0.3f, 1, 0.7f, 1, 1, 0);
				t.chikicaTranslateEase = Curve(0, 0, 1, 1);
			}).GetComponent<TransitionScreen>();
		}

		/// <summary>A runner: the root moves forward; the "Body" child carries the collider and is lifted by jumps.</summary>
		static T Runner<T>(string name, float x, int perfectChance = 0) where T : PlayerController
		{
			// Compares the exact type, so a flag counts as the player's only for PlayerController
			// itself and never for NpcController.
			bool player = typeof(T) == typeof(PlayerController);
			return Part(name, null, go =>
			{
				// Each runner starts at z 0, raised 0.25, in its own lane at x.
				go.transform.position = new Vector3(x, 0.25f, 0f);
				var body = Child("Body", go.transform);
				// A 1 by 2 by 1 box centred at height 1, so it covers heights 0 to 2 of the Body
				// child.
				Box(body, new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
				body.AddComponent<Rigidbody>();
				body.AddComponent<CollisionDetector>();
				Child("Shadow", go.transform);
				// The flag sits 4 units above the runner's root.
				var flag = Child("Flag", go.transform, new Vector3(0f, 4f, 0f));
				flag.AddComponent<SpriteRenderer>();
				flag.AddComponent<FlagView>().playersFlag = player;
				// Only the player gets the inactive DeathFx child.
				if (player)
				{
					var fx = Child("DeathFx", go.transform);
					fx.AddComponent<ParticleSystem>();
					fx.SetActive(false);
				}
				// Added after all the children exist, and its fields are set before Part wakes the
				// object.
				var r = go.AddComponent<T>();
				r.jumpHeight = 5f;
				r.jumpDuration = 0.6f;
				// A symmetric arc: 0 at both ends, 0.75 at the quarters and a peak of 1 at time
				// 0.5.
				r.jumpCurve = Curve(0, 0, 0.25f, 0.75f, 0.5f, 1, 0.75f, 0.75f, 1, 0);
				r.rotateCurve = Curve(0, 0, 1, 1);
				// The pattern match applies perfectChance only to NPCs. The player's call passes
				// the default 0, which is never used.
				if (r is NpcController npc) npc.perfectChance = perfectChance;
			}).GetComponent<T>();
		}

		static CameraController CameraRig()
		{
			return Part("CameraRig", null, go =>
			{
				go.transform.position = new Vector3(0f, 8f, -12f);   // the offset kept from the runner
				var cam = Child("MainCamera", go.transform).AddComponent<Camera>();
				cam.orthographic = true;
				// The zoom range of 6 to 10 below brackets this starting size of 7.
				cam.orthographicSize = 7f;
				Child("PerfectFx", go.transform).AddComponent<ParticleSystem>();
				var c = go.AddComponent<CameraController>();
				c.zoomRange = new Range(6f, 10f);
			}).GetComponent<CameraController>();
		}

		static Track TrackPart()
		{
			// Three obstacle kinds. Only Pool is persistant, and both hurdles use the HurdleBreak
			// effect. Every key must match a path registered in Assets.
			return Part("Track", null, go => go.AddComponent<Track>().obstacleDescriptions = new[]
			{
				Desc("Hurdle", false, "HurdleBreak", 0.3f, 1f),
				Desc("Pool", true, "Splash", 0.2f, 0.5f),
				Desc("HighHurdle", false, "HurdleBreak", 0.4f, 1.5f),
			}).GetComponent<Track>();
		}

		static FinishLine FinishPart()
		{
			return Part("FinishLine", null, go =>
			{
				go.transform.position = Vector3.forward * 100000f;   // placed at goalDistance on Ready
				// A 20 wide, 10 high box centred at height 5, so it covers heights 0 to 10 across
				// all five lanes.
				Box(go, new Vector3(0f, 5f, 0f), new Vector3(20f, 10f, 1f));
				go.AddComponent<FinishLine>();
			}).GetComponent<FinishLine>();
		}

		static TrackCanvasView TrackCanvas()
		{
			return Part("TrackCanvas", null, go =>
			{
				var v = go.AddComponent<TrackCanvasView>();
				// Starts empty. Frames in Commands prints the text only when it differs from the
				// last printed one, which starts empty too, so this blank start is never printed.
				v._text = Label("Message", go.transform, "");
				v.showCurve = Curve(0, 0, 0.15f, 1.2f, 0.3f, 1, 1, 1);
			}).GetComponent<TrackCanvasView>();
		}

		static void TopScoreLine()
		{
			Part("TopScoreLine", null, go => { Label("Label", go.transform, ""); go.AddComponent<TopScoreLineView>(); });
		}

		static void Backgrounds()
		{
			// Each tuple gives a name, an offset and a speed. The near layer is at 60 with speed
			// 2, and the far one is at 120 with speed 1.
			foreach (var (name, offset, speed) in new[] { ("BackgroundNear", 60f, 2f), ("BackgroundFar", 120f, 1f) })
				s.Backgrounds.Add(Part(name, null, go =>
				{
					// The height is offset / 6, so the near layer sits at y 10, z 60 and the far
					// layer at y 20, z 120.
					go.transform.position = new Vector3(0f, offset / 6f, offset);
					go.transform.rotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));   // faces the runner: stays ahead
					var p = go.AddComponent<Paralax>();
					p.offset = offset;
					p.speed = speed;
					// Reads s.Player, so this must run after the runners are built.
					p.target = s.Player.transform;
				}).GetComponent<Paralax>());
		}

		static void Hud()
		{
			// The Icon and Amount children exist before TotalCurrencyPanel is added.
			Part("TotalCoins", canvas, go =>
			{
				Img("Icon", go.transform);
				Label("Amount", go.transform, "000");
				go.AddComponent<TotalCurrencyPanel>();
			});
			Part("PlayerInfo", canvas, go =>
			{
				// Qualified because both imported namespaces declare a PlayerInfoView. The
				// leaderboard row in InfoRow uses the other one.
				var v = go.AddComponent<TabTale.PlayerInfoView>();
				v.topScore = Label("TopScore", go.transform, "0");
				v.playerName = Label("PlayerName", go.transform, "");
				v.profileImage = Img("Avatar", go.transform);
			});
			// With a null name, Label puts the Text on the Version object itself, and VersionView
			// goes on that same object.
			Part("Version", canvas, go => Label(null, go.transform, "").gameObject.AddComponent<VersionView>());
		}

		static TutorialPanel TutorialPart()
		{
			var t = Part("TutorialPanel", canvas, go =>
			{
				go.AddComponent<Button>();
				Label("Hint", go.transform, "TAP TO JUMP OVER THE HURDLES");
				go.AddComponent<TutorialPanel>();
			}).GetComponent<TutorialPanel>();
			// First in TapTargets and so topmost. While the tutorial panel is shown, a tap clicks
			// it rather than the TapArea added by PlayingPanel.
			s.TapTargets.Add(t.GetComponent<Button>());
			return t;
		}

		static CharacterSelection CharactersPart()
		{
			// The UI half of character selection sits under the canvas and starts inactive. The 3D
			// stage below is a separate root object.
			var screen = Ui("CharacterScreen", canvas);
			screen.gameObject.SetActive(false);
			return Part("CharacterSelection", null, go =>
			{
				go.transform.position = new Vector3(0f, -200f, 0f);   // a stage away from the track
				var cs = go.AddComponent<CharacterSelection>();
				cs.center = Child("Center", go.transform).transform;
				// The carousel slider sits 12 units ahead of the stage centre.
				cs.slider = Child("Slider", go.transform, new Vector3(0f, 0f, 12f)).transform;
				cs.cameraHolder = Child("CameraHolder", go.transform).transform;
				cs.selectionCamera = Child("SelectionCamera", cs.cameraHolder).AddComponent<Camera>();
				cs.cameraEaseType = Curve(0, 0, 1, 1);
				// The UI camera sits 300 below the stage and 10 back. The SelectionValidator box
				// below is placed at the same height.
				cs.uiCamera = Child("UICamera", go.transform, new Vector3(0f, -300f, -10f)).AddComponent<Camera>();
				cs.uiCamera.orthographic = true;
				// The drag area the UI camera sees.
				Box(Child("SelectionValidator", go.transform, new Vector3(0f, -300f, 0f)), Vector3.zero, new Vector3(2000f, 600f, 1f));
				cs.screen = screen;
				// Close calls HideScreen on this same CharacterSelection, which is bound before
				// the object is woken.
				Button("Close", screen, cs.HideScreen, "BACK");

				// The view lives on the 3D stage, but every control it drives is a child of the UI
				// screen.
				var u = Child("UnlockButtons", go.transform).AddComponent<UnlockButtonView>();
				u.characterNameText = Label("CharacterName", screen, "");
				// This button has no label text. Its Price label child shows the cost instead.
				u.btnUnlock = Button("Unlock", screen, null, null);
				u.btnUnlockPriceText = Label("Price", u.btnUnlock.transform, "--");
				u.btnSelect = Button("Select", screen, null, "SELECT");
				// Selected is a labelled Image and not a button, so it cannot be clicked.
				u.btnSelected = Labelled("Selected", screen, "SELECTED").gameObject.AddComponent<Image>();
				u.btnOffline = Button("Offline", screen, null, "OFFLINE");
				u.btnLocked = Button("Locked", screen, null, "LOCKED");
				u.btnFacebook = Button("Facebook", screen, null, "UNLOCK WITH FACEBOOK");
				u.NoInternetPanel = Labelled("NoInternetPanel", screen, "PURCHASE FAILED");
				// Captured for the Ok button's listener, which hides the panel. The panel is made
				// inactive only after its Ok button has been added.
				var panel = u.NoInternetPanel.gameObject;
				Button("Ok", u.NoInternetPanel, () => panel.SetActive(false), "OK");
				panel.SetActive(false);
				// One view is shared by CharacterSelection and SceneParts.
				cs.unlockButtonView = s.Unlock = u;
			}).GetComponent<CharacterSelection>();
		}

		static GiftUnlockView GiftUnlockPart()
		{
			// Never active while the scene is set up: its OnDisable starts the gift cooldown.
			var go = Ui("GiftUnlock", canvas).gameObject;
			// Made inactive before any component is added, so its Awake and OnEnable wait until
			// the screen is first opened.
			go.SetActive(false);
			var g = go.AddComponent<GiftUnlockView>();
			// The cast holds because Ui made a RectTransform for this object.
			g.screen = (RectTransform)go.transform;
			g.coinLabel = Ui("CoinLabel", go.transform);
			g.plusCoins = Label("PlusCoins", g.coinLabel, "");
			g.coinsBurst = Child("CoinsBurst", go.transform).AddComponent<ParticleSystem>();
			g.giftBox = Child("GiftBox", go.transform).transform;
			g.tapInfo = Label("TapInfo", go.transform, "TAP TO OPEN");
			// Continue makes the whole gift screen inactive again.
			g.btnContinue = Button("Continue", go.transform, () => go.SetActive(false), "CONTINUE");
			g.flashMask = Img("Flash", go.transform);
			g.flashEase = Curve(0, 0, 0.2f, 1, 1, 0);
			return g;
		}

		static NotificationView NotificationsPart()
		{
			return Part("Notifications", canvas, go =>
			{
				var n = go.AddComponent<NotificationView>();
				n.notificationCanvas = (RectTransform)go.transform;
				// Four notification stripes, each with a slider, a 700 by 120 line and an effect.
				n.stripes = Enumerable.Range(0, 4).Select(i =>
				{
					var st = Ui("NotificationStripe" + i, go.transform).gameObject.AddComponent<Stripe>();
					st.slider = Ui("Slider", st.transform);
					st.line = Ui("Line", st.transform);
					st.line.sizeDelta = new Vector2(700f, 120f);
					st.sfx = Child("Sfx", st.transform).AddComponent<ParticleSystem>();
					st.posEase = Curve(0, 0, 1, 1);
					st.scaleEase = Curve(0, 0, 0.7f, 1.1f, 1, 1);
					return st;
				}).ToArray();
				var contents = new List<Content>();
				// One Content per value of the enum, named after it with an "Offer" suffix. Its
				// weight is its index, so the first value gets 0, the second 1, and so on.
				foreach (Content.Type type in Enum.GetValues(typeof(Content.Type)))
				{
					var c = Ui(type + "Offer", go.transform).gameObject.AddComponent<Content>();
					c.type = type;
					c.weight = contents.Count;
					contents.Add(c);
					var t = c.transform;
					// Only the values listed below get children. Any other value keeps an empty
					// object.
					switch (type)
					{
						case Content.Type.PRIZE: Label("Label", t, "NEW RUNNERS TO WIN SOON"); break;
						case Content.Type.FACEBOOK: Label("Label", t, "CONNECT WITH FACEBOOK TO RACE YOUR FRIENDS"); break;
						case Content.Type.RATEUS: Label("Label", t, "ENJOYING THE RACE? RATE US!"); break;
						// GiftButton reads s.GiftUnlock, so GiftUnlockPart must run earlier in
						// Build.
						case Content.Type.GIFT: s.Gift = GiftButton(t); break;
						case Content.Type.VIDEO: s.Video = VideoButton(t); break;
						case Content.Type.LEADERBOARD:
							var l = t.gameObject.AddComponent<LeaderboardContentView>();
							// The view stores the button's RectTransform, and clicking the button
							// opens the leaderboard screen.
							l.button = Button("OpenLeaderboard", t, OpenLeaderboard, "SEE HOW YOUR COUNTRY IS DOING").GetComponent<RectTransform>();
							break;
					}
				}
				n.content = contents.ToArray();
			}).GetComponent<NotificationView>();
		}

		static GiftButtonView GiftButton(Transform t)
		{
			var g = t.gameObject.AddComponent<GiftButtonView>();
			// The gift button is wired to this view's OnClick when it is built. Its on and off
			// styles are labelled children of the button.
			g.gift = Button("Gift", t, g.OnClick, null);
			g.onStyle = Labelled("GiftOn", g.gift.transform, "FREE GIFT!");
			g.offStyle = Labelled("GiftOff", g.gift.transform, "NEXT GIFT IN");
			g.giftCounter = Label("GiftTimer", t, "");
			g.giftUnlock = s.GiftUnlock;
			return g;
		}

		static VideoRewardButtonView VideoButton(Transform t)
		{
			var v = t.gameObject.AddComponent<VideoRewardButtonView>();
			// No listener is attached here. The onStyle child shows the offer, and the plain
			// offStyle child holds the coin count.
			v.btn = Button("Video", t, null, null);
			v.onStyle = Labelled("VideoOn", v.btn.transform, "WATCH A VIDEO FOR COINS");
			v.offStyle = Ui("VideoOff", v.btn.transform);
			v.textCoins = Label("VideoCoins", v.offStyle, "");
			v.coinsBurst = Child("CoinsBurst", t).AddComponent<ParticleSystem>();
			return v;
		}

		static PregameLeaderboard PregamePart()
		{
			// The podium is a world object 20 ahead of the start, not part of the canvas.
			var podium = Part("Podium", null, go => go.transform.position = new Vector3(0f, 0f, 20f)).transform;
			return Part("PregameLeaderboard", canvas, go =>
			{
				var p = go.AddComponent<PregameLeaderboard>();
				p.screen = Ui("Screen", go.transform);
				p.loadingLabel = Label("Loading", p.screen, "LOADING...").rectTransform;
				p.panelWrapper = Ui("Rows", p.screen);
				// Five rows, Row1 to Row5, each left inactive after its children are made.
				p.listItems = Enumerable.Range(1, 5).Select(i =>
				{
					var item = Ui("Row" + i, p.panelWrapper).gameObject.AddComponent<PregameLeaderboardContentItem>();
					var t = item.transform;
					item.placeNumber = Label("Place", t, "");
					item.countryFlag = Img("Flag", t);
					item.countryName = Label("Country", t, "");
					// These four fields are set through reflection. If a field of that name does
					// not exist, GetField returns null and SetValue throws.
					SetField(item, "noneArrow", Labelled("Same", t, "SAME").gameObject.AddComponent<Image>());
					SetField(item, "redArrow", Labelled("Down", t, "DOWN").gameObject.AddComponent<Image>());
					SetField(item, "greenArrow", Labelled("Up", t, "UP").gameObject.AddComponent<Image>());
					SetField(item, "rateText", Label("Rate", t, ""));
					item.metersCounter = Label("Meters", t, "");
					item.gameObject.SetActive(false);
					return item;
				}).ToArray();
				// Four podium places at x = (i - 2.5) * 2, which gives -3, -1, 1 and 3. Their
				// heights are 1.5 - 0.4 * i for the first three (1.1, 0.7, 0.3), and place 4 is at
				// 0.
				p.platformPlaces = Enumerable.Range(1, 4)
					.Select(i => Child("Place" + i, podium, new Vector3((i - 2.5f) * 2f, i == 4 ? 0f : 1.5f - 0.4f * i, 0f)).transform).ToArray();
			}).GetComponent<PregameLeaderboard>();
		}

		static void ReadyPanel()
		{
			StatePanel("ReadyPanel", GameController.State.Ready, p =>
			{
				// Play requests the Count state, not Playing.
				StateButton("Play", p, GameController.State.Count);
				Button("Characters", p, s.Characters.ShowScreen, "RUNNERS");
				Button("Leaderboard", p, OpenLeaderboard, "LEADERBOARD");
				var gc = Button("GameCenter", p, null, "GAME CENTER");
				// The tick child starts inactive and is handed to the view on the same button.
				var tick = Child("Tick", gc.transform);
				tick.SetActive(false);
				gc.gameObject.AddComponent<GameCenterConnectView>().tick = tick;
				Button("GooglePlay", p, null, "GOOGLE PLAY").gameObject.AddComponent<GooglePlayConnectView>();
				// The last three buttons have no click listener of their own. The views added to
				// them are their only behaviour.
				Button("Privacy", p, null, "PRIVACY").gameObject.AddComponent<ButtonUrlView>().url = "https://example.com/privacy";
			});
		}

		static void PlayingPanel()
		{
			StatePanel("PlayingPanel", GameController.State.Playing, p =>
			{
				Label("Time", p, "").gameObject.AddComponent<TimeView>();
				var coins = Ui("RunCoins", p);
				Img("Icon", coins);
				Label("Count", coins, "000");
				var pc = coins.gameObject.AddComponent<PanelCurrencyView>();
				// Scales from 1 up to 1.5 at the midpoint and back to 1.
				pc.pulseCurve = Curve(0, 1, 0.5f, 1.5f, 1, 1);
				var tap = Ui("TapArea", p).gameObject;
				var command = tap.AddComponent<PanelPlayerCommandView>();
				command.command = PlayerController.Command.Run;
				// Added after the tutorial's button, so this button is clicked only when the
				// tutorial panel is not shown.
				s.TapTargets.Add(Button(tap, command.OnClick));
			});
		}

		static void EndPanel()
		{
			StatePanel("EndPanel", GameController.State.End, p =>
			{
				// Restart requests the Loading state.
				StateButton("Restart", p, GameController.State.Loading);
				Label("TopScore", p, "").gameObject.AddComponent<TopScoreView>();
				Label("TotalScore", p, "").gameObject.AddComponent<TotalScoreView>();
				var view = Ui("CountryScore", p);
				var e = view.gameObject.AddComponent<EndScreenCountryView>();
				e.infoView = InfoRow(Ui("Team", view).gameObject);
				e.score = Label("TeamScoreLabel", view, "TEAM SCORE");
				e.totalScore = Label("TotalDistance", view, "");
				e.meters = Child("Meters", view).AddComponent<ParticleSystem>();
				// Pulses from 0 to 1 at the midpoint and back to 0.
				e.shouldPulse = true;
				e.pulseCurve = Curve(0, 0, 0.5f, 1, 1, 0);
				s.EndCountry = e;
			});
		}

		static GameController GameControllerPart()
		{
			return Part("GameController", null, go =>
			{
				var g = go.AddComponent<GameController>();
				// One placeholder sprite per alpha-3 code, in the same order, so flags[i] is named
				// after FlagAlpha3[i].
				g.flags = FlagMapper.FlagAlpha3.Select(MakeSprite).ToArray();   // FlagMapper's index order
				g.gameLogo = MakeSprite("Logo");
				// Speeds range from 10 to 16. The starting goal of 190 lies inside the 180 to 195
				// goal range.
				g.speedRange = new Range(10f, 16f);
				g.goalDistanceRange = new Range(180f, 195f);   // reachable: four rows to clear
				g.goalDistance = 190f;
			}).GetComponent<GameController>();
		}

		static void LeaderboardPart()
		{
			// Always active (its signals refresh the tab labels after every race), drawn only while opened.
			var go = Ui("LeaderboardScreen", canvas).gameObject;
			// Kept inactive while its components and children are filled, then woken all together
			// at the end of this method.
			go.SetActive(false);
			// The screen is in Undrawn from the start: it stays active but is not shown until
			// OpenLeaderboard removes it.
			s.Undrawn.Add(go);
			var lv = go.AddComponent<LeaderboardView>();
			// Three tabs: Global, Country and Friends. Country starts with an empty label.
			Toggle[] toggles = new[] { ("Global", "GLOBAL"), ("Country", ""), ("Friends", "FRIENDS") }.Select(p =>
			{
				var t = Ui(p.Item1, go.transform).gameObject.AddComponent<Toggle>();
				Label("Label", t.transform, p.Item2);
				return t;
			}).ToArray();
			// Set before any listener is attached, so nothing is notified of this first selection.
			toggles[0].isOn = true;
			foreach (var t in toggles)
			{
				var self = t;   // a ToggleGroup: switching one on switches the others off, first
				// When Friends is tapped on, Global and Country are set off first, and each
				// reports false to the view. Only then does the view hear Friends turn on, because
				// its listener was added after this one.
				t.onValueChanged.AddListener(on => { if (on) foreach (var o in toggles) if (o != self) o.isOn = false; });
				t.onValueChanged.AddListener(lv.OnValueChanged);
			}
			lv.globalToggle = toggles[0];
			lv.countryToggle = toggles[1];
			lv.friendsToggle = toggles[2];
			lv.scrollView = Ui("Scroll", go.transform).gameObject.AddComponent<ScrollRect>();
			lv.content = Ui("Content", lv.scrollView.transform);
			// A prefab row outside the scene hierarchy, built with the same InfoRow layout.
			lv.playerInfoViewPrefab = InfoRow(Host.CreatePrefab("LeaderboardRow"));
			lv.gold = MakeSprite("Gold");
			lv.silver = MakeSprite("Silver");
			lv.bronze = MakeSprite("Bronze");
			lv.player = MakeSprite("PlayerRow");
			lv.other = MakeSprite("OtherRow");
			lv.avatar = MakeSprite("Avatar");
			// Close puts the screen back in Undrawn, so it stays active and keeps receiving its
			// signals.
			Button("Close", go.transform, () => s.Undrawn.Add(go), "CLOSE");

			var flags = Ui("Flags", go.transform).gameObject.AddComponent<FlagButtonsView>();
			flags.countries = new[] { "US", "GB", "DE", "FR", "BR", "JP", "IL", "CN", "IT", "ES" };
			foreach (var alpha2 in flags.countries)
			{
				// Each flag object is named "Flag" plus the alpha-3 code that FlagMapper gives for
				// the listed alpha-2 code.
				var f = Ui("Flag" + FlagMapper.FromAlpha2(alpha2).Alpha3, flags.transform).gameObject;
				f.AddComponent<Image>();
				f.AddComponent<Button>();
				f.AddComponent<FlagButton>();
			}
			Button("Join", go.transform, null, "JOIN TEAM").gameObject.AddComponent<JoinTeamButtonView>();
			s.Leaderboard = lv;
			s.LeaderboardScreen = go;
			// Wakes the screen only after all its fields are set. This runs after
			// GameControllerPart.
			go.SetActive(true);
		}

		/// <summary>A row of a leaderboard (place, flag, name, score, unit) on its panel image.</summary>
		static TabTale.RunnerCore.OlympicRun.PlayerInfoView InfoRow(GameObject go)
		{
			go.AddComponent<RectTransform>();
			var row = go.AddComponent<TabTale.RunnerCore.OlympicRun.PlayerInfoView>();
			// The row's panel image sits on its root, and its five children hold the flag and the
			// four texts.
			row.panel = go.AddComponent<Image>();
			row.icon = Img("Flag", go.transform);
			row.place = Label("Place", go.transform, "");
			row.name = Label("Name", go.transform, "");
			row.score = Label("Score", go.transform, "");
			row.type = Label("Unit", go.transform, "");
			return row;
		}

		/// <summary>What the leaderboard buttons do in the scene: show the screen and refresh it.</summary>
		static void OpenLeaderboard()
		{
			// The screen becomes Shown first, so the refresh runs with it visible.
			s.Undrawn.Remove(s.LeaderboardScreen);
			s.Leaderboard.HackRefresh();
		}

		// ---- building blocks ----

		/// <summary>A part filled while inactive, then woken (its fields are set before its Awake, as in a scene).</summary>
		static GameObject Part(string name, Transform parent, Action<GameObject> fill)
		{
			// Created inactive so that no component's Awake or OnEnable runs until after fill.
			var go = new GameObject(name);
			go.SetActive(false);
			// Parts with a parent are UI parts: they get a RectTransform before being placed under
			// it. Root parts keep a plain Transform.
			if (parent != null)
			{
				go.AddComponent<RectTransform>();
				go.transform.SetParent(parent);
			}
			fill(go);
			// Waking the part runs the Awake of everything added during fill, with its fields
			// already set.
			go.SetActive(true);
			return go;
		}

		/// <summary>A PanelGameStateView: its children are added first, so they start before it hides them.</summary>
		static void StatePanel(string name, GameController.State state, Action<Transform> fill)
		{
			Part(name, canvas, go =>
			{
				fill(go.transform);
				// activateOnState is set in the same fill, before the panel is woken.
				go.AddComponent<PanelGameStateView>().activateOnState = state;
			});
		}

		static void StateButton(string name, Transform parent, GameController.State state)
		{
			// The label is the name in upper case, so "Resume" shows RESUME.
			Button(name, parent, null, name.ToUpperInvariant()).gameObject.AddComponent<ButtonGameStateRequestView>().stateToRequest = state;
		}

		static GameObject Child(string name, Transform parent, Vector3 at = default(Vector3))
		{
			// Created active, so under an inactive part it wakes together with that part.
			var go = new GameObject(name);
			go.transform.SetParent(parent);
			go.transform.localPosition = at;
			return go;
		}

		static RectTransform Ui(string name, Transform parent)
		{
			var go = new GameObject(name);
			var rt = go.AddComponent<RectTransform>();
			rt.SetParent(parent);
			rt.localPosition = Vector3.zero;
			return rt;
		}

		/// <summary>A UI object with a "Label" child showing text.</summary>
		static RectTransform Labelled(string name, Transform parent, string text)
		{
			var rt = Ui(name, parent);
			Label("Label", rt, text);
			return rt;
		}

		static Text Label(string name, Transform parent, string text)
		{
			// A null name puts the Text on the parent itself instead of on a new child.
			var t = (name == null ? parent.gameObject : Ui(name, parent).gameObject).AddComponent<Text>();
			t.text = text;
			return t;
		}

		static Image Img(string name, Transform parent)
		{
			return Ui(name, parent).gameObject.AddComponent<Image>();
		}

		/// <summary>A button with its inspector click target (none when the script wires it) and a label.</summary>
		static Button Button(string name, Transform parent, UnityAction onClick, string label)
		{
			// With a label, the button gets a "Label" child holding the text. With a null label it
			// is a plain UI object.
			return Button((label != null ? Labelled(name, parent, label) : Ui(name, parent)).gameObject, onClick);
		}

		static Button Button(GameObject go, UnityAction onClick)
		{
			var b = go.AddComponent<Button>();
			// A null onClick attaches no listener, which leaves the click to the script added to
			// the button.
			if (onClick != null) b.onClick.AddListener(onClick);
			return b;
		}

		static void Box(GameObject go, Vector3 center, Vector3 size)
		{
			var box = go.AddComponent<BoxCollider>();
			box.center = center;
			box.size = size;
		}

		static void Asset(string path, string name) { Host.AddAsset(path, Host.CreatePrefab(name)); }

		static ObstacleDescription Desc(string visual, bool persistant, string fx, float shake, float height)
		{
			// Keeps the spelling persistant that the field uses.
			return new ObstacleDescription { visualKey = visual, persistant = persistant, fxKey = fx, shakeDuration = shake, obstacleHeight = height };
		}

		/// <summary>Pairs of (time, value).</summary>
		static AnimationCurve Curve(params float[] tv)
		{
			// Takes value pairs in order. An odd count drops the last value, because tv.Length / 2
			// truncates: five values give two keys.
			return new AnimationCurve(Enumerable.Range(0, tv.Length / 2).Select(i => new Keyframe(tv[2 * i], tv[2 * i + 1])).ToArray());
		}

		/// <summary>A blank placeholder sprite named after what it shows (a flag's alpha-3 code, "Gold", ...).</summary>
		public static Sprite MakeSprite(string name)
		{
			// A 4 by 4 texture named after its subject, with a sprite over the whole texture and
			// its pivot at the centre.
			var texture = new Texture2D(4, 4) { name = name };
			return Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
		}

		static void SetField(object target, string field, object value)
		{
			// Looks up both public and non-public instance fields by name on the runtime type of
			// target.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}
	}
}
