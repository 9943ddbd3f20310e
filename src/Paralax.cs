/*
 * Each frame eases this object toward a point on its own forward axis level with the target,
 * pulled back by offset, at a rate of speed times frame time.
 */
using UnityEngine;

public class Paralax : MonoBehaviour 
{
	public float offset;
	public Transform target;
	public float speed = 1;

	void Start ()
    {
	}
	
	void Update ()
    {
		Vector3 start = target.position;
		Vector3 end = transform.position;

		Vector3 projectionOnPlane = Vector3.Project((start - end), transform.forward);
		Vector3 projectionPoint = end + projectionOnPlane;
		Vector3 targetPosition = projectionPoint - transform.forward * offset;
		transform.position = Vector3.Lerp(transform.position, targetPosition, speed * Time.deltaTime);
	}
}
