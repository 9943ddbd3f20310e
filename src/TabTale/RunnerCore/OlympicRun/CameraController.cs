/*
 * Drives the gameplay camera rig. It follows the player, changes orthographic zoom with game
 * speed, shakes on quakes and obstacle hits, and plays a particle effect on a perfect jump.
 * Follow, Zoom and Shake are state callbacks added with AddState and dropped with RemoveState.
 * Zoom and Shake advance by the frame's delta time and remove themselves when their timer reaches
 * zero. Shake only writes _offset, which Follow adds to the position, so shaking shows only while
 * Follow is active. Speed-driven zoom is hooked up from the Playing state until the End state.
 */
using UnityEngine;
using TabTale.RunnerCore.OlympicRun;
using System;

namespace TabTale.RunnerCore.OlympicRun
{
    public class CameraController : GameActor
	{

		/// <summary>
		/// Bounds applied to every zoom target after scaling.
		/// </summary>
		public Range zoomRange;
		public float zoomDuration = 1f;
		/// <summary>
		/// Converts speed to orthographic size. For example, speed 9 gives 6.03, which is then
		/// clamped to zoomRange.
		/// </summary>
		public float zoomToSpeedRation = .67f;

		private float _shakeDuration;
		private float _shakeTimer;
		private float _startSize;
		private float _targetSize;
		private float _zoomTimer;
		private ParticleSystem perfect;
		private Transform _selfTransform;
		private Vector3 _startPosition;
		private Camera _camera;
		private Transform _target;
		/// <summary>
		/// Added by Follow. It is zero except while a shake is running.
		/// </summary>
		private Vector3 _offset = Vector3.zero;

		public Transform selfTransform
		{
			get
			{
				return _selfTransform;
			}
		}

		public override void Subscribe ()
		{
			
			base.Subscribe();
			EventManager.Events.gameStateChanged += new GameStateDelegat(OnGameStateChanged);
			EventManager.Events.playerJumped += new JumpDelegate(OnPlayerJumped);
			EventManager.Events.quake += new FloatDelegat(OnQuake);
			EventManager.Events.obstacleHit += new ObstacleDelegate(OnObstacleHit);


		}

		public override void Unsubscribe ()
		{

			base.Unsubscribe();

			// Unsubscribing with a new delegate works because delegate equality compares target
			// and method.
			EventManager.Events.gameStateChanged -= new GameStateDelegat(OnGameStateChanged);
			EventManager.Events.playerJumped -= new JumpDelegate(OnPlayerJumped);
			EventManager.Events.quake -= new FloatDelegat(OnQuake);
			EventManager.Events.obstacleHit -= new ObstacleDelegate(OnObstacleHit);

		}

		protected override void Start ()
		{

			_selfTransform = transform;
			_camera = GetComponentInChildren<Camera>();
			// The rig's starting world position becomes a fixed offset from the player that Follow
			// adds each call.
			_startPosition = _selfTransform.position;
			// PlayerController.Player must already exist when Start runs.
			_target = PlayerController.Player.selfTransform;

			perfect = GetComponentInChildren<ParticleSystem>();

			base.Start();

		}

		private void OnGameStateChanged(GameController.State state)
		{

			switch (state)
			{
				
				case GameController.State.Ready:
				
					// The average is also multiplied by zoomToSpeedRation inside ZoomTo before
					// clamping.
					ZoomTo(zoomRange.avarege);
					_target = PlayerController.Player.selfTransform;
					Follow();
					
					break;

				case GameController.State.Count:
				break;

				case GameController.State.Playing:
				
					EventManager.Events.speedChanged += new FloatDelegat(OnSpeedChanged);			

					// Applies the current speed at once rather than waiting for the next
					// speedChanged event.
					OnSpeedChanged(GameController.Game.speed);
					AddState(Follow);

					break;

				case GameController.State.Paused:
				break;

				case GameController.State.End:
				
					EventManager.Events.speedChanged -= new FloatDelegat(OnSpeedChanged);

					RemoveState(Follow);

					break;
				
				default:
				break;

			}

		}

