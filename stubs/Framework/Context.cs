// Stand-in for the outside dependency-injection framework: the application container (GameApplication) and
// the context base (BaseContext) that makes the binders and binds the framework's signals, models and services.
using System;
using UnityEngine;

namespace TabTale
{
	public interface IGameApplication
	{
	}

	/// <summary>
	/// The application container: made on demand, dropped when the host resets the scene. It holds the
	/// cross-context binder shared by every context and owns an updater object that raises onUpdate each frame.
	/// </summary>
	public class GameApplication : IGameApplication
	{
		private static GameApplication _instance;

		static GameApplication()
		{
			Host.Resetting += () =>
			{
				_instance = null;
				BaseContext.Current = null;
			};
		}

		public static GameApplication Instance
		{
			get
			{
				if (_instance == null)
					_instance = new GameApplication();
				return _instance;
			}
		}

		private readonly InjectionBinder _crossContextBinder = new InjectionBinder();
		internal InjectionBinder CrossContextBinder { get { return _crossContextBinder; } }

		/// <summary>Raised once per frame (services that poll subscribe to it).</summary>
		internal event Action onUpdate;

		internal bool frameworkBound;

		private GameApplication()
		{
			var updater = new GameObject { name = "GameApplication" };
			updater.AddComponent<Updater>().application = this;
		}

		private class Updater : MonoBehaviour
		{
			internal GameApplication application;

			private void Update()
			{
				// An updater left over from a dropped application stays quiet.
				if (application != null && application == _instance && application.onUpdate != null)
					application.onUpdate();
			}
		}
	}

	/// <summary>
	/// A context: its own injection binder (backed by the application's cross-context binder) and command binder.
	/// The constructor binds every framework signal, model and service as a cross-context singleton.
	/// </summary>
	public partial class BaseContext
	{
		/// <summary>The context made last; views register with it. Null after a host reset.</summary>
		public static BaseContext Current { get; internal set; }

		public InjectionBinder injectionBinder { get; private set; }
		protected CommandBinder commandBinder { get; private set; }

		public BaseContext(MonoBehaviour view)
		{
			injectionBinder = new InjectionBinder(GameApplication.Instance.CrossContextBinder);
			commandBinder = new CommandBinder(injectionBinder);
			Current = this;
			// The framework's bindings are shared: a later context of the same application reuses them.
			if (!GameApplication.Instance.frameworkBound)
			{
				GameApplication.Instance.frameworkBound = true;
				BindFrameworkSignals();
				BindFrameworkModels();
				BindFrameworkServices();
			}
		}

		partial void BindFrameworkSignals();
		partial void BindFrameworkModels();    // ModelsBindings.cs
		partial void BindFrameworkServices();  // ServicesBindings.cs

		partial void BindFrameworkSignals()
		{
			injectionBinder.Bind<StartSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<OnDestroySignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<SocialImageReadySignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<TopScoreSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<SocialProgressUpdatedSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<MatchScoreUpdatedSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<MatchEndSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<ModelSyncCompletedSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<TeamStateUpdatedSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<SocialNetworkLoginCompletedSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<SocialServiceAuthenticateSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<RequestInterstitialSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<RewardedAdWillShowSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<RewardedAdResultSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<RequestRewardedAdsSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<TimerLoopCompleteSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<UpdateCurrencySignal>().ToSingleton().CrossContext();
		}
	}
}
