namespace TabTale.RunnerCore.OlympicRun
{
	/// <summary>
	/// Records the new top score from TopScoreSignal as the player's score in the team state.
	/// </summary>
	public class HandleTopScoreCommand : Command
	{
		[Inject]
		public int topScore { get; set; }

		[Inject]
		public TeamStateModel teamStateModel { get; set; }

		public override void Execute()
		{
			TeamStateData state = teamStateModel.GetState();
			state.score = topScore;
			teamStateModel.SetState(state);
		}
	}
}
