/*
 * Acts as a global event hub. Awake publishes the last-awakened instance through the static Events
 * field, and each event is a public delegate field. Other components add and remove handlers on
 * those fields and invoke them directly.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	public class EventManager : MonoBehaviour
	{
		public static EventManager Events;

		public FloatDelegat playerJumpedRequest;

		public FloatDelegat distanceRan;
		public FloatDelegat speedChanged;

		public ObstacleDelegate obstacleHit;

		public MessageDelegate showMessage;

		public VoidDelegate spawnScenery;
		public VoidDelegate spawnObstacle;
		public VoidDelegate requestObstacleStop;
		public FloatDelegat timePassed;

		public GameStateDelegat gameStateChangeRequest;
		public GameStateDelegat gameStateChanged;


		public VoidDelegate spawnFinishLine;

		public IntDelegate scoreChanged;

		public JumpDelegate playerJumped;
		public PlayerCommandDelegate playerCommand;

		public FloatDelegat quake;

		public PickupDelegate coinCollected;

		public VoidDelegate transitionScreenStart;
		public VoidDelegate transitionScreenMid;
		public VoidDelegate transitionScreenEnd;

		public IntDelegate currencyIncreased;

		public PlaceDelegate raceFinished;

		public VoidDelegate characterSelected;
		public VoidDelegate prizeCollected;
		public StringDelegate newCharacterAwarded;
		public CountryDelegate countrySelected;
		public VoidDelegate currencyChanged;

		public LeaderboardStateDelegate requestLeaderboardStateChange;


		private void Awake ()
		{
			// Components that subscribe in Start or later depend on this assignment having run
			// first.
			Events = this;

			// Each delegate starts as a matching no-op. Invoking an event with no listeners
			// therefore does nothing instead of throwing. Removing the last handler returns the
			// field to the no-op rather than to null.
			this.playerJumpedRequest = FloatIdle;
            this.obstacleHit = ObstacleIdle;
			this.showMessage = MessageIdle;
			this.distanceRan = FloatIdle;
			this.spawnScenery = VoidIdle;
			this.spawnObstacle = VoidIdle;
			this.speedChanged = FloatIdle;
			this.timePassed = FloatIdle;
			this.requestObstacleStop = VoidIdle;
			this.gameStateChangeRequest = GameStateIdle;
			this.gameStateChanged = GameStateIdle;
			this.spawnFinishLine = VoidIdle;
			this.scoreChanged = IntIdle;
			this.playerJumped = JumpIdle;
			this.playerCommand = CommandIdle;
			this.quake = FloatIdle;
			this.coinCollected = PickupIdle;
			this.currencyIncreased = IntIdle;
			this.characterSelected = VoidIdle;
			this.transitionScreenStart = VoidIdle;
			this.transitionScreenMid = VoidIdle;
			this.transitionScreenEnd = VoidIdle;
			this.newCharacterAwarded = StringIdle;
			this.prizeCollected = VoidIdle;
			this.currencyChanged = VoidIdle;
			this.raceFinished = PlaceIdle;
			this.countrySelected = CountryIdle;
			this.requestLeaderboardStateChange = LeaderboardStateIdle;
		}

		/// <summary>
		/// The static no-op handlers below are the starting values for the delegates, one for each
		/// delegate signature.
		/// </summary>
		public static void VoidIdle ()
		{
		}

		public static void BoodIdle (bool value)
		{
		}

		public static void IntIdle (int value)
		{
		}

		public static void StringIdle (string value)
		{
		}

		public static void FloatIdle (float value)
		{
		}

		public static void ObstacleIdle (Obstacle obstacle)
		{
		}

		public static void GameStateIdle (GameController.State state)
		{
		}

		public static void MessageIdle (string message, float duration)
		{
		}

		public static void JumpIdle (GameController.JumpResult result)
		{
		}

		public static void CommandIdle (PlayerController.Command command)
		{
		}

		public static void PickupIdle (Pickup pickup)
		{
		}

		public static void PlaceIdle (FinishPlace place)
		{
		}

		public static void CountryIdle (ISO3166Country country)
		{
		}

		public static void LeaderboardStateIdle (LeaderboardView.State state)
		{
		}
	}
}
