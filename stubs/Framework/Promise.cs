// Stand-in for the outside promise library (RSG promises): a value that arrives later, with Done callbacks.
using System;
using System.Collections.Generic;

namespace RSG
{
	public interface IPromise<T>
	{
		/// <summary>Runs the callback with the value: at once when already resolved, else on Resolve.</summary>
		void Done(Action<T> onResolved);
	}

	internal class Promise<T> : IPromise<T>
	{
		private List<Action<T>> _callbacks = new List<Action<T>>();
		private bool _resolved;
		private T _value;

		public static Promise<T> Resolved(T value)
		{
			var p = new Promise<T>();
			p.Resolve(value);
			return p;
		}

		public void Resolve(T value)
		{
			if (_resolved)
				throw new InvalidOperationException("Promise already resolved");
			_resolved = true;
			_value = value;
			var callbacks = _callbacks;
			_callbacks = null;
			foreach (var callback in callbacks)
				callback(value);
		}

		public void Done(Action<T> onResolved)
		{
			if (onResolved == null)
				return;
			if (_resolved)
				onResolved(_value);
			else
				_callbacks.Add(onResolved);
		}
	}
}
