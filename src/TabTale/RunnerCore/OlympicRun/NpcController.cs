/*
 * Drives a computer-controlled runner on top of PlayerController's state machine. It runs forward
 * at its own speed and jumps whenever it touches a trigger. On landing it randomly changes that
 * speed within the game's range and passes the new speed to the obstacle ahead. Entering loading
 * resets it with a random character, and entering ready registers it in the game's npcs list.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	public class NpcController : PlayerController
	{
		public float speed;
		/// <summary>
		/// Percent chance, 0 to 100, that a landing raises speed; OnNpcJump also derives the
		/// slowdown chance from it.
		/// </summary>
		public int perfectChance = 50;

		private bool _isJumping;
		private Vector3 _startPosition;

		#region Unity LifeCycle
		/// <summary>
		/// Left empty, so the base Awake setup does not run for NPCs.
		/// </summary>
		protected override void Awake()
		{
		}
		
		protected override void Start()
		{
			base.Start();
			
			// Applies the state the game is already in, so an NPC created mid-game sets itself up
			// without waiting for a change event.
			OnGameStateChanged(GameController.Game.state);
		}
		#endregion
		
		#region Methods
		protected override void EnterRunState()
		{
			_selfAnimator.SetTrigger("Run");	
			AddState(Run);
		}

		protected override void Run()
		{
			_selfTransform.Translate(Vector3.forward * speed * Time.smoothDeltaTime);
		}

		/// <summary>
		/// Any trigger contact starts a jump unless a jump is already in progress.
		/// </summary>
		protected override void OnTriggerEnter(Collider other)
		{
			if (!_isJumping)
			{
				EnterJumpState();
			}
		}
			
		protected override void EnterJumpState()
		{
			_isJumping = true;

			_jumpTimer = PlayerController.Player.jumpDuration;
			
			_strartRotation = playerVisual.eulerAngles;
			// The target equals the start, so the NPC's visual does not turn during the jump.
			_targetRotation = _strartRotation;

			_selfAnimator.SetTrigger("Jump");

			AddState(Jump);

			_startPosition = _player.selfTransform.localPosition;
		}

		protected override void Jump()
		{
			_jumpTimer -= Time.smoothDeltaTime;
			if(_jumpTimer < 0)
				_jumpTimer = 0;
			
			// rate runs from 0 at takeoff to 1 on landing and drives both the height curve and the
			// rotation curve.
			var rate = 1 - _jumpTimer / PlayerController.Player.jumpDuration;
			
			var height = PlayerController.Player.jumpCurve.Evaluate(rate) * PlayerController.Player.jumpHeight;
			// Only the height changes; x and z stay where the jump began.
			_player.selfTransform.localPosition = new Vector3(_startPosition[0], height, _startPosition[2]);
			
			var rotateRate = PlayerController.Player.rotateCurve.Evaluate(rate);
			playerVisual.eulerAngles = Vector3.Lerp(_strartRotation, _targetRotation, rotateRate);
			
			if (_jumpTimer <= 0)
				ExitJumpState();
		}

		protected override void ExitJumpState()
		{
			_isJumping = false;
			_selfAnimator.SetTrigger("Run");

			_selfCollider.enabled = true;
			
			RemoveState(Jump);
			OnNpcJump();
		}

		private void OnNpcJump()
		{
			//SET NEW SPEED HERE
			int roll = UnityEngine.Random.Range(0, 100);
			// With perfectChance 50, rolls 0 to 49 raise speed. The slowdown bound is
			// 99-(10-50/10) = 94, so rolls 95 to 99 lower speed and rolls 50 to 94 keep it.
			if(roll < perfectChance)
			{
				speed += GameController.Game.speedIncrement;
				if(speed > GameController.Game.speedRange.max)
				{
					speed = GameController.Game.speedRange.max;
				}
			} else if(roll > 99-(10 - perfectChance/10)) 
			{
				speed -= GameController.Game.speedIncrement;
				if(speed < GameController.Game.speedRange.min)
				{
					speed = GameController.Game.speedRange.min;
				}
			}  

			//PASS IT TO OBSTACLES
			var hit = new RaycastHit();
			// The ray starts at the front face of the collider and reaches ahead twice the jump
			// duration times the game speed.
			var origin = _selfCollider.bounds.center + new Vector3(0, 0, _selfCollider.bounds.extents.z);
			var ray = new Ray(origin, Vector3.forward);

			Physics.Raycast(ray, out hit, PlayerController.Player.jumpDuration * 2 * GameController.Game.speed, Obstacle.LayerMask);

			if(hit.collider != null)
			{
				// The first collider hit on the Obstacle layer receives the NPC's new speed.
				hit.collider.GetComponent<Obstacle>().OnSpeedChanged(speed);
			}
		}
		#endregion

		#region Event Handlers
		protected override void OnCharacterSelected()
		{
			if(playerVisual != null)
			{
				Destroy(playerVisual.gameObject);
			}

			playerVisual = (Transform)Instantiate(Resources.Load<Transform>(characterService.GetRandomCharacterAssetPath()));
			playerVisual.SetParent(_player.selfTransform);
			
			// Scaling by up keeps only the y offset and zeroes x and z.
			playerVisual.localPosition = Vector3.Scale(playerVisual.localPosition, Vector3.up); //Reset position
			
			_selfAnimator = playerVisual.GetComponent<Animator>() as Animator;
		}

		protected override void OnGameStateChanged(GameController.State newState)
		{
			base.OnGameStateChanged(newState);
			
			if(newState == GameController.State.Loading)
			{
				RemoveAllStates();
				// Each run starts at the minimum speed.
				speed = GameController.Game.speedRange.min;
				_isJumping = false;
				OnCharacterSelected();
			}
			else if(newState == GameController.State.Ready)
			{
				playerVisual.localEulerAngles = Vector3.zero;
				GameController.Game.npcs.Add(this);
			}
		}

		protected override void OnObstacleHit(Obstacle obstacle)
		{

		}

		protected override void OnPlayerCommand(PlayerController.Command command)
		{

		}
		#endregion
	}
}
