// Stand-in for the outside signal framework: Signal, Signal<T>, Signal<T,U> and the framework's own signal types.
using System;
using System.Collections.Generic;

namespace TabTale
{
	/// <summary>
	/// Common part of the signals: the listener list (compared by delegate equality, so a method group
	/// added and later removed as a method group matches) and the command hooks of the command binder.
	/// </summary>
	public abstract class BaseSignal
	{
		private readonly List<Delegate> _listeners = new List<Delegate>();
		private readonly List<Action<object[]>> _commandHooks = new List<Action<object[]>>();

		/// <summary>The payload types, in Dispatch order (used to inject commands by type).</summary>
		internal abstract Type[] ArgTypes { get; }

		private protected void Add(Delegate listener)
		{
			if (listener != null && !_listeners.Contains(listener))
				_listeners.Add(listener);
		}

		private protected void Remove(Delegate listener)
		{
			if (listener != null)
				_listeners.Remove(listener);
		}

		internal void AddCommandHook(Action<object[]> hook)
		{
			_commandHooks.Add(hook);
		}

		/// <summary>
		/// Calls every listener present when the dispatch began and still present when its turn comes,
		/// so listeners may add or remove listeners while it runs; then runs the bound commands.
		/// </summary>
		private protected void Invoke(Action<Delegate> call, object[] args)
		{
			foreach (var listener in _listeners.ToArray())
				if (_listeners.Contains(listener))
					call(listener);
			foreach (var hook in _commandHooks.ToArray())
				hook(args);
		}
	}

	public class Signal : BaseSignal
	{
		internal override Type[] ArgTypes { get { return Type.EmptyTypes; } }
		public void AddListener(Action listener) { Add(listener); }
		public void RemoveListener(Action listener) { Remove(listener); }
		public void Dispatch() { Invoke(l => ((Action)l)(), new object[0]); }
	}

	public class Signal<T> : BaseSignal
	{
		internal override Type[] ArgTypes { get { return new[] { typeof(T) }; } }
		public void AddListener(Action<T> listener) { Add(listener); }
		public void RemoveListener(Action<T> listener) { Remove(listener); }
		public void Dispatch(T arg) { Invoke(l => ((Action<T>)l)(arg), new object[] { arg }); }
	}

	public class Signal<T, U> : BaseSignal
	{
		internal override Type[] ArgTypes { get { return new[] { typeof(T), typeof(U) }; } }
		public void AddListener(Action<T, U> listener) { Add(listener); }
		public void RemoveListener(Action<T, U> listener) { Remove(listener); }
		public void Dispatch(T arg1, U arg2) { Invoke(l => ((Action<T, U>)l)(arg1, arg2), new object[] { arg1, arg2 }); }
	}

	// The framework's signals (bound as cross-context singletons by BaseContext.BindFrameworkSignals).
	public class StartSignal : Signal { }
	public class OnDestroySignal : Signal { }
	/// <summary>The player's profile image is ready (its URL).</summary>
	public class SocialImageReadySignal : Signal<string> { }
	/// <summary>A run beat the stored top score (the new top score).</summary>
	public class TopScoreSignal : Signal<int> { }
	public class SocialProgressUpdatedSignal : Signal { }
	/// <summary>The current run's score changed (the score).</summary>
	public class MatchScoreUpdatedSignal : Signal<int> { }
	/// <summary>A match ended (its final status).</summary>
	public class MatchEndSignal : Signal<MatchStatus> { }
	public class ModelSyncCompletedSignal : Signal { }
	public class TeamStateUpdatedSignal : Signal { }
	/// <summary>The social network sign-in finished (signed in, user id).</summary>
	public class SocialNetworkLoginCompletedSignal : Signal<bool, string> { }
	/// <summary>The platform sign-in (Game Center / Google Play) finished (result, message).</summary>
	public class SocialServiceAuthenticateSignal : Signal<bool, string> { }
	public class RequestInterstitialSignal : Signal { }
	public class RewardedAdWillShowSignal : Signal { }
	/// <summary>A rewarded video ended (watched, the reward it was requested for).</summary>
	public class RewardedAdResultSignal : Signal<bool, GameElementData> { }
	/// <summary>Asks the ads layer to show a rewarded video for this reward.</summary>
	public class RequestRewardedAdsSignal : Signal<GameElementData> { }
	/// <summary>A ticker timer ran out (the timer id).</summary>
	public class TimerLoopCompleteSignal : Signal<string> { }
	/// <summary>The wallet changed (its new state).</summary>
	public class UpdateCurrencySignal : Signal<CurrencyStateData> { }
}
