/*
 * A pooled obstacle whose look comes from an ObstacleDescription. Compose pulls a visual from the
 * static visuals pool by visualKey, parents it, places the NPC trigger and sizes the box collider
 * to the description's height. TryDestroy hides a non-persistent visual and attaches a pooled
 * effect, and Decompose returns the visual and any effect to their pools. The static pools are
 * filled from Resources by PopulateVisuals and PopulateEffects, keyed by asset name, so visualKey
 * and fxKey must match asset names.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.RunnerCore.OlympicRun
{
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(Collider))]
	public class Obstacle : MonoBehaviour, ITransformable, ICollidable, IIdentifiable, IPoolable<Obstacle>, IComposable<ObstacleDescription> 
	{
		public const string LayerName = "Obstacle";
		public static int Layer = 0;
		public static int LayerMask;
		
		private NpcTrigger _npcTrigger;

		
		/// <summary>
		/// Both dictionaries start null, so they must be created before the Populate methods or
		/// Compose run.
		/// </summary>
		public static Dictionary<string, InstancePool<Transform>> visuals;
		public static Dictionary<string, InstancePool<ParticleSystem>> effects;
		
		public ObstacleDescription description;
		private Transform _visual;
		public ParticleSystem particle;
		
		public void OnSpeedChanged(float speed)
		{
			// Puts the NPC trigger half a jump's travel behind the obstacle at the runner's new speed.
			// For example, speed 10 and jumpDuration 1 give 5 units back. This is Compose's formula,
			// which uses the game speed.
			_npcTrigger.selfTransform.localPosition = Vector3.back * speed * PlayerController.Player.jumpDuration * 0.5f;
		}

		private Transform _selfTransform;
		public Transform selfTransform
		{
			get { return _selfTransform; }
		}
		
		private Collider _selfCollider;		
		public Collider selfCollider
		{
			get { return _selfCollider; }
		}
		
		private Rigidbody _selfRigidBody;		
		public Rigidbody selfRigidBody
		{
			get { return _selfRigidBody; }
		}
		
		private void Awake()
		{			
			_selfTransform = transform;
			_selfCollider = GetComponent<Collider>();
			_selfRigidBody = GetComponent<Rigidbody>();
			// The NpcTrigger is found once here, and Compose and OnSpeedChanged later move it.
			_npcTrigger = GetComponentInChildren<NpcTrigger>();
		}
		
		public void ResetFromPool()
		{
			gameObject.SetActive(true);		
		}
		
		public void Compose(ObstacleDescription description)
		{
			this.description = description;
			
			_visual = visuals[description.visualKey].Obtain();
			_visual.gameObject.SetActive(true);
			_visual.SetParent(_selfTransform);
			// The visual sits 0.03 units above the obstacle's origin.
			_visual.localPosition = new Vector3(0, 0.03f, 0);
			
			_npcTrigger.selfTransform.localPosition = Vector3.back * GameController.Game.speed * PlayerController.Player.jumpDuration * 0.5f;
			
			// The cast needs the Collider to be a BoxCollider; any other collider type yields null
			// here.
			var collider = _selfCollider as BoxCollider;
			collider.size = new Vector3(3, description.obstacleHeight, 2);
			// Centering at half the height keeps the box's bottom on the obstacle origin: a height
			// of 1.2 gives a center of 0.6, so the box spans 0 to 1.2.
			collider.center = Vector3.up * description.obstacleHeight * 0.5f;
		}
		
		public void Decompose()
		{
			visuals[description.visualKey].Free(_visual);
			
			// particle is non-null only after TryDestroy attached an effect, and it is cleared so
			// a later Decompose does not free it twice.
			if(particle != null)
			{
				particle.Stop();
				effects[description.fxKey].Free(particle);
				particle = null;
			}
		}

		public static void PopulateVisuals()
		{
			var visuals = Resources.LoadAll<Transform>("ObstacleVisual/");
			
			foreach (var visual in visuals)
			{
				// Each asset gets a pool created with 3, and a later asset with the same name
				// replaces the earlier pool.
				var pool = new InstancePool<Transform>(visual, 3);
				Obstacle.visuals[visual.name] = pool;
			}
		}
		
		public static void PopulateEffects()
		{
			var visuals = Resources.LoadAll<ParticleSystem>("Effects/");

			foreach (var visual in visuals)
			{
				if (visual == null)
					continue;

				var pool = new InstancePool<ParticleSystem>(visual, 3);
				Obstacle.effects[visual.name] = pool;
			}
		}

		public void HideVisual()
		{	
			_visual.gameObject.SetActive(false);
		}
		
		public void TryDestroy()
		{
			if(!description.persistant)
			{
				HideVisual();
			}
			
			// A null or empty fxKey means no effect is played.
			if(!string.IsNullOrEmpty(description.fxKey))
			{
				particle = effects[description.fxKey].Obtain();
				particle.gameObject.SetActive(true);
				particle.transform.SetParent(_selfTransform);
				particle.transform.localPosition = Vector3.zero;
			}
		}
	}
}
