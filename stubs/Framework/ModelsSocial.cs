// Stand-in for the outside framework's social and team models: the player's social profile,
// friends' shared state, the player's team, and the team data classes the team server uses.
// Each model keeps its state as a small JSON string in PlayerPrefs, so it survives a restart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TabTale
{
	public class ProfileImageData
	{
		/// <summary>The picture's URL; empty when there is none.</summary>
		public string value = string.Empty;
	}

	public class SocialStateData
	{
		public string playerName = "Player";
		public string facebookId = string.Empty;
		public ProfileImageData profileImage = new ProfileImageData();
	}

	/// <summary>The player's name, profile picture and social-network id.</summary>
	public class SocialStateModel
	{
		const string Key = "TabTale.SocialState";
		SocialStateData _state;

		[Inject] internal SocialProgressUpdatedSignal socialProgressUpdatedSignal { get; set; }
		[Inject] internal SocialImageReadySignal socialImageReadySignal { get; set; }

		SocialStateData State { get { return _state ?? (_state = ModelStore.Load(Key, () => new SocialStateData())); } }

		public string GetPlayerName() { return State.playerName; }

		public ProfileImageData GetProfileImage() { return ModelStore.Copy(State.profileImage); }

		/// <summary>A copy; change it through SetState.</summary>
		public SocialStateData GetState() { return ModelStore.Copy(State); }

		public void SetPlayerName(string name)
		{
			State.playerName = name;
			ModelStore.Save(Key, State);
			socialProgressUpdatedSignal.Dispatch();
		}

		/// <summary>Used by the social stand-in on sign-in: SocialProgressUpdatedSignal, and SocialImageReadySignal(url) for a new picture.</summary>
		internal void SetState(SocialStateData state)
		{
			string oldImage = State.profileImage.value;
			_state = ModelStore.Copy(state);
			if (_state.profileImage == null)
				_state.profileImage = new ProfileImageData();
			ModelStore.Save(Key, _state);
			socialProgressUpdatedSignal.Dispatch();
			if (!string.IsNullOrEmpty(_state.profileImage.value) && _state.profileImage.value != oldImage)
				socialImageReadySignal.Dispatch(_state.profileImage.value);
		}
	}

	/// <summary>A friend's shared state.</summary>
	public class RelationshipStateData
	{
		public string id;
		public string name;
		public string image;
		public int topScore;
	}

	/// <summary>The player's friends, filled by the social stand-in.</summary>
	public class RelationshipStateModel
	{
		const string Key = "TabTale.RelationshipState";
		List<RelationshipStateData> _state;

		List<RelationshipStateData> State
		{
			get { return _state ?? (_state = ModelStore.Load(Key, () => new List<RelationshipStateData>())); }
		}

		/// <summary>A copy of every friend's state.</summary>
		public List<RelationshipStateData> GetAllSharedState() { return ModelStore.Copy(State); }

		public string GetFriendImage(string id) { RelationshipStateData f = Find(id); return f != null ? f.image : null; }

		public string GetFriendName(string id) { RelationshipStateData f = Find(id); return f != null ? f.name : null; }

		public int GetFriendTopScore(string id) { RelationshipStateData f = Find(id); return f != null ? f.topScore : 0; }

		/// <summary>Replaces the friends list (the social stand-in calls it on sign-in).</summary>
		internal void SetFriends(IEnumerable<RelationshipStateData> friends)
		{
			_state = ModelStore.Copy(friends.ToList());
			ModelStore.Save(Key, _state);
		}

		RelationshipStateData Find(string id) { return State.FirstOrDefault(x => x.id == id); }
	}

	[Serializable]
	public class TeamInfo
	{
		public string name = string.Empty;
		/// <summary>ISO 3166 alpha-2, e.g. "US".</summary>
		public string countryId = string.Empty;
		public int fansCount;
	}

	/// <summary>A team (a country) as the team server reports it.</summary>
	public class TeamData
	{
		/// <summary>ISO 3166 alpha-2, e.g. "US".</summary>
		public string id;
		public int score;
		public int rankChange;
		public TeamInfo teamInfo = new TeamInfo();
	}

	/// <summary>A player's state in a team: the player's id, name, picture and score, and the team.</summary>
	public class TeamStateData
	{
		public string id;
		public string playerName;
		public string playerImage;
		public int score;
		public TeamInfo teamInfo = new TeamInfo();
	}

	/// <summary>The player's own team state; teamInfo.countryId is the team id (empty: no team).</summary>
	public class TeamStateModel
	{
		const string Key = "TabTale.TeamState";
		TeamStateData _state;

		TeamStateData State { get { return _state ?? (_state = ModelStore.Load(Key, () => new TeamStateData())); } }

		public bool PlayerHasATeam() { return !string.IsNullOrEmpty(GetTeamId()); }

		public string GetTeamId() { return State.teamInfo != null ? State.teamInfo.countryId : null; }

		public string GetTeamCountry() { return GetTeamId(); }

		/// <summary>A copy (never null, teamInfo never null); change it through SetState.</summary>
		public TeamStateData GetState() { return ModelStore.Copy(State); }

		/// <summary>Stores a copy. Signals are left to the caller (the team server dispatches TeamStateUpdatedSignal).</summary>
		public void SetState(TeamStateData state)
		{
			_state = ModelStore.Copy(state);
			if (_state.teamInfo == null)
				_state.teamInfo = new TeamInfo();
			ModelStore.Save(Key, _state);
		}
	}
}
