// Stand-in for the outside framework's models: the framework context binds every model and config
// model as a cross-context singleton (called from the BaseContext constructor).
namespace TabTale
{
	public partial class BaseContext
	{
		partial void BindFrameworkModels()
		{
			injectionBinder.Bind<MatchStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<ProgressStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<CurrencyStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<InventoryStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<RewardStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<SocialStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<RelationshipStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<TeamStateModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<ItemConfigModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<IAPConfigModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<RewardConfigModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<RewardItemConfigModel>().ToSingleton().CrossContext();
			injectionBinder.Bind<GeneralParameterConfigModel>().ToSingleton().CrossContext();
		}
	}
}
