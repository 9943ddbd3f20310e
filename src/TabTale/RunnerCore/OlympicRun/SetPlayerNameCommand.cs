namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Stores the name from SetPlayerNameSignal in the social profile and in the team state, the
	/// name the team server shows for the player.
	/// </summary>
	public class SetPlayerNameCommand : Command
	{
		[Inject]
		public string playerName { get; set; }

		[Inject]
		public SocialStateModel socialStateModel { get; set; }

		[Inject]
		public TeamStateModel teamStateModel { get; set; }

		public override void Execute()
		{
			TeamStateData state = teamStateModel.GetState();
			state.playerName = playerName;
			teamStateModel.SetState(state);
			socialStateModel.SetPlayerName(playerName);
		}
	}
}
