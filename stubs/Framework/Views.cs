// Stand-in for the outside dependency-injection framework: the view bases (GameView, MainView) that register
// with the context (injection, OnRegister, AddListeners) and their logger.
using System;
using UnityEngine;

namespace TabTale
{
	/// <summary>The views' logger: prints "[tag] message" to standard output.</summary>
	public class ViewLogger
	{
		public void Log(string tag, string message)
		{
			Console.WriteLine("[" + tag + "] " + message);
		}
	}

	/// <summary>
	/// A MonoBehaviour that registers with BaseContext.Current: from Awake, or from Start when Awake did not
	/// (subclasses that skip base.Awake). Registering injects the [Inject] properties, then calls OnRegister and
	/// AddListeners; OnDestroy calls RemoveListeners.
	/// </summary>
	public class GameView : MonoBehaviour
	{
		private static readonly ViewLogger sharedLogger = new ViewLogger();
		private bool _registered;

		protected ViewLogger logger { get { return sharedLogger; } }
		protected virtual string Tag { get { return GetType().Name; } }

		protected virtual void Awake()
		{
			Register();
		}

		protected virtual void Start()
		{
			Register();
		}

		protected virtual void OnDestroy()
		{
			if (_registered)
			{
				_registered = false;
				RemoveListeners();
			}
		}

		/// <summary>Runs after injection; the place to read the injected members.</summary>
		protected virtual void OnRegister() { }
		/// <summary>Runs after OnRegister: subscribe to signals here.</summary>
		protected virtual void AddListeners() { }
		/// <summary>Runs on destroy: unsubscribe what AddListeners subscribed.</summary>
		protected virtual void RemoveListeners() { }

		private void Register()
		{
			if (_registered)
				return;
			var context = BaseContext.Current;
			if (context == null)
			{
				logger.Log(Tag, "no context to register with");
				return;
			}
			_registered = true;
			context.injectionBinder.Inject(this);
			OnRegister();
			AddListeners();
		}
	}

	/// <summary>The base of the framework's main views (e.g. PlayerInfoView): the same hooks as GameView.</summary>
	public class MainView : GameView { }
}
