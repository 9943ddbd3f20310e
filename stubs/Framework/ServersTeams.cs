// Stand-in for the outside team and leaderboard server: in-process, teams seeded from Data/Teams.json;
// the player's TOTAL_SCORE progress adds to the score of the team they are in. Answers on the next
// frame while online, as a network would; offline, a request gets no answer.
using System;
using System.Collections.Generic;
using System.Linq;
using RSG;

namespace TabTale
{
	public interface ITeamSyncService
	{
		/// <summary>Every team, in no particular order.</summary>
		IPromise<List<TeamData>> GetTopTeams(bool refresh);
		/// <summary>The players of the player's team (the player included), highest score first.</summary>
		IPromise<List<TeamStateData>> GetTeamTopPlayers();
		IPromise<TeamData> GetTeamData(string teamId);
		/// <summary>Joins a team by ISO alpha-2 code ("": the team of this machine's region); answers the player's new state.</summary>
		IPromise<TeamStateData> JoinTeam(string teamId);
	}

	internal class TeamSyncService : ITeamSyncService
	{
		const string ScoreKey = "TOTAL_SCORE";
		static readonly string[] PlayerNames = { "Ana", "Ben", "Chen", "Dana", "Eli", "Fatima", "Goran", "Hana", "Ivo", "Jules" };
		List<TeamData> _teams;

		[Inject] public TeamStateModel teamStateModel { get; set; }
		[Inject] public ProgressStateModel progressStateModel { get; set; }
		[Inject] public SocialStateModel socialStateModel { get; set; }
		[Inject] public PlayerInfoService playerInfoService { get; set; }
		[Inject] public NetworkCheck networkCheck { get; set; }
		[Inject] public TeamStateUpdatedSignal teamStateUpdatedSignal { get; set; }

		public IPromise<List<TeamData>> GetTopTeams(bool refresh)
		{
			return Answer(() => Teams.Select(Report).ToList());
		}

		public IPromise<TeamData> GetTeamData(string teamId)
		{
			return Answer(() => Report(Team(teamId)));
		}

		public IPromise<List<TeamStateData>> GetTeamTopPlayers()
		{
			return Answer(() =>
			{
				var players = new List<TeamStateData>();
				if (!teamStateModel.PlayerHasATeam())
					return players;
				TeamData team = Team(teamStateModel.GetTeamId());
				var rng = new Random(team.id.Aggregate(17, (h, c) => h * 31 + c));
				for (int i = 0; i < 4; i++)
					players.Add(new TeamStateData
					{
						id = rng.Next(100000000, int.MaxValue).ToString(), playerName = PlayerNames[rng.Next(PlayerNames.Length)],
						playerImage = string.Empty, score = rng.Next(team.score / 40 + 1, team.score / 8 + 2), teamInfo = Copy(team.teamInfo)
					});
				players.Add(PlayerState(team));
				return players.OrderByDescending(x => x.score).ToList();
			});
		}

		public IPromise<TeamStateData> JoinTeam(string teamId)
		{
			return Answer(() =>
			{
				TeamStateData state = PlayerState(Team(teamId));
				teamStateModel.SetState(state);
				teamStateUpdatedSignal.Dispatch();
				return teamStateModel.GetState();
			});
		}

		IPromise<T> Answer<T>(Func<T> answer)
		{
			var promise = new Promise<T>();
			if (!networkCheck.HasInternetConnection())
				return promise;
			Action reply = null;
			reply = () =>
			{
				GameApplication.Instance.onUpdate -= reply;
				promise.Resolve(answer());
			};
			GameApplication.Instance.onUpdate += reply;
			return promise;
		}

		List<TeamData> Teams
		{
			get { return _teams ?? (_teams = TeamSeed.Load()); }
		}

		/// <summary>The team with that id ("": this machine's region); a country the seed lacks gets a new empty team.</summary>
		TeamData Team(string teamId)
		{
			string id = (string.IsNullOrEmpty(teamId) ? RegionalService.RegionAlpha2() : teamId).ToUpperInvariant();
			TeamData team = Teams.FirstOrDefault(x => x.id == id);
			if (team == null)
			{
				team = new TeamData { id = id, teamInfo = new TeamInfo { name = RegionalService.EnglishName(id), countryId = id } };
				Teams.Add(team);
			}
			return team;
		}

		int PlayerScore()
		{
			ProgressData progress = progressStateModel.GetProgress(ScoreKey);
			return progress != null ? progress.value : 0;
		}

		/// <summary>A copy of the team, its score including the player's while they are in it.</summary>
		TeamData Report(TeamData team)
		{
			bool players = teamStateModel.GetTeamId() == team.id;
			return new TeamData { id = team.id, rankChange = team.rankChange, teamInfo = Copy(team.teamInfo), score = team.score + (players ? PlayerScore() : 0) };
		}

		/// <summary>The player's state as a member of team (name from the team state, else the social profile).</summary>
		TeamStateData PlayerState(TeamData team)
		{
			TeamStateData state = teamStateModel.GetState();
			state.id = playerInfoService.NumericalPlayerId;
			if (string.IsNullOrEmpty(state.playerName))
				state.playerName = socialStateModel.GetPlayerName();
			state.score = PlayerScore();
			state.teamInfo = Copy(team.teamInfo);
			return state;
		}

		static TeamInfo Copy(TeamInfo info)
		{
			return new TeamInfo { name = info.name, countryId = info.countryId, fansCount = info.fansCount };
		}
	}
}
