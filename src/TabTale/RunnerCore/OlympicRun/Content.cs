using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// One end-screen offer that NotificationView places into a stripe.
	/// </summary>
	public class Content : MonoBehaviour
	{
		public enum Type
		{
			PRIZE,
			GIFT,
			LEADERBOARD,
			VIDEO,
			FACEBOOK,
			RATEUS
		}

		public Type type;
		public int weight;

		private Transform _selfTransform;
		public Transform selfTransform
		{
			get { return _selfTransform; }
		}

		public void Init()
		{
			_selfTransform = transform;
		}
	}
}
