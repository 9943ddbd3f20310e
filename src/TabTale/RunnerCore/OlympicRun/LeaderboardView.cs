/*
 * Builds a scrollable leaderboard with three tabs: global team ranking, top players of the
 * player's team, and social friends. Setting state tears down the current rows and stops any
 * running row-building coroutine. When online, it shows a loading label and starts that tab's
 * fetch. Rows are pooled PlayerInfoView instances kept in _activePlayerViews. Async results check
 * _state when they arrive, so a late reply cannot overwrite another tab. Toggles drive the state
 * through OnValueChanged, and team changes, social logins and external refresh requests all feed
 * back into it.
 */
using System.Collections;
using System.Collections.Generic;

using TabTale.Analytics;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace TabTale.RunnerCore.OlympicRun
{
	public class LeaderboardView : GameActor
	{
		public enum State
		{
			None,
			Global,
			Country,
			Friends
		}
	
		[Inject]
		public RelationshipStateModel relationshipStateModel { get; set; }

		[Inject]
		public RemoteImageService remoteImageService { get; set; }

		[Inject]
		public ISocialNetworkService socialNetworkService {get; set;}

		[Inject]
		public SocialNetworkLoginCompletedSignal socialLoginCompletedSignal {get; set;}

		[Inject]
		public ProgressStateModel progressStateModel {get; set;}

		[Inject]
		public SocialStateModel socialStateModel {get; set;}

		[Inject]
		public TeamStateUpdatedSignal teamStateUpdatedSignal {get; set;}

		[Inject]
		public RegionalService regionalService {get; set;}

		[Inject]
		public ITeamSyncService teamSyncService { get; set; }

		[Inject]
		public TeamStateModel teamStateModel { get; set; }

		[Inject]
		public IAnalyticsService analytics { get; set; }

		[Inject]
		public PlayerInfoService playerInfoService {get; set;}

		[Inject]
		public NetworkCheck networkCheck {get; set;}

		/// <summary>
		/// Current tab; async callbacks also read it to discard replies meant for a tab the user
		/// has left.
		/// </summary>
		private	State _state;
		/// <summary>
		/// Pooled rows currently shown; ClearAll hands each one back to _pool before the list is
		/// emptied.
		/// </summary>
		private List<PlayerInfoView> _activePlayerViews = new List<PlayerInfoView>(30);
		private InstancePool<PlayerInfoView> _pool;

		public PlayerInfoView playerInfoViewPrefab;
		public RectTransform content;
		public ScrollRect scrollView;
		private Text _label;
		private Button _facebookButton;

		public Toggle globalToggle;
		public Toggle countryToggle;
		public Toggle friendsToggle;
		
		public Sprite gold;
		public Sprite silver;
		public Sprite bronze;
		public Sprite player;
		public Sprite other;
		public Sprite avatar;
		
		/// <summary>
		/// Setting any value, even the current one, rebuilds the tab from scratch. StopCoroutine by
		/// name works here because both coroutines are started with their string names. When
		/// offline, only the offline label is shown, but the state still changes.
		/// </summary>
		public State state
		{
			get { return _state; }
			set
			{
				ClearAll();
				StopCoroutine("ShowCountryCoro");
				StopCoroutine("CollectFriendsData");
				if (networkCheck.HasInternetConnection())
				{
					switch (value)
					{
						case State.Global:
						{
							ShowLoadingLabel();
							// _state is set before the request so that ShowGlobalLeaderboard
							// accepts the reply; if the tab changes first, the reply is dropped
							// there.
							_state = value;
							teamSyncService.GetTopTeams(false).Done((teams) =>
							{	
								ShowGlobalLeaderboard(teams);
							});
						}
							break;
						
						case State.Country:
						{
							ShowLoadingLabel();
							_state = value;
							ShowCountryLeaderboard();
						}
							break;
						
						// The friends case leaves _state unchanged until the assignment after the
						// switch; CollectFriendsData does not read it.
						case State.Friends:
							if (socialNetworkService.IsLoggedIn)
							{
								ShowLoadingLabel();
								ShowFriendsLeaderboard();
							}
							else
							{
								// When not logged in, only a login button is placed in the content
								// area and no rows are built.
								ShowFacebookButton();
							}
							break;
							
						default:
							break;
					}
				}
				else
				{
					ShowNoInternetLabel();
				}
				
				_state = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			_pool = new InstancePool<PlayerInfoView>(playerInfoViewPrefab);
		}

		protected override void Start()
		{
			base.Start();
		}
		
		protected override void OnRegister()
		{
			base.OnRegister();
			SetCountryToggleLabel();
			// Builds the initial tab from whichever toggle is on at registration.
			OnValueChanged(true);
		}
		
		/// <summary>
		/// Turns on the toggle that matches the current state, then rebuilds from the toggles, so
		/// the shown tab and the selected toggle agree.
		/// </summary>
		public void RefreshCurrentState()
		{
			switch (state)
			{
				case State.None:
					break;
				case State.Global:
					globalToggle.isOn = true;
					break;
						
				case State.Country:
					countryToggle.isOn = true;
					break;
						
				case State.Friends:
					friendsToggle.isOn = true;
					break;
					
				default:
					break;
			}
			OnValueChanged(true);
		}

		/// <summary>
		/// Forces the global tab: turning the global toggle off and on selects it, and
		/// OnValueChanged then rebuilds it whatever the toggle events did.
		/// </summary>
		public void HackRefresh()
		{
			globalToggle.isOn = false;
			globalToggle.isOn = true;
			OnValueChanged(true);
			analytics.LogEvent("Leaderboard", new System.Collections.Generic.Dictionary<string, object>(), false);
		}
		
		private void SetCountryToggleLabel()
		{
			var label = countryToggle.GetComponentInChildren<Text>();
			// With a team, the label shows its country's three-letter code; otherwise it waits for
			// the regional country name and shows that country's code.
			if (teamStateModel.PlayerHasATeam())
			{
				label.text = FlagMapper.FromAlpha2(teamStateModel.GetTeamCountry()).Alpha3;
			}
			else
			{
				regionalService.GetCountryName(true).Done((name) =>
				{
					label.text = FlagMapper.FromName(name).Alpha3;
				});
			}
		}

		private void ShowLoadingLabel()
		{
			_label = (Text)Instantiate(Resources.Load<Text>("UI/LabelLoading"));
			_label.rectTransform.SetParent(content);
			_label.transform.localScale = Vector3.one;
			_label.transform.localPosition = Vector3.zero;
			_label.transform.localRotation = Quaternion.identity;
		}

		private void ShowNoInternetLabel()
		{
			_label = (Text)Instantiate(Resources.Load<Text>("UI/LabelOffline"));
			_label.rectTransform.SetParent(content);
			_label.transform.localScale = Vector3.one;
			_label.transform.localPosition = Vector3.zero;
			_label.transform.localRotation = Quaternion.identity;
		}
		
		private void ShowFacebookButton()
		{
			_facebookButton = (Button)Instantiate(Resources.Load<Button>("UI/LeaderboardFacebookLoginButton"));
			_facebookButton.transform.SetParent(content);
			_facebookButton.transform.localScale = Vector3.one;
			_facebookButton.transform.localPosition = Vector3.zero;
			_facebookButton.transform.localRotation = Quaternion.identity;
		}
		
		private void ClearAll()
		{
			// Returns every active row to the pool, then empties content, which is also where the
			// Show helpers put their label or button.
			for (int i = 0, size = _activePlayerViews.Count; i < size; i++)
			{
				var playerInfoView = _activePlayerViews[i];
				_pool.Free(playerInfoView);
			}
			content.RemoveAllChildren();
			_activePlayerViews.Clear();
		}

		public void OnValueChanged(bool value)
		{
			// Calls with false are ignored. Otherwise the first toggle that is on, checked in
			// global, country, friends order, picks the state, and None is used when no toggle is
			// on.
			if (value)
			{
				if (globalToggle.isOn)
				{
					state = State.Global;
				}
				else if (countryToggle.isOn)
				{
					state = State.Country;
				}
				else if (friendsToggle.isOn)
				{
					state = State.Friends;
				}
				else
				{
					state = State.None;
				}
			}
		}
		
		protected override void AddListeners()
		{
			base.AddListeners();
			teamStateUpdatedSignal.AddListener(SetCountryToggleLabel);
			socialLoginCompletedSignal.AddListener(OnSocialLoginCompleted);
			EventManager.Events.requestLeaderboardStateChange += OnRequestLeaderboardChange;
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			teamStateUpdatedSignal.RemoveListener(SetCountryToggleLabel);
			socialLoginCompletedSignal.RemoveListener(OnSocialLoginCompleted);
			EventManager.Events.requestLeaderboardStateChange -= OnRequestLeaderboardChange;
		}

		/// <summary>
		/// The requested state is not used; every request ends on the global tab through
		/// HackRefresh.
		/// </summary>
		private void OnRequestLeaderboardChange(State requestedState)
		{
			HackRefresh();
		}
		
		/// <summary>
		/// Below 10000 the full number is shown, and from ten thousand and from one million a
		/// one-decimal K or M form is used. Example: 9999 gives "9999", 12500 gives "12.5K" and
		/// 2500000 gives "2.5M".
		/// </summary>
		public static string ScoreToLabel(int score)
		{
			var result = string.Empty;

			if (score < 10000)
			{
				result = score.ToString(); ;
			}
			else if (score < 1000000)
			{
				result = (score / 1000f).ToString("F1") + "K";
			}
			else
			{
				result = (score / 1000000f).ToString("F1") + "M";
			}

			return result;
		}

		public void ShowGlobalLeaderboard(List<TeamData> teams)
		{
			// Drops a reply that arrives after the user has left the global tab.
			if (_state != State.Global)
			{
				return;
			}
			ClearAll();
			// Sorts the caller's list in place, highest score first.
			teams.Sort((t1, t2) => t2.score.CompareTo(t1.score)); 
			for (var i = 0; i < teams.Count; i++)
			{
				var team = teams[i];
				var view = _pool.Obtain();
				_activePlayerViews.Add(view);
				
				view.transform.SetParent(content);
				view.transform.localPosition = Vector3.zero;
				view.transform.localScale = Vector3.one;
				view.transform.localRotation = Quaternion.identity;
				view.gameObject.SetActive(true);

				// The first three places get the gold, silver and bronze panels; all other places
				// get the plain panel.
				if (i == 0)
				{
					view.panel.sprite = gold;
				}
				else if (i == 1)
				{
					view.panel.sprite = silver;
				}
				else if (i == 2)
				{
					view.panel.sprite = bronze;
				}
				else
				{
					view.panel.sprite = other;
				}
				
				view.name.text = team.teamInfo.name.ToTitle();
				view.score.text = ScoreToLabel(team.score);
				var alpha3 = FlagMapper.FromAlpha2(team.id).Alpha3;
				var flagIndex = FlagMapper.Alpha3ToIndex(alpha3);
				// A random flag is set first and is replaced only when the team code maps to a
				// flag index; -1 means no match.
				view.icon.sprite = GameController.Game.flags.GetRandomItem(); //If by any chance something unexpected occurs...
				if (flagIndex != -1)
				{
					view.icon.sprite = GameController.Game.flags[flagIndex];
				}
				// Place numbers are zero-padded to three digits, so index 0 becomes "001.".
				view.place.text = (i + 1).ToString("D3") + ".";
				view.name.text = team.teamInfo.name.ToTitle();
				view.type.text = "m";
			}
		}

		/// <summary>
		/// After a social login, the player's name and photo are copied into team state and the
		/// board is reset to the global tab.
		/// </summary>
		private void OnSocialLoginCompleted(bool isLoggedIn, string userId)
		{
			GetNameAndImageFromSocial();
			HackRefresh();
		}

		private void GetNameAndImageFromSocial()
		{
			var teamState = teamStateModel.GetState();
			teamState.playerName = socialNetworkService.UserName;
			teamState.playerImage = socialNetworkService.PhotoUrl;
			teamStateModel.SetState(teamState);
		}
		
		public void ShowFriendsLeaderboard()
		{
			_cachedFriendIds.Clear();

			// _cachedFriendIds is cleared and refilled on each call, then handed to the coroutine
			// by name so that the state setter can stop it.
			var friendsState = relationshipStateModel.GetAllSharedState();
			foreach (var state in friendsState)
			{
				_cachedFriendIds.Add(state.id);
			}
			StartCoroutine("CollectFriendsData", _cachedFriendIds);
		}

		private List<string> _cachedFriendIds = new List<string>();
		
		/// <summary>
		/// The player's own row is added first; friends whose photo fails to load keep the default avatar.
		/// </summary>
		IEnumerator CollectFriendsData(List<string> ids)
		{
			// Rows are only collected here. They are sorted and placed under content in one pass
			// at the end, after each photo download has been awaited in turn.
			ClearAll();

			int playerScore = progressStateModel.GetTopScore();

			// Without a social login no rows are added, and the empty list is sorted and shown.
			if (socialNetworkService.IsLoggedIn)
			{
				string playerName = socialStateModel.GetPlayerName();
				string playerPhotoUrl = socialStateModel.GetProfileImage().value;
				Texture2D tex = null;
				
				if (!string.IsNullOrEmpty(playerPhotoUrl))
				{
					var www = remoteImageService.getCachedWWW(playerPhotoUrl);
					yield return www;
					tex = www.texture;
				}
				
				var leaderboardElement = _pool.Obtain();
				leaderboardElement.gameObject.SetActive(true);
				leaderboardElement.panel.sprite = other;
				leaderboardElement.icon.sprite = avatar;
				if (tex != null)
				{
					leaderboardElement.icon.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
				}
				// The player's own row has an empty id, while friend rows carry their friend id.
				leaderboardElement.id = string.Empty;
				leaderboardElement.name.text = playerName;
				leaderboardElement.scoreValue = playerScore;
				leaderboardElement.score.text = ScoreToLabel(playerScore);
				leaderboardElement.type.text = "m";
				// The player panel overrides the plain panel set above and marks this row as the
				// player's own.
				leaderboardElement.panel.sprite = player;
				
				_activePlayerViews.Add(leaderboardElement);

				for (int i = 0; i < ids.Count; i++)
				{
					var photoUrl = relationshipStateModel.GetFriendImage(ids[i]);
					var name = relationshipStateModel.GetFriendName(ids[i]);
					var score = relationshipStateModel.GetFriendTopScore(ids[i]);
					Texture2D tex2 = null;

					if (!string.IsNullOrEmpty(photoUrl))
					{
						var www = remoteImageService.getCachedWWW(photoUrl);
						yield return www;
						tex2 = www.texture;
					}
					
					var view = _pool.Obtain();
					view.gameObject.SetActive(true);
					view.panel.sprite = other;
					view.icon.sprite = avatar;
					if (tex2 != null)
					{
						view.icon.sprite = Sprite.Create(tex2, new Rect(0, 0, tex2.width, tex2.height), new Vector2(0.5f, 0.5f));
					}
					view.id = ids[i];
					view.name.text = name;
					view.score.text = ScoreToLabel(score);
					view.scoreValue = score;
					view.type.text = "m";
					_activePlayerViews.Add(view);
				}
			}
			
			// Highest scoreValue first; equal scores compare as equal, so this comparison does not
			// fix their order.
			_activePlayerViews.Sort((PlayerInfoView x, PlayerInfoView y) => 
			{
				if (x.scoreValue < y.scoreValue)
					return 1;
				else if (x.scoreValue > y.scoreValue)
					return -1;
				else
					return 0;
			});
			
			PopulateScrollView();
			yield return 1;
		}
		
		public void ShowCountryLeaderboard()
		{
			teamSyncService.GetTeamTopPlayers().Done((topPlayers) =>
			{
				// A late answer is dropped if the user has left the tab.
				if (_state == State.Country)
				{
					StartCoroutine("ShowCountryCoro", topPlayers);
				}
			});
		}

		public IEnumerator ShowCountryCoro(List<TeamStateData> players)
		{
			// The numeric player id picks out the player's own row among the team's top players.
			var playerId = playerInfoService.NumericalPlayerId;
			ClearAll();

			for (int i = 0; i < players.Count; i++)
			{
				var photoUrl = players[i].playerImage;
				var name = players[i].playerName;
				var score = players[i].score;
				Texture2D tex2 = null;

				if (!string.IsNullOrEmpty(photoUrl))
				{
					var www = remoteImageService.getCachedWWW(photoUrl);
					yield return www;
					tex2 = www.texture;
				}
				var leaderboardElement = _pool.Obtain();
				leaderboardElement.gameObject.SetActive(true);
				leaderboardElement.panel.sprite = other;
				leaderboardElement.icon.sprite = avatar;
				if (tex2 != null)
				{
					leaderboardElement.icon.sprite =
						Sprite.Create(tex2, new Rect(0, 0, tex2.width, tex2.height), new Vector2(0.5f, 0.5f));
				}
				// Every country row gets the id "0"; the player's own row is found by comparing
				// the data ids, not by this field.
				leaderboardElement.id = "0";
				leaderboardElement.name.text = name;
				leaderboardElement.score.text = ScoreToLabel(score);
				leaderboardElement.scoreValue = score;
				leaderboardElement.type.text = "m";
				// The player's own row gets the player panel, and "(me) " is put before the name
				// when the player is not logged in to the social network.
				if (players[i].id == playerId)
				{
					leaderboardElement.panel.sprite = player;
					if (!socialNetworkService.IsLoggedIn)
					{
						leaderboardElement.name.text = "(me) " + leaderboardElement.name.text;
					}
				}
				_activePlayerViews.Add(leaderboardElement);
			}

			// Same highest-first ordering as the friends tab.
			_activePlayerViews.Sort((PlayerInfoView x, PlayerInfoView y) => 
			{
				if (x.scoreValue < y.scoreValue)
					return 1;
				else if (x.scoreValue > y.scoreValue)
					return -1;
				else
					return 0;
			});

			PopulateScrollView();
		}

		/// <summary>
		/// Parents the rows under content in list order. SetAsLastSibling makes the child order
		/// follow the sorted list, and places are numbered 001., 002. and so on.
		/// </summary>
		private void PopulateScrollView()
		{
			for (int i = 0; i < _activePlayerViews.Count; i++)
			{
				var player = _activePlayerViews[i];
				player.transform.SetParent(content);
				player.transform.localEulerAngles = Vector3.zero;
				player.transform.localPosition = Vector3.zero;
				player.transform.localScale = Vector3.one;
				player.transform.SetAsLastSibling();
				player.place.text = (i + 1).ToString("D3") + ".";
			}
		}
	}
}
