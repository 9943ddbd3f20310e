/*
 * Builds the game's injection context. The constructor stores GameApplication.Instance and then
 * calls StartStrange, which binds the lifecycle signals, the services, the signal-to-command
 * mappings and the team commands, in that order. Most services and the player-name signal are
 * bound as cross-context singletons, so other contexts share the same instances.
 */
using UnityEngine;
using TabTale.RunnerCore.OlympicRun;

namespace TabTale
{
    public class GameContext : BaseContext
    {
        /// <summary>
        /// Holds GameApplication.Instance, taken when the context is constructed.
        /// </summary>
        private IGameApplication _container;
        public GameContext(MonoBehaviour view) : base(view)
        {
            _container = GameApplication.Instance;
            StartStrange();
        }

        public void StartStrange() {
            BindLifecycle();
            BindConfigModels();
            BindServices();
            BindSignals();
            BindTeams();
        }
        
        void BindLifecycle() {
            injectionBinder.Bind<StartSignal>().ToSingleton();
            injectionBinder.Bind<OnDestroySignal>().ToSingleton();
        }
        
        void BindConfigModels() {
        }
        
        void BindServices() {
            injectionBinder.Bind<CharacterService>().ToSingleton().CrossContext();
            injectionBinder.Bind<TabTale.RunnerCore.OlympicRun.PrizeCharacterService>().ToSingleton().CrossContext();
            injectionBinder.Bind<TabTale.RunnerCore.OlympicRun.GiftService>().ToSingleton().CrossContext();
            // ReBind replaces any binding that already exists for the interface. Later injections
            // of IRateUsService get this RateUsService singleton.
            injectionBinder.ReBind<IRateUsService>().To<RateUsService>().ToSingleton().CrossContext();
            injectionBinder.ReBind<TabTale.Analytics.IAnalyticsService>().To<TabTale.Analytics.AnalyticsService>().ToSingleton().CrossContext();
            injectionBinder.Bind<BackButtonManager>().ToSingleton().CrossContext();
        }

        void BindSignals() { 
            injectionBinder.Bind<TabTale.RunnerCore.OlympicRun.SetPlayerNameSignal>().ToSingleton().CrossContext();
            // Dispatching SetPlayerNameSignal runs SetPlayerNameCommand. The cross-context
            // injection binding above makes every context receive the same signal instance.
            commandBinder.Bind<TabTale.RunnerCore.OlympicRun.SetPlayerNameSignal> ().To<SetPlayerNameCommand> ();

            // Removes any existing cross-context binding before binding again, so exactly one new
            // singleton of this signal is shared across contexts.
            injectionBinder.CrossContextBinder.Unbind<RewardedAdResultSignal>();
            injectionBinder.CrossContextBinder.Bind<RewardedAdResultSignal>().ToSingleton().CrossContext();
        }

        /// <summary>
        /// A match ending runs RefreshTeamStateCommand, and a top score runs HandleTopScoreCommand.
        /// </summary>
        void BindTeams() { 
            commandBinder.Bind<MatchEndSignal>().To<RefreshTeamStateCommand>();
            commandBinder.Bind<TopScoreSignal>().To<HandleTopScoreCommand>();

        }
    }
}
