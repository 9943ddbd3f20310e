/*
 * Pre-game screen that, outside tutorials and only when online, shows a loading label while it
 * fetches the top teams. It then fills the five rows in descending score order and stands
 * character models on the top three platforms. The player's character goes on its team's platform
 * if that team is in the top three, and on the fourth platform otherwise. Any held click or back
 * press hides the screen and stops further checks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace TabTale.RunnerCore.OlympicRun
{
	public class PregameLeaderboard : GameView 
	{
		public Transform screen;
		public Transform[] platformPlaces = new Transform[4];
		int layerId;

		public PregameLeaderboardContentItem[] listItems = new PregameLeaderboardContentItem[5];

		public RectTransform loadingLabel;
		public RectTransform panelWrapper;

		[Inject]
		public CharacterService characterService
		{
			get;
			set;
		}

		[Inject]
		public NetworkCheck networkCheck
		{
			get;
			set;
		}

		[Inject]
		public ITeamSyncService teamSyncService
		{
			get;
			set;
		}

		[Inject]
		public TeamStateModel teamStateModel
		{
			get;
			set;
		}

		[Inject]
		public BackButtonManager backButtonManager
		{
			get;
			set;
		}

		protected override void Start()
		{
			base.Start();

			// Returning early here skips the back handler and the fetch, so nothing else in the
			// class runs.
			if(GameController.Game.isTutorial || !networkCheck.HasInternetConnection())
			{
				gameObject.SetActive(false);
				return;
			}

			// Allow Android back button to take you to the previous screen
			backButtonManager.AddBackButtonHandler(onBackButton);
			
			loadingLabel.gameObject.SetActive(true);
			panelWrapper.gameObject.SetActive(false);
			// ShowGlobalLeaderboard runs only once the request completes; until then the loading
			// label stays up.
			teamSyncService.GetTopTeams (true).Done( 
				delegate(List<TeamData> teams) {
		
					ShowGlobalLeaderboard(teams);
				}		
			);
		}

		void Update()
		{
			if(Input.GetMouseButton(0))
			{
				screen.gameObject.SetActive(false);
				// Disabling the component stops Update, so the close runs only once.
				enabled = false;

				// No need to allow any more Android back buttons to be processed
				backButtonManager.RemoveBackButtonHandler(onBackButton);
			}
		}

		public void ShowGlobalLeaderboard(List<TeamData> teams)
		{		
			loadingLabel.gameObject.SetActive(false);
			panelWrapper.gameObject.SetActive(true);
			
			string playerCountryId = teamStateModel.GetState().teamInfo.countryId;

			// Swapping the arguments sorts high to low, so scores of 50 and 80 list 80 first.
			teams.Sort(delegate (TeamData t1, TeamData t2) {
				return  t2.score.CompareTo(t1.score);
			});

			// teams must hold at least as many entries as listItems, five by default, or the
			// indexing fails.
			for(int i = 0; i < listItems.Length; i++)
			{
				TeamData team = teams[i];
				// The team id is read as a two-letter country code and mapped to a flag index; an
				// index of -1 keeps the random flag.
				string alpha3 = FlagMapper.FromAlpha2(team.id).Alpha3;
				int id = FlagMapper.Alpha3ToIndex(alpha3);
				Sprite flag = GameController.Game.flags.GetRandomItem();
				if (id != -1)
				{
					flag = GameController.Game.flags[id];
				}
				listItems[i].SetTo(i, flag, StringExtensions.ToTitle(team.teamInfo.name), teams[i].rankChange, ScoreToLabel(team.score));
				listItems[i].gameObject.SetActive(true);
			}

			GameObject model;

			// Index 3 is the fourth platform, used when the player's team is not in the top three.
			int playerIndex = 3;
			for(int i = 0; i < 3; i++)
			{
				// A matching spot is left empty here and filled by the player's model below.
				if(teamStateModel.PlayerHasATeam() && teams[i].teamInfo.countryId == playerCountryId)
				{
					playerIndex = i;
				}
				else
				{
					model = CreateCharacterModel(characterService.GetRandomCharacterAssetPath());
					model.transform.SetParent(platformPlaces[i]);
					Utility.SetLayer(model.transform, layerId);
					// Uses the model's world y, which SetParent keeps: a world y of 0.4 gives a
					// local height of 0.25.
					model.transform.localPosition = Vector3.up * (model.transform.position.y * 0.75f - 0.05f);
					model.transform.localRotation = Quaternion.Euler(Vector3.up * 180);
					model.transform.localScale = Vector3.one * 0.75f;
				}

			}
			
			model = CreateCharacterModel(characterService.GetPlayerCharacterAssetPath());
			model.transform.SetParent(platformPlaces[playerIndex]);
			Utility.SetLayer(model.transform, layerId);
			model.transform.localPosition = Vector3.up * (model.transform.position.y * 0.75f - 0.05f);
			model.transform.localRotation = Quaternion.Euler(Vector3.up * 180);
			model.transform.localScale = Vector3.one * 0.75f;
		}

		public GameObject CreateCharacterModel (string assetPath) 
		{
			GameObject gameObject;
			// An empty path gives a bare GameObject, so callers can still parent and place it.
			if(!string.IsNullOrEmpty(assetPath))
			{			
				Object prefab = Resources.Load(assetPath);
				// The cast gives null if the loaded asset is not a GameObject.
				gameObject = Instantiate(prefab) as GameObject;
			}
			else
			{
				gameObject = new GameObject();
			}
				
			return gameObject;
		}

		/// <summary>
		/// Abbreviates scores: 9999 stays "9999", 12345 becomes "12.3K" and 2500000 becomes "2.5M",
		/// with the decimal mark following the current culture.
		/// </summary>
		public static string ScoreToLabel(int score)
		{
			string label = string.Empty;

			if(score < 10000)
			{
				label = score.ToString();
			}
			else if(score < 1000000)
			{
				label = (score / 1000.0f).ToString("F1") + "K";
			}
			else
			{
				label = (score / 1000000.0f).ToString("F1") + "M";
			}

			return label;
		}

		// Android back button
		private bool onBackButton()
		{
			// Closes the screen the same way as a click in Update, then returns true.
			screen.gameObject.SetActive(false);
			enabled = false;
			// No need to allow any more Android back buttons to be processed
			backButtonManager.RemoveBackButtonHandler(onBackButton);
			
			return true;
		}
	}
}
