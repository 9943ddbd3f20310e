namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// This game's rate-us service, bound over the framework's in GameContext. Nothing calls a
	/// member of it yet.
	/// </summary>
	public class RateUsService : IRateUsService
	{
	}
}
