/*
 * Serializable settings for one kind of obstacle: which visual and effect to pull from the
 * obstacle pools, whether the visual survives a hit, the shake duration and the collider height.
 */
using System;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{		
	[Serializable]
	public class ObstacleDescription 
	{
		public string visualKey;
		public bool persistant;
		
		public string fxKey;
		public float shakeDuration;
		public float obstacleHeight;
		
		public ObstacleDescription () {}
		public ObstacleDescription (ObstacleDescription source)
		{
			visualKey = source.visualKey;
			persistant = source.persistant;
			
			fxKey = source.fxKey;
			shakeDuration = source.shakeDuration;
			obstacleHeight = source.obstacleHeight;
		}
	}
}
