using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// The moving body of a runner, on a child of it. Its trigger hits are passed to the first
	/// ICollisionListener found on its parents as CollisionDetected(own collider, other).
	/// </summary>
	public class CollisionDetector : MonoBehaviour, ITransformable, ICollidable
	{
		private Transform _selfTransform;
		private Collider _selfCollider;
		private Rigidbody _selfRigidBody;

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

		private void Awake()
		{
			_selfTransform = transform;
			_selfCollider = GetComponent<Collider>();
			_selfRigidBody = GetComponent<Rigidbody>();
		}

		private void OnTriggerEnter(Collider other)
		{
			for (Transform parent = _selfTransform.parent; parent != null; parent = parent.parent)
			{
				foreach (MonoBehaviour behaviour in parent.gameObject.GetComponents<MonoBehaviour>())
				{
					if (behaviour is ICollisionListener)
					{
						((ICollisionListener)behaviour).CollisionDetected(_selfCollider, other);
						return;
					}
				}
			}
		}
	}
}
