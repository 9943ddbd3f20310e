/*
 * Drives the runner through per-frame state methods that are added and removed via AddState and
 * RemoveState: Wait, Run, Jump, Fall and input handling. Entering Playing starts a random wait,
 * then forward running at the game speed. A click starts a jump that follows jumpCurve over
 * jumpDuration, after which Fall accelerates the child collision detector down until its local
 * height reaches zero. Hits reach OnTriggerEnter through the CollisionDetector and become
 * obstacleHit or coinCollected events, and an obstacle hit ends the run by requesting the End
 * state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IEnumerator = System.Collections.IEnumerator;
using TabTale.Analytics;

namespace TabTale.RunnerCore.OlympicRun
{	
	/// <summary>
	/// Responsible for player character visuals and input.
	/// Properly handles run and jump actions, along with death, coin and button press events.
	/// </summary>
	public class PlayerController : GameActor, ITransformable, ICollidable, IAnimated, ICollisionListener
	{
		public const string SCRIPT_TAG = "<color=green><b>PlayerController: </b></color>";
		
		public enum Command
		{
			None = 0,
			Run,
			Stop,
			Jump,
			InputEnable,
			InputDisable
		}		
		
		// Fields.	
		protected Transform _selfTransform;
		protected Collider _selfCollider;		
		protected Rigidbody _selfRigidBody;		
		protected Animator _selfAnimator;
		
		/// <summary>
		/// Player is set in Awake, so Obstacle reads jumpDuration from the last instance to wake.
		/// </summary>
		public static PlayerController Player;

		public Transform playerVisual;
		protected Transform _shadow;
		protected CollisionDetector _player;

		private bool runStarted;
		
		public float jumpHeight;
		public float jumpDuration = 1;
		protected float _jumpTimer;
		public AnimationCurve jumpCurve;
		
		/// <summary>
		/// Clicks jump only while _jumpStack is below this limit: with 2, one extra jump is allowed
		/// in the air, and landing resets the count.
		/// </summary>
		public byte jumpLimit = 2;
		protected byte _jumpStack;	
		private Collider _currentObstacle;	
		private Vector3 _jumpStartPosition = Vector3.zero;
	
		/// <summary>
		/// These are five equally likely choices for extra jumps: a full turn in one of four axis
		/// directions, or no turn.
		/// </summary>
		protected Vector3[] angles = {Vector3.left * 360, Vector3.right * 360, 
			                            Vector3.forward * 360, Vector3.back * 360, 
			                            Vector3.zero};
		protected Vector3 _strartRotation;
		protected Vector3 _targetRotation;
		public AnimationCurve rotateCurve;

		//jump success result
		private VoidDelegate onLand;
		
		public float fallSpeed = 60;
		private float _currentFallSpeed;
		
		public Range waitRange = new Range(0.05f, 0.5f);
		protected float _waitTimer;

		private ParticleSystem _deathFx;

		[Inject]
		public SoundManager soundManager
		{
			get; 
			set;
		}
		
		[Inject]
		public CharacterService characterService
		{
			get; 
			set; 
		}
		
		[Inject]
		public IAnalyticsService analytics
		{
		    get; 
			set; 
		}
		
		// ICollisionListener interface
		public void CollisionDetected (Collider detector, Collider other)
		{
			// The child detector forwards its hits here, so trigger handling runs even though the
			// collider is not on this object.
			OnTriggerEnter (other);
		}
		
		public Transform selfTransform
		{
			get { return _selfTransform; }
		}
		
		public Collider selfCollider
		{
			get { return _selfCollider; }
		}
		
		public Rigidbody selfRigidBody
		{
			get { return _selfRigidBody; }
		}
		
		public Animator selfAnimator
		{
			get { return _selfAnimator; }	
		}
			
		// Public interface.
		
		/// <summary>
		/// Anywhere in game make sure to subscribe and unsubscribe!
		/// </summary>
		public override void Subscribe()
		{
			base.Subscribe();
			EventManager.Events.gameStateChanged += OnGameStateChanged;
			
			EventManager.Events.playerCommand += OnPlayerCommand;
			EventManager.Events.playerJumped += OnPlayerJumped;
			EventManager.Events.obstacleHit += OnObstacleHit;
			
			EventManager.Events.characterSelected += OnCharacterSelected;
		}
		
		public override void Unsubscribe()
		{
			base.Unsubscribe();
			EventManager.Events.gameStateChanged -= OnGameStateChanged;
			
			EventManager.Events.playerCommand -= OnPlayerCommand;
			EventManager.Events.playerJumped -= OnPlayerJumped;
			EventManager.Events.obstacleHit -= OnObstacleHit;
			
			EventManager.Events.characterSelected -= OnCharacterSelected;
		}
		
		protected override void Awake()
		{

			Player = this;
		}
		
		protected override void Start()
		{
			base.Start();

			_selfTransform = transform;
			_player = GetComponentInChildren<CollisionDetector>();
			_shadow = _selfTransform.FindChild("Shadow");
			
			// The rigidbody and collider belong to the child detector, so selfCollider and
			// selfRigidBody report those.
			_selfRigidBody = _player.selfRigidBody;
			_selfCollider = _player.selfCollider;

			// Passing true finds the effect even while its object is inactive, which it is between
			// deaths.
			_deathFx = GetComponentInChildren<ParticleSystem>(true);

			runStarted = false;

		}

		/* API */
		protected virtual void OnTriggerEnter(Collider other)
		{
			// The obstacle check comes first, so a layer equal to both Obstacle.Layer and
			// Pickup.Layer counts as an obstacle.
			if(other.gameObject.layer == Obstacle.Layer)
			{
				Obstacle o = other.GetComponent<Obstacle>();
				EventManager.Events.obstacleHit(o);	
			}
			else if(other.gameObject.layer == Pickup.Layer)
			{
				Debug.Log(PlayerController.SCRIPT_TAG + "Coin Collected.");
				soundManager.PlaySound(TabTale.CustomSoundMapping.Map.Coin, SoundLayer.Main, false);
				Pickup c = other.GetComponent<Pickup>();
				EventManager.Events.coinCollected(c);
			}
		}
		
		/// <summary>
		/// An empty key means no visual is loaded yet, so the first load skips the change event.
		/// </summary>
		private string _lastCharacterKey = String.Empty;
		protected virtual void OnCharacterSelected()
		{
			string currentCharacter = characterService.GetPlayerCharacterAssetPath();
			// The visual is rebuilt only when the asset path changes; otherwise the current one is
			// just re-parented and re-aligned.
			if(currentCharacter != _lastCharacterKey)
			{
				if(_lastCharacterKey != string.Empty)
                    analytics.LogEvent("Character_Change", new Dictionary<string, object>(), false); 

				if(playerVisual != null)
				{
					Destroy(playerVisual.gameObject);
				}
						
				var visual = Resources.Load<Transform>(currentCharacter);
				playerVisual = Instantiate(visual);
				_lastCharacterKey = currentCharacter;
			}

		 	playerVisual.SetParent(_player.selfTransform);
			playerVisual.localRotation = Quaternion.identity;
			// Scaling by up keeps only the height, so a local position of (0.2, 0.5, 0.3) becomes
			// (0, 0.5, 0).
			playerVisual.localPosition = Vector3.Scale(playerVisual.localPosition, Vector3.up);

			_selfAnimator = playerVisual.GetComponent<Animator>();
		}
		
		protected virtual void OnGameStateChanged(GameController.State state)
		{
			// Every state change turns input off; it comes back only through the Run or
			// InputEnable command.
			EnableInput(false);
			
			switch(state)
			{
			case GameController.State.CharacterSelect:
				break;
			case GameController.State.Loading:
				RemoveAllStates();
				
				// This keeps x and y but zeroes z, so (2, 1, 150) becomes (2, 1, 0), and the next
				// line puts the detector back at this object's origin.
				_selfTransform.position = Vector3.Scale(_selfTransform.position, new Vector3(1, 1, 0));
				_player.selfTransform.localPosition = Vector3.zero;
				
				OnCharacterSelected();
				
				_jumpStack = 0;	
				
				if(_deathFx != null)
				{
					_deathFx.gameObject.SetActive(false);
					_deathFx.Stop();
				}

				break;
			case GameController.State.Ready:
				playerVisual.gameObject.SetActive(true);
				_selfAnimator.SetTrigger("Idle");
				break;
			case GameController.State.Count:
				break;
			case GameController.State.Playing:
				EnterWaitState();
				break;
			case GameController.State.Paused:
				break;
			case GameController.State.End:
				break;
			}
		}
		

		private void OnPlayerJumped(GameController.JumpResult result)
		{
			switch(result)
			{		
			case GameController.JumpResult.TooSoon:
				// Removing before adding keeps a single OnTooSoonLand on onLand if TooSoon is
				// reported more than once for a jump.
				onLand -= OnTooSoonLand;
				onLand += OnTooSoonLand;	
				break;
				
			case GameController.JumpResult.Ok:
				break;
				
			case GameController.JumpResult.Perfect:
				soundManager.PlaySound(TabTale.CustomSoundMapping.Map.PerfectJump, SoundLayer.Main, false);
				break;
				
			case GameController.JumpResult.TooLate:
				break;
			}
		}
		
		private void OnTooSoonLand()
		{
			// Acts on the obstacle found by the raycast in EnterJumpState, hiding a non-persistent
			// visual and playing its effect on landing.
			_currentObstacle.GetComponent<Obstacle>().TryDestroy();
		}

		protected virtual void OnObstacleHit(Obstacle obstacle)
		{
			if(obstacle.description.visualKey == "Pool")
            {
                soundManager.PlaySound(TabTale.CustomSoundMapping.Map.Pool, SoundLayer.Main, false);
            }
			else
            {
                soundManager.PlaySound(TabTale.CustomSoundMapping.Map.Hurdle, SoundLayer.Main, false);
            }

			Death();
		}

		private void Death()
		{
			// Clearing all states stops running, jumping, falling and input at once.
			RemoveAllStates();
			_selfAnimator.SetTrigger("Win");
			
			_deathFx.gameObject.SetActive(true);
			_deathFx.Play();

			playerVisual.gameObject.SetActive(false);

			soundManager.PlaySound(TabTale.CustomSoundMapping.Map.Death, SoundLayer.Main, false);
			soundManager.StopSoundLayer(SoundLayer.Music);

			EventManager.Events.gameStateChangeRequest(GameController.State.End);

            analytics.EndLogEvent("Run_Duration", new Dictionary<string, object>()); // note: ending in case run didn't start in the first place will have no effect
            runStarted = false;
		}
	
		// Input.
		protected void EnableInput(bool enable = true)
		{	
			if(enable)
			{
				// TutorialInput is paired with input only in tutorial games.
				AddState(ProccessInput);
				if(GameController.Game.isTutorial)
				{
					AddState(TutorialInput);
				}
			}
			else
			{
				RemoveState(ProccessInput);
				if(GameController.Game.isTutorial)
				{
					RemoveState(TutorialInput);
				}
			}
		}
		
		protected void ProccessInput()
		{
			// GetMouseButtonDown is true only on the press frame, so holding the button does not
			// chain jumps.
			if(Input.GetMouseButtonDown(0) && _jumpStack < jumpLimit)
			{
				EnterJumpState();
			}
		}
		
		protected void TutorialInput()
		{
		}
		
		// Event handlers.
		
		protected virtual void OnPlayerCommand(Command command)
		{
			switch(command)
			{
			// Run ends any pending wait early and turns input on; Stop removes only the forward
			// motion.
			case Command.Run:
				ExitWaitState();
				EnableInput();
				break;
			case Command.Stop:
				RemoveState(Run);
				break;
			case Command.Jump:
				EnterJumpState();
				break;
			case Command.InputEnable:
				EnableInput();
				break;
			case Command.InputDisable:
				EnableInput(false);
				break;
			}
		}
		
		// Run state.
		protected virtual void EnterRunState ()
		{
			_selfAnimator.SetTrigger("Run");
			AddState(Run);

            // runStarted keeps the timed analytics event from restarting while the same run goes
            // on, and Death clears it.
            if(!runStarted)
            {
                runStarted = true;
                analytics.LogEvent("Run_Duration", new Dictionary<string, object>(), true);
            }
		}
			
		protected virtual void Run()
		{
			// Moves along local forward by game speed times frame time, so a speed of 10 covers
			// about 10 units per second.
			_selfTransform.Translate(Vector3.forward * GameController.Game.speed * Time.smoothDeltaTime);
		}
		
		// Jump state.
		protected virtual void EnterJumpState () 
		{
			// The count rises before the check, so the first jump plays the animation and later
			// ones get a random spin target.
			_jumpStack ++;

			_jumpTimer = jumpDuration;
			_strartRotation = playerVisual.eulerAngles;		
			_targetRotation = _strartRotation;
			if(_jumpStack > 1)
			{
				_targetRotation = _strartRotation + angles[UnityEngine.Random.Range(0, angles.Length)];
			}
			else
			{
				_selfAnimator.SetTrigger("Jump");
			}
			
			RaycastHit hit = new RaycastHit();
			// The ray reaches as far as the runner travels during one jump, hitting only obstacle
			// layers: speed 10 and jumpDuration 1 look 10 units ahead.
			Ray ray = new Ray(_player.selfTransform.position, Vector3.forward);
			Physics.Raycast(ray, out hit, jumpDuration * GameController.Game.speed, Obstacle.LayerMask);
			_currentObstacle = null;
			// onLand is reset on every jump, so a handler from an earlier jump does not fire on
			// this landing.
			onLand = EventManager.VoidIdle;
			if(hit.collider != null)
			{
				_currentObstacle = hit.collider;

				// The request carries the distance from the detector to the obstacle's transform
				// position, not to its collider surface.
				EventManager.Events.playerJumpedRequest (
					Vector3.Distance (_player.selfTransform.position, hit.collider.transform.position)
				);
			}
			
			// The jump rises from the current local height, so a jump made in the air starts from
			// where the player is.
			_jumpStartPosition = _player.selfTransform.localPosition;

            // A jump made during a fall cancels the fall.
            RemoveState(Fall);

			AddState(Jump);
			soundManager.PlaySound(TabTale.CustomSoundMapping.Map.Jump, SoundLayer.Main, false);
		}
		
		protected virtual void Jump()
		{
			_jumpTimer -= Time.smoothDeltaTime;
			
			if(_jumpTimer < 0)
			{
				_jumpTimer = 0;
			}
			
			// The ratio runs from 0 to 1: with jumpDuration 1, 0.3 s into the jump the timer is
			// 0.7 and the height is jumpCurve(0.3) times jumpHeight above the start.
			float ratio = 1 - _jumpTimer / jumpDuration;
			float jumpHeightPosition = jumpCurve.Evaluate(ratio) * jumpHeight;
			_player.selfTransform.localPosition = _jumpStartPosition + new Vector3(0, jumpHeightPosition, 0);
			
			float rotateRatio = rotateCurve.Evaluate(ratio);
			// Lerping the Euler vector plays a 360 offset as one full spin; a zero offset leaves
			// the rotation unchanged.
			playerVisual.eulerAngles = Vector3.Lerp(_strartRotation, _targetRotation, rotateRatio);
			
			if(_jumpTimer <= 0)
			{
				ExitJumpState();
			}
		}
		
		/// <summary>
		/// Finalize jump handling
		/// </summary>
		protected virtual void ExitJumpState()
		{
			RemoveState(Jump);
			EnterFallState();
		}
		
		/// <summary>
		/// Start falling after a jump.
		/// </summary>
		private void EnterFallState()
		{
			_currentFallSpeed = fallSpeed;
			AddState(Fall);
		}
		
		/// <summary>
		/// Fall after a jump.
		/// </summary>
		private void Fall()
		{
			_player.selfTransform.Translate(Vector3.down * _currentFallSpeed * Time.smoothDeltaTime);
			
			// The speed grows by 9.81 on each call, so starting at 60 it reads 60, 69.81 and 79.62
			// on successive frames.
			_currentFallSpeed += 9.81f;
			
			// Index 1 is y; once the detector reaches or passes zero, ExitFallState snaps it back
			// to exactly zero.
			if(_player.selfTransform.localPosition[1] <= 0)
			{
				ExitFallState();
			}
		}
		
		/// <summary>
		/// Reset states after a fall.
		/// </summary>
		private void ExitFallState()
		{
			_currentFallSpeed = fallSpeed;
			_player.selfTransform.localPosition = Vector3.zero;
			_jumpStack = 0;
			_selfAnimator.SetTrigger("Run");
			
			RemoveState(Fall);
			onLand();
		}
	
		// Wait state.
		protected virtual void EnterWaitState()
		{
			// The wait length comes from waitRange.GetRandom each time Playing begins.
			_waitTimer = waitRange.GetRandom();
			AddState(Wait);
		}
		
		/// <summary>
		/// Wait between runs. Good place for shuffling.
		/// </summary>
		protected virtual void Wait()
		{
			_waitTimer -= Time.deltaTime;
			if(_waitTimer <= 0)
			{
				ExitWaitState();
			}
		}
		
		protected virtual void ExitWaitState()
		{
			RemoveState(Wait);
			EnterRunState();
		}
	}
}
