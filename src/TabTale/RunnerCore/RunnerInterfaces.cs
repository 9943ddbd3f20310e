using UnityEngine;

namespace TabTale.RunnerCore
{
	// Component roles of the runner objects. Each self* member returns the component cached by
	// the implementer.
	public interface ITransformable
	{
		Transform selfTransform { get; }
	}

	public interface ICollidable
	{
		Collider selfCollider { get; }
		Rigidbody selfRigidBody { get; }
	}

	/// <summary>
	/// Objects that pools and lookups key by name.
	/// </summary>
	public interface IIdentifiable
	{
		string name { get; }
	}

	/// <summary>
	/// Called on an object just taken from its InstancePool.
	/// </summary>
	public interface IPoolable<T>
	{
		void ResetFromPool();
	}

	/// <summary>
	/// Built from a description, and taken apart before it goes back to its pool.
	/// </summary>
	public interface IComposable<T>
	{
		void Compose(T description);
		void Decompose();
	}

	public interface IAnimated
	{
		Animator selfAnimator { get; }
	}

	/// <summary>
	/// Receives the trigger hits of a child CollisionDetector.
	/// </summary>
	public interface ICollisionListener
	{
		void CollisionDetected(Collider detector, Collider other);
	}

	public interface IRenderable2D
	{
		SpriteRenderer selfRenderer2D { get; }
	}

	/// <summary>
	/// EventManager handlers are attached by Subscribe and detached by Unsubscribe.
	/// </summary>
	public interface ISubscribable
	{
		void Subscribe();
		void Unsubscribe();
		bool isSubscribed { get; }
	}

	public interface IResetable
	{
		void Reset();
	}

	public interface IInitializable
	{
		void Init();
	}

	public interface IRefreshable
	{
		void Refresh();
	}

	/// <summary>
	/// Handlers for TTouchKit's drag gesture events.
	/// </summary>
	public interface ITouchKitDraggable
	{
		void OnDragStart(Vector3 currentPos);
		void OnDrag(Vector3 currentPos, Vector3 previousPos);
		void OnDragEnd(Vector3 currentPos, Vector3 prevPos, float duration);
	}
}
