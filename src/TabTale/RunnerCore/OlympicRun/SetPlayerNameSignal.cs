namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Carries the player's new name; GameContext maps it to SetPlayerNameCommand.
	/// </summary>
	public class SetPlayerNameSignal : Signal<string>
	{
	}
}