		private void OnQuake(float duration)
		{

			// Zero or negative durations start no shake.
			if (duration <= 0f){
				return;
			}

			EnterShakeState(duration);

		}

		private void OnObstacleHit(Obstacle obstacle)
		{

			if (obstacle.description.shakeDuration > 0f){

				EnterShakeState(obstacle.description.shakeDuration);

			}
			
		}		
		
		private void EnterShakeState(float duration){
			
			_shakeDuration = duration;
			_shakeTimer = duration;

			AddState(Shake);
			
		}

		private void Shake(){
			
			_shakeTimer -= Time.deltaTime;
			
			if (_shakeTimer < 0f){
				_shakeTimer = 0f;
			}
			
			// The radius is the remaining time times 4, so the shake fades out linearly. With 0.5
			// s left, the offset lies on a sphere of radius 2, in a new random direction on each
			// call.
			_offset = SphericShake(_shakeTimer * 4f);
			
			if (_shakeTimer <= 0f){
				
				// Clears the displacement so the camera settles exactly on its follow position.
				_offset = Vector3.zero;
				
				RemoveState(Shake);
				
			}
			
		}
		
		private void OnSpeedChanged(float speed)
		{

			ZoomTo(speed);

		}

		private void ZoomTo(float targetSize)
		{

			// Starting from the current size lets a new zoom blend from wherever an earlier one
			// stopped.
			_startSize = _camera.orthographicSize;

			// For example, with zoomRange 5 to 8 and ratio 0.67, speed 15 gives 10.05, which
			// clamps to 8.
			_targetSize = Mathf.Clamp(targetSize * zoomToSpeedRation, zoomRange.min, zoomRange.max);

			_zoomTimer = zoomDuration;

			AddState(Zoom);

		}

		private void Zoom()
		{

			_zoomTimer -= Time.smoothDeltaTime;
			
			if (_zoomTimer < 0f){
				_zoomTimer = 0f;
			}

			// Normalized progress from 0 to 1. With zoomDuration 1 and 0.25 s left, t is 0.75.
			float t = 1f - _zoomTimer / zoomDuration;

			_camera.orthographicSize = Mathf.Lerp(_startSize, _targetSize, t);

			if (_zoomTimer <= 0f){

				RemoveState(Zoom);

			}

		}

		private void Follow(){
			
			_selfTransform.position = _target.transform.position + _startPosition + _offset;
			
		}

        private void OnPlayerJumped(GameController.JumpResult result)
        {
            if (perfect != null && result == GameController.JumpResult.Perfect)
            {
                perfect.Play();
            }
        }

		/// <summary>
		/// Samples Perlin noise at the current time on two axes and remaps each sample to roughly
		/// [-magnitude, magnitude] for x and y. The z component stays 0.
		/// </summary>
		public static Vector3 PerlinShake(float magnitude = 1f, float speed = 1f)
		{
			
			return new Vector3((Mathf.PerlinNoise(Time.time + Time.deltaTime * speed, 1f) - 0.5f) * 2f * magnitude, (Mathf.PerlinNoise(1f , Time.time + Time.deltaTime * speed) - 0.5f) * 2f * magnitude, 0f);
			
		}
		
		/// <summary>
		/// Same as PerlinShake, but it uses unscaled time, so it keeps moving when Time.timeScale
		/// is 0.
		/// </summary>
		public static Vector3 UnscaledPerlinShake(float magnitude = 1f, float speed = 1)
		{
			
			return new Vector3((Mathf.PerlinNoise(Time.unscaledTime + Time.unscaledDeltaTime * speed, 1f) - 0.5f) * 2f * magnitude, (Mathf.PerlinNoise(1f , Time.unscaledTime + Time.unscaledDeltaTime * speed) - 0.5f) * 2f * magnitude, 0f);
			
		}
		
		/// <summary>
		/// A random point on the surface of a sphere with the given radius.
		/// </summary>
		public static Vector3 SphericShake(float radius)
		{
			
			return UnityEngine.Random.onUnitSphere * radius;
			
		}
    }
}
