/*
 * Runs the race. The state property's setter runs each state's entry actions and then broadcasts
 * gameStateChanged. Start enters Loading, which saves the previous match and prepares obstacles;
 * the change event then moves the game on to Ready, which resets the run values. Count runs a
 * countdown and then enters Playing, which registers per-frame distance and duration updates. Jump
 * requests are graded against timing windows that scale with speed, and speed rises or falls with
 * the grade. A race finish or an End request logs analytics and credits the coins collected.
 */
using System.Collections.Generic;
using TabTale.Analytics;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
    public class GameController : GameActor
    {
        #region Constants
        public enum State
        {
            None,
            CharacterSelect,
            Loading,
            Ready,
            /// <summary>
            /// The countdown before the run begins; see EnterCountState.
            /// </summary>
            Count,
            Playing,
            Paused,
            End
        }

        public enum JumpResult
        {
            None,
            TooSoon,
            Ok,
            Perfect,
            TooLate
        }

		public const string GAME_VERSION		= "1.0.6";
        /// <summary>
        /// Key in the progress model under which each saved run's distance is added up.
        /// </summary>
        public const string PROGRESS_KEY        = "TOTAL_SCORE";
        public const string SCRIPT_TAG			= "<color=red><b>GameController:</b></color> ";
        #endregion
        #region Inspector parameters
        [Header ("Characters")]
        public List<NpcController> npcs;
        [Header ("Flags")]
        public Sprite[] flags;
        public Sprite gameLogo;

        [Header ("Speed")]
        public Range speedRange;
        public float recordSpeed;
        public int hurdleRate = 25;
        public float randomHurdleOffset = 0.1f;
        public Range hurdleRange = new Range (20, 25);
        public Range hurdleSequence = new Range (3, 50);
        /// <summary>
        /// Both windows are multiplied by the current speed when a jump is graded, so they widen as
        /// the runner gets faster.
        /// </summary>
        public float perfectRange = 0.05f;
        public float okRange = 0.1f;

        /// <summary>
        /// Starts at 1 until ResetGame sets it to the range minimum.
        /// </summary>
        float _speed = 1;
        public float speedIncrement = 0.5f;
        /// <summary>
        /// An obstacle hit takes speedIncrement times this value. With the defaults, that is 0.5 ×
        /// 5 = 2.5.
        /// </summary>
        public float obsticleSlowdown = 5;

        public float goalDistance = 1100;
        public Range goalDistanceRange = new Range (700, 5000);
        public float finishArea = 100;
        public float startArea = 50;
        /// <summary>
        /// Distance at which CheckTutorialEnd clears the tutorial flag.
        /// </summary>
        public float easyArea = 200;

        /// <summary>
        /// Countdown length in seconds, counted down with smoothDeltaTime.
        /// </summary>
        float _startCount = 2;
        #endregion
        #region variables
        bool _isTutorial;

        /// <summary>
        /// The setter writes to PlayerPrefs only when the value changes, storing 1 or 0 under
        /// "isTutorial".
        /// </summary>
        public bool isTutorial {
            get {
                return _isTutorial;
            }
            set {
                if (value != _isTutorial) {
                    _isTutorial = value;
                    int val = (value == true ? 1 : 0);
                    PlayerPrefs.SetInt ("isTutorial", val);
                }
            }
        }

        /// <summary>
        /// Set in Awake to the most recent instance, for static access.
        /// </summary>
        public static GameController Game;
        #endregion

        #region Signals
        [Inject]
        public MatchStateModel matchStateModel { get; set; }

        [Inject]
        public CurrencyStateModel currencyStateModel { get; set; }

        [Inject]
        public ProgressStateModel progressStateModel { get; set; }

        [Inject]
        public SoundManager soundManager { get; set; }

        [Inject]
        public CharacterService characterService { get; set; }

        [Inject]
        public RequestInterstitialSignal requestInterstitialSignal { get; set; }

        [Inject]
        public RewardedAdWillShowSignal rewardedAdWillShowSignal { get; set; }

        [Inject]
        public IAnalyticsService analytics { get; set; }

        [Inject]
        public SocialNetworkLoginCompletedSignal socialNetworkLoginCompletedSignal { get; set; }
        #endregion

        #region State
        State _state = State.None;
        bool videoWillShow;

        /// <summary>
        /// The entry actions run before _state is updated, so checks of _state inside the switch
        /// see the previous state. For example, Playing checks whether it is resuming from Paused.
        /// Setting the current value again does nothing and raises no event.
        /// </summary>
        public State state {
            get {
                return _state;
            }
            set {
                if (_state != value) {
                    switch (value) {
                        case State.CharacterSelect:
                            break;
                        // Save runs first, so the match that just ended is recorded with its
                        // distance before the next run is prepared.
                        case State.Loading:
                            Save ();
                            Load ();
                            break;
                        case State.Ready:
                            soundManager.PlaySound (CustomSoundMapping.Map.GameMusic, SoundLayer.Music, true);
                            ResetGame ();
                            break;
                        case State.Count:
                            EnterCountState ();
                            matchStateModel.StartMatch ();
                            soundManager.PlaySound (CustomSoundMapping.Map.Set);
                            break;
                        case State.Playing:
                            // A resume from Paused only restores the time scale. Coming from
                            // Count, the run starts and the Go sound plays.
                            if (_state == State.Paused) {
                                Time.timeScale = 1;
                            } else {
                                soundManager.PlaySound (CustomSoundMapping.Map.Go);
                                StartRun ();
                            }
                            break;
                        case State.Paused:
                            Time.timeScale = 0;
                            break;
                        case State.End:
                            // Stops the per-frame distance and duration updates. The lose music
                            // plays only if OnRaceFinished did not mark the match as won.
                            RemoveState (UpdateDistance);
                            RemoveState (UpdateRunDuration);
                            if (_currentMatchStatus == MatchStatus.Lost) {
                                soundManager.PlaySound (CustomSoundMapping.Map.LoseMusic, SoundLayer.Music, false);
                            }
                            break;
                    }

                    _state = value;
                    EventManager.Events.gameStateChanged (_state);
                }
            }
        }

        /// <summary>
        /// Clears the per-run values and sets the status to Lost by default. When the stored top
        /// score is 0, _topScoreReached starts true, so the first run never plays the top-score
        /// sound.
        /// </summary>
        void ResetGame () {
            recordSpeed = 0;
            _speed = speedRange.min;
            distance = 0;
            runDuration = 0;
            runCurrency = 0;
            _currentMatchStatus = MatchStatus.Lost;
            _topScore = progressStateModel.GetTopScore ();
            _topScoreReached = (_topScore == 0);
        }

        /// <summary>
        /// Set through the property, not the field. Since ResetGame already set _speed to the
        /// minimum, the setter skips the assignment but still updates recordSpeed and raises
        /// speedChanged.
        /// </summary>
        void StartRun () {
            speed = speedRange.min;

            AddState (UpdateDistance);
            AddState (UpdateRunDuration);
            if (isTutorial) {
                AddState (CheckTutorialEnd);
            }
        }
        #endregion

        public void Load () {
            InitializeObstacles ();
            InitializePickups ();
            CalculateHurdleRate ();

            // Empties the NPC list before a new race.
            npcs.Clear ();
        }

        /// <summary>
        /// Records the match only while the match model says Playing. The truncated distance is
        /// used as the score and added to the total progress, and the match is then ended with the
        /// current status.
        /// </summary>
        public void Save () {
            PlayerPrefs.Save ();
            if (matchStateModel.MatchStatus == MatchStatus.Playing) {
                matchStateModel.SetScore ((int)distance);
                progressStateModel.IncreaseProgress (PROGRESS_KEY, (int)distance);
                matchStateModel.EndMatch (_currentMatchStatus);
            }
        }

        protected override void Awake () {
            base.Awake ();
            Game = this;

            InitializeTutorial ();
            // Replaces any list set in the inspector with an empty list of capacity 4.
            npcs = new List<NpcController> (4);
        }

        void InitializeTutorial () {
            // Defaults to 1, so the tutorial is on until it is cleared once and saved.
            isTutorial = !(PlayerPrefs.GetInt ("isTutorial", 1) == 0);
        }

        void CheckTutorialEnd () {
            if (distance >= easyArea) {
                isTutorial = false;
                RemoveState (CheckTutorialEnd);
            }
        }

        /// <summary>
        /// Picks a random goal distance from goalDistanceRange, overwriting the inspector value.
        /// </summary>
        void CalculateHurdleRate () {
            goalDistance = goalDistanceRange.GetRandom ();
        }

        /// <summary>
        /// Entering Loading raises gameStateChanged, and OnGameStateChanged responds by moving
        /// straight to Ready.
        /// </summary>
        protected override void Start () {
            base.Start ();
            state = State.Loading;
            TransitionScreen.core.TransitionOut (true);

            soundManager.PlaySound (CustomSoundMapping.Map.GameMusic, SoundLayer.Music, true);
        }

        void InitializeObstacles () {
            // The layer values are static and shared by every obstacle. The visual and effect
            // pools are created only while they are null, so they are built once and kept across
            // later loads.
            Obstacle.Layer = LayerMask.NameToLayer ("Obstacle");
            Obstacle.LayerMask = LayerMask.GetMask ("Obstacle");

            if (Obstacle.visuals == null) {
                Obstacle.visuals = new Dictionary<string, InstancePool<Transform>> ();
                Obstacle.PopulateVisuals ();
            }

            if (Obstacle.effects == null) {
                Obstacle.effects = new Dictionary<string, InstancePool<ParticleSystem>> ();
                Obstacle.PopulateEffects ();
            }
        }

        void InitializePickups () {
            Pickup.Layer = LayerMask.NameToLayer ("Pickup");
            Pickup.LayerMask = LayerMask.GetMask ("Pickup");
        }

        protected override void AddListeners () {
            base.AddListeners ();

            rewardedAdWillShowSignal.AddListener (OnVideoWillShow);
            socialNetworkLoginCompletedSignal.AddListener (OnNetworkLogin);
        }

        protected override void RemoveListeners () {
            base.RemoveListeners ();

            rewardedAdWillShowSignal.RemoveListener (OnVideoWillShow);
            socialNetworkLoginCompletedSignal.RemoveListener (OnNetworkLogin);
        }

        public float speed {
            get {
                return _speed;
            }
            // Clamps to speedRange; for example, with a max of 15, a speed of 14.8 plus 0.5 gives
            // 15. recordSpeed and the speedChanged event are updated on every set, even when the
            // value is unchanged.
            set {
                if (value != _speed) {
                    _speed = value;
                    if (_speed < speedRange.min) {
                        _speed = speedRange.min;
                    } else if (_speed > speedRange.max) {
                        _speed = speedRange.max;
                    }
                }

                recordSpeed = Mathf.Max (_speed, recordSpeed);
                EventManager.Events.speedChanged (_speed);
            }
        }

        float _distance;
        int _topScore;
        bool _topScoreReached;
        public float distance {
            get {
                return _distance;
            }
            set {
                if (value != _distance) {
                    _distance = value;

                    // Plays the sound once per run, the first time the distance passes the
                    // previous top score.
                    if (!_topScoreReached && distance > _topScore) {
                        _topScoreReached = true;
                        soundManager.PlaySound (CustomSoundMapping.Map.End);
                    }

                    EventManager.Events.distanceRan (_distance);
                }
            }
        }

        void UpdateDistance () {
            // Distance is the player's z position.
            distance = PlayerController.Player.selfTransform.position [2];
        }

        float _runDuration = 0;

        public float runDuration {
            get {
                return _runDuration;
            }
            set {
                if (_runDuration != value) {
                    _runDuration = value;
                    EventManager.Events.timePassed (_runDuration);
                }
            }
        }

        void UpdateRunDuration () {
            // Adds smoothDeltaTime, so the duration follows smoothed frame times, not raw ones.
            runDuration += Time.smoothDeltaTime;
        }

        int _runCurrency;

        public int runCurrency {
            get {
                return _runCurrency;
            }
            set {
                if (value != _runCurrency) {
                    _runCurrency = value;
                    EventManager.Events.currencyIncreased (_runCurrency);
                }
            }
        }

        MatchStatus _currentMatchStatus;

        float _currentCount;

        public float currentCount {
            get {
                return _currentCount;
            }
        }

        /// <summary>
        /// Resets the countdown to _startCount and registers Count through SetToState.
        /// </summary>
        void EnterCountState () {
            _currentCount = _startCount;
            SetToState (Count);
        }

        /// <summary>
        /// With the default of 2, Count removes itself after about two seconds of smoothed time and
        /// switches to Playing.
        /// </summary>
        void Count () {
            _currentCount -= Time.smoothDeltaTime;

            if (_currentCount <= 0) {
                RemoveState (Count);
                state = State.Playing;
            }
        }

        #region Subscription
        public override void Subscribe () {
            base.Subscribe ();
            EventManager.Events.playerJumpedRequest += OnPlayerJumpedRequested;
            EventManager.Events.obstacleHit += OnObstacleHit;
            EventManager.Events.gameStateChangeRequest += OnGameStateRequest;
            EventManager.Events.gameStateChanged += OnGameStateChanged;
            EventManager.Events.coinCollected += OnCoinCollected;
            EventManager.Events.raceFinished += OnRaceFinished;
        }

        public override void Unsubscribe () {
            base.Unsubscribe ();
            EventManager.Events.playerJumpedRequest -= OnPlayerJumpedRequested;
            EventManager.Events.obstacleHit -= OnObstacleHit;
            EventManager.Events.gameStateChangeRequest -= OnGameStateRequest;
            EventManager.Events.gameStateChanged -= OnGameStateChanged;
            EventManager.Events.coinCollected -= OnCoinCollected;
            EventManager.Events.raceFinished -= OnRaceFinished;
        }
        #endregion

        void OnVideoWillShow () {
            videoWillShow = true;
        }

        /// <summary>
        /// The distance parameter hides the distance property here. off is half the ground covered
        /// during one jump at the current speed. For example, with jumpDuration 0.8 and speed 10,
        /// off is 4. A request at 4.3 leaves 0.3, which is inside the perfect window of 0.05 × 10 =
        /// 0.5, so the jump is graded Perfect and speed rises by speedIncrement.
        /// </summary>
        void OnPlayerJumpedRequested (float distance) {
            float off = (PlayerController.Player.jumpDuration * _speed) * 0.5f;
            float absoluteDistance = distance - off;

            float magnitude = Mathf.Abs (absoluteDistance);
            if (magnitude <= perfectRange * _speed) {
                speed += speedIncrement;
                EventManager.Events.playerJumped (JumpResult.Perfect);
            } else if (magnitude <= okRange * _speed) {
                // nothing to do
                EventManager.Events.playerJumped (JumpResult.Ok);
            } else {
                speed -= speedIncrement;
                // A positive remainder means the jump came before the ideal point.
                if (absoluteDistance > 0) {
                    EventManager.Events.playerJumped (JumpResult.TooSoon);
                } else {
                    EventManager.Events.playerJumped (JumpResult.TooLate);
                }
            }
        }

        void OnObstacleHit (Obstacle obstacle) {
            speed -= speedIncrement * obsticleSlowdown;
        }

        /// <summary>
        /// A Loading request asks for an interstitial unless a rewarded video was announced, and
        /// that announcement is used up here. The state changes to Loading only when the transition
        /// is fully showing.
        /// </summary>
        void OnGameStateRequest (State requestedState) {
            if (requestedState == State.Loading) {
                if (!videoWillShow) {
                    requestInterstitialSignal.Dispatch ();
                } else {
                    videoWillShow = false;
                }
                TransitionScreen.core.Transition (null, OnTransitionFullShowing);
            } else if (requestedState == State.End) {
                // Analytics get distance divided by 5, truncated and clamped to 1 to 2500; for
                // example, 1234 gives 246. The coin count sent is clamped to 0 to 499, but the
                // full runCurrency is credited. runCurrency is cleared before End is entered.
                int distanceAfterTruncate = (int)(distance / 5f);
                distanceAfterTruncate = Mathf.Clamp (distanceAfterTruncate, 1, 2500);
                Dictionary<string, object> scoreEventParams = new Dictionary<string, object> () { { "score", distanceAfterTruncate } };
                analytics.LogEvent ("Run_Score", scoreEventParams);

                int coinsRunAfterTruncate = Mathf.Clamp (runCurrency, 0, 499);
                Dictionary<string, object> coinsRunParams = new Dictionary<string, object> () { { "coins", coinsRunAfterTruncate } };
                analytics.LogEvent ("Run_Coins", coinsRunParams);

                currencyStateModel.IncreaseCurrency (Currency.Soft, runCurrency);
                runCurrency = 0;
                state = requestedState;
            } else {
                state = requestedState;
            }
        }

        void OnTransitionFullShowing () {
            state = State.Loading;
        }

        /// <summary>
        /// Loading goes straight on to Ready. This nested set is safe because the setter stores
        /// _state before it raises the event.
        /// </summary>
        void OnGameStateChanged (State newState) {
            if (newState == State.Loading) {
                state = State.Ready;
            }
        }

        void OnCoinCollected (Pickup coin) {
            runCurrency += 1;
        }

        /// <summary>
        /// Only first place sets Won. Any other place keeps the Lost status set in ResetGame.
        /// </summary>
        void OnRaceFinished (FinishPlace place) {
			if (place == FinishPlace.First) {
				_currentMatchStatus = MatchStatus.Won;
			}
			OnGameStateRequest (State.End);
        }

        void OnNetworkLogin (bool isLoggedIn, string playerId) {
            if (isLoggedIn) {
                analytics.LogEvent ("Facebook_Login", new Dictionary<string, object> ());
            }
        }

        /// <summary>
        /// Pauses only from Playing. Nothing here resumes the game when the application regains
        /// focus.
        /// </summary>
        void OnApplicationPause (bool paused) {
            if ((paused) && (state == State.Playing)) {
                Debug.Log ("Pausing game");
                state = State.Paused;
            }
        }
    }
}
