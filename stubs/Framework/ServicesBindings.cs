// Stand-in for the outside framework's service bindings: the framework context binds every service and
// outside-server stand-in as a cross-context singleton (called from the BaseContext constructor).
// Host/test knobs live on the instances: GetInstance<NetworkCheck>().SetConnection(bool),
// GetInstance<ServerTime>().Skip(TimeSpan), ((RewardedAds)GetInstance<IRewardedAds>()).SetReady(bool),
// ((StoreManager)GetInstance<IStoreManager>()).AnswerNextPurchase(code),
// ((SocialNetworkService)GetInstance<ISocialNetworkService>()).SignInLocalUser(name, id).
using TabTale.Analytics;
using TabTale.Plugins.Ilrd;
using TabTale.Publishing;

namespace TabTale
{
	public partial class BaseContext
	{
		partial void BindFrameworkServices()
		{
			injectionBinder.Bind<ServerTime>().ToSingleton().CrossContext();
			injectionBinder.Bind<NetworkCheck>().ToSingleton().CrossContext();
			injectionBinder.Bind<SoundManager>().ToSingleton().CrossContext();
			injectionBinder.Bind<RemoteImageService>().ToSingleton().CrossContext();
			injectionBinder.Bind<RegionalService>().ToSingleton().CrossContext();
			injectionBinder.Bind<PlayerInfoService>().ToSingleton().CrossContext();
			injectionBinder.Bind<IBackButtonService>().To<BackButtonService>().ToSingleton().CrossContext();
			injectionBinder.Bind<RewardService>().ToSingleton().CrossContext();
			injectionBinder.Bind<TickerService>().ToSingleton().CrossContext();
			injectionBinder.Bind<IAnalyticsService>().To<AnalyticsService>().ToSingleton().CrossContext();
			injectionBinder.Bind<IRewardedAds>().To<RewardedAds>().ToSingleton().CrossContext();
			injectionBinder.Bind<InterstitialAds>().ToSingleton().CrossContext();
			injectionBinder.Bind<IStoreManager>().To<StoreManager>().ToSingleton().CrossContext();
			injectionBinder.Bind<IBillingService>().To<BillingService>().ToSingleton().CrossContext();
			injectionBinder.Bind<ISocialNetworkService>().To<SocialNetworkService>().ToSingleton().CrossContext();
			injectionBinder.Bind<ISocialService>().To<SocialService>().ToSingleton().CrossContext();
			injectionBinder.Bind<ITeamSyncService>().To<TeamSyncService>().ToSingleton().CrossContext();

			// The ads answer signals that nothing else makes them for, so they are made (and listen) now.
			injectionBinder.GetInstance<IRewardedAds>();
			injectionBinder.GetInstance<InterstitialAds>();
		}
	}
}
