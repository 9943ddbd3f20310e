/*
 * Lets the player switch to the country last received through the countrySelected event. A click
 * does nothing until a country has arrived or when the country matches the current team. Otherwise
 * it joins that team, zeroes the total score, asks the leaderboard for its country tab and logs an
 * analytics event. It also sends a finished game back to loading.
 */
using TabTale.Analytics;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
	[UnityEngine.RequireComponent(typeof(UnityEngine.UI.Button))]
	public class JoinTeamButtonView : GameActor
	{
		[Inject]
		public ITeamSyncService teamSyncService {get; set;}

		[Inject]
		public ProgressStateModel progressStateMode {get; set;}

		[Inject]
		public TeamStateModel teamStateModel {get; set;}

		[Inject]
		public IAnalyticsService analytics {get; set;}

		private Button _button;
		private ISO3166Country _selectedCountry;

		protected override void Start()
		{
			_button = GetComponent<Button>();

			base.Start();
		}

		public override void Subscribe()
		{
			base.Subscribe();
			_button.onClick.AddListener(OnClick);
			EventManager.Events.countrySelected += OnCountrySelected;
		}

		public override void Unsubscribe()
		{
			base.Unsubscribe();
			_button.onClick.RemoveListener(OnClick);
			EventManager.Events.countrySelected -= OnCountrySelected;
		}

		private void OnCountrySelected(ISO3166Country selectedCountry)
		{
			_selectedCountry = selectedCountry;
		}

		private void OnClick()
		{
			if (_selectedCountry != null)
			{
				var currentTeamId = teamStateModel.GetTeamId();
				// Alpha2 codes are compared with the stored team id, so picking the current team
				// again leaves the team and score untouched.
				if (_selectedCountry.Alpha2 != currentTeamId)
				{
					teamSyncService.JoinTeam(_selectedCountry.Alpha2);
					progressStateMode.ResetProgress("TOTAL_SCORE", 0);
					EventManager.Events.requestLeaderboardStateChange(LeaderboardView.State.Country);
					analytics.LogEvent("Change_Team", new System.Collections.Generic.Dictionary<string, object>(), false);
					if(GameController.Game.state == GameController.State.End)
					{
						EventManager.Events.gameStateChangeRequest(GameController.State.Loading);
					}
				}
			}
		}
	}
}
