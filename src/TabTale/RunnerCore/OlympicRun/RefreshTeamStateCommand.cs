namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// After a match, takes the player's team as the team server now reports it into the team
	/// state, then dispatches TeamStateUpdatedSignal. Without a team or an answer nothing changes.
	/// </summary>
	public class RefreshTeamStateCommand : Command
	{
		[Inject]
		public ITeamSyncService teamSyncService { get; set; }

		[Inject]
		public TeamStateModel teamStateModel { get; set; }

		[Inject]
		public TeamStateUpdatedSignal teamStateUpdatedSignal { get; set; }

		public override void Execute()
		{
			if (!teamStateModel.PlayerHasATeam())
			{
				return;
			}
			teamSyncService.GetTeamData(teamStateModel.GetTeamId()).Done(team =>
			{
				TeamStateData state = teamStateModel.GetState();
				state.teamInfo = team.teamInfo;
				teamStateModel.SetState(state);
				teamStateUpdatedSignal.Dispatch();
			});
		}
	}
}
