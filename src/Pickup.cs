/*
 * Marks a collectible by its required components and caches its transform, collider and rigidbody
 * in Awake; ResetFromPool reactivates the object when a pool hands it out again.
 */
using UnityEngine;
using TabTale.RunnerCore;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class Pickup : MonoBehaviour, ITransformable, ICollidable, IIdentifiable, IPoolable<Pickup> 
{
	public const string LayerName = "Pickup";
	/// <summary>
	/// Layer and LayerMask start at 0 here; PlayerController compares a collider's layer against
	/// Layer to detect coins.
	/// </summary>
	public static int Layer;
	public static int LayerMask;
	
	private Transform _visual;
	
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

		// Awake expects at least one child, since GetChild(0) throws on a childless transform.
		_visual = _selfTransform.GetChild(0);
	}
	
	public void ResetFromPool()
	{
		gameObject.SetActive(true);		
	}
}
