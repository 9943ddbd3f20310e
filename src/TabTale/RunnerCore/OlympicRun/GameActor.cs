using System.Collections.Generic;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Injected view for runner logic. Start calls Subscribe and OnDestroy calls Unsubscribe, and
	/// Subscribe unsubscribes first, so a repeated call never attaches a handler twice.
	/// The state list runs once per frame in Update, also while Time.timeScale is 0.
	/// </summary>
	public class GameActor : GameView, ISubscribable
	{
		private List<VoidDelegate> _states = new List<VoidDelegate>();
		private VoidDelegate[] _running = new VoidDelegate[8];
		private bool _isSubscribed;

		public bool isSubscribed
		{
			get { return _isSubscribed; }
		}

		protected override void Start()
		{
			base.Start();
			Subscribe();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (_isSubscribed)
			{
				Unsubscribe();
			}
		}

		public virtual void Subscribe()
		{
			Unsubscribe();
			_isSubscribed = true;
		}

		public virtual void Unsubscribe()
		{
			_isSubscribed = false;
		}

		#region States
		/// <summary>
		/// Adding a method already in the list does nothing.
		/// </summary>
		public void AddState(VoidDelegate state)
		{
			if (!_states.Contains(state))
			{
				_states.Add(state);
			}
		}

		public void RemoveState(VoidDelegate state)
		{
			_states.Remove(state);
		}

		/// <summary>
		/// Replaces every state with this one.
		/// </summary>
		public void SetToState(VoidDelegate state)
		{
			_states.Clear();
			_states.Add(state);
		}

		public void RemoveAllStates()
		{
			_states.Clear();
		}

		/// <summary>
		/// Runs a snapshot of the list: a state removed by an earlier one this frame is skipped, and
		/// a state added this frame first runs next frame.
		/// </summary>
		private void Update()
		{
			int count = _states.Count;
			if (count == 0)
			{
				return;
			}
			if (_running.Length < count)
			{
				_running = new VoidDelegate[count * 2];
			}
			_states.CopyTo(_running);
			for (int i = 0; i < count; i++)
			{
				VoidDelegate state = _running[i];
				_running[i] = null;
				if (_states.Contains(state))
				{
					state();
				}
			}
		}
		#endregion
	}
}
