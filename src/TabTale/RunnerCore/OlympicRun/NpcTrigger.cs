/*
 * Caches its own Transform in Awake and exposes it as selfTransform.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	public class NpcTrigger : MonoBehaviour
	{
		private Transform _selfTransform;
		public Transform selfTransform{get{return _selfTransform;}}
		
		private void Awake()
		{
			_selfTransform = transform;
		}
	}
}
