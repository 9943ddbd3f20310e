/*
 * Empty view whose only role is to carry a button reference and provide the initialize and reset
 * hooks that NotificationView calls on content components.
 */
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	public class LeaderboardContentView : GameView, IInitializable, IResetable
	{
		public RectTransform button;

		private void Start ()
		{
		}

		#region IResetable implementation
		public void Reset ()
		{
		}
		#endregion

		#region IInitializable implementation
		public void Init ()
		{
		}
		#endregion
	}
}
