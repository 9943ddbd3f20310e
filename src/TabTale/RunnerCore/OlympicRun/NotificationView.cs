/*
 * Shows the end-of-run notification panel: a set of Content offers placed into animated stripes.
 * Start initializes contents and stripes, collects the content components that can be reset or
 * initialized, hides everything, and subscribes to game state and prize events. When a run ends or
 * a prize is collected, GenerateContent picks the offer types. DisplayNotification then resets the
 * content, moves the chosen items into stripes, starts their animations and schedules a save.
 * Entering loading hides the panel.
 */
using System.Collections;

namespace TabTale.RunnerCore.OlympicRun
{
	using System.Collections.Generic;
	using System.Linq;

	using TabTale.Analytics;
	using TabTale.Publishing;

	using UnityEngine;

	public class NotificationView : GameActor 
	{
		[Inject]
		public NetworkCheck networkCheck {get; set;}

		[Inject]
		public IRewardedAds rewardedAds { get; set; }

		[Inject]
		public ISocialNetworkService socialNetworkService {get; set;}

		[Inject]
		public SocialStateModel socialStateModel {get; set;}

		[Inject]
		public CurrencyStateModel currencyStateModel {get; set;}

		[Inject]
		public PrizeCharacterService prizeCharacterService {get; set;}

		[Inject]
		public GiftService giftService {get; set;}

		[Inject]
		public GeneralParameterConfigModel generalParameterConfigModel {get; set;}

		public RectTransform notificationCanvas;

		public Content[] content = new Content[0];
		public Stripe[] stripes = new Stripe[0];

		private const string firstPlayId = "FirstPlaySession";

		/// <summary>
		/// Components on content objects that implement IResetable; filled in Start and reset
		/// before each display.
		/// </summary>
		private IResetable[] resetableContent = new IResetable[0];

		private void Start()
		{
			var length = content.Length;
			for (int i = 0; i < length; ++i)
			{
				content[i].Init();
			}
			
			length = stripes.Length;
			for (int i = 0; i < length; ++i)
			{
				stripes[i].Init();
			}

			// Each content object's MonoBehaviours are scanned. IInitializable ones, such as
			// LeaderboardContentView, are initialized here, and the object is then deactivated.
			MonoBehaviour[] monoBehaviours;
			var resetables = new List<IResetable>();
			for (int i = 0; i < content.Length; ++i)
			{
				monoBehaviours = content[i].gameObject.GetComponents<MonoBehaviour>();
				for (int j = 0; j < monoBehaviours.Length; j++)
				{
					if (monoBehaviours[j] is IResetable)
					{
						resetables.Add((IResetable)monoBehaviours[j]);
					}
					if (monoBehaviours[j] is IInitializable)
					{
						((IInitializable)monoBehaviours[j]).Init();
					}
				}
				content[i].gameObject.SetActive(false);
			}

			resetableContent = resetables.ToArray();

			Hide();

			EventManager.Events.gameStateChanged += OnGameStateChanged;
			EventManager.Events.prizeCollected += OnPrizeCollected;
		}

		public void OnGameStateChanged(GameController.State state)
		{
			if(state == GameController.State.End)
			{
				DisplayNotification(GenerateContent(), 0.4f);
			} else if(state == GameController.State.Loading)
			{
				Hide();
			}
		}

		public void OnPrizeCollected()
		{
			DisplayNotification(GenerateContent(), 0.4f);
		}

		private void Update()
		{

		}

		public void DisplayNotification(Content[] whichContent, float startDelay)
		{
			var length = resetableContent.Length;
			for(int i = 0; i < length; ++i)
			{
				resetableContent[i].Reset();
			}
			
			// Every content item is first moved back under notificationCanvas and hidden, so items
			// shown last time leave their stripes.
			length = content.Length;
			for(int i = 0; i < length; ++i)
			{
				content[i].selfTransform.SetParent(notificationCanvas);
				content[i].gameObject.SetActive(false);
			}

			length = stripes.Length;
			// Only as many offers as there are stripes are shown; extra offers are dropped and
			// spare stripes are hidden.
			var contentLength = Mathf.Clamp(whichContent.Length, 0, stripes.Length);
			for(int i = 0; i < length; ++i)
			{
				if (i < contentLength)
				{
					whichContent[i].gameObject.SetActive(true);
					whichContent[i].selfTransform.SetParent(stripes[i].transform);
					whichContent[i].selfTransform.localPosition = Vector3.zero;
					stripes[i].gameObject.SetActive(true);
					// Each stripe plays for 0.7 with a start offset of 0.25 per index, so three
					// stripes start at 0, 0.25 and 0.5.
					stripes[i].Play(0.7f, i*0.25f);
				} else
				{
					stripes[i].gameObject.SetActive(false);
				}
			}
			// The save waits until the last stripe has started, plus 0.8. Three offers give
			// 2*0.25+0.8 = 1.3, and zero offers clamp to 0.8.
			RoutineManager.Core.startRoutineAsap(DelaySave(Mathf.Clamp((float)contentLength-1, 0, contentLength)*0.25f + 0.8f));
		}

		/// <summary>
		/// Yields the delay value to RoutineManager, then saves the game.
		/// </summary>
		private IEnumerable DelaySave(float amount)
		{
			yield return amount;
			GameController.Game.Save();
		}

		public void Hide()
		{
			for(int i = 0; i < content.Length; ++i)
			{
				content[i].gameObject.SetActive(false);
			}
			
			for(int i = 0; i < stripes.Length; ++i)
			{
				stripes[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A prize is always offered; then a gift, the leaderboard, and one of video, social login or
		/// rating. The offers are shown by ascending weight.
		/// </summary>
		public Content[] GenerateContent()
		{
			var notifyContent = new List<Content>();
			var contentTypes = new List<Content.Type>();

			// Range(0, 100) gives 0 to 99, so when no gift is available a roll of 40 or less adds
			// a gift 41 times in 100.
			var randomRoll = UnityEngine.Random.Range(0, 100);

			contentTypes.Add(Content.Type.PRIZE);

			if (giftService.GiftAvailable())
			{
				contentTypes.Add(Content.Type.GIFT);
			} 
			else if (randomRoll <= 40)
			{
				contentTypes.Add(Content.Type.GIFT);
			} 
			else if (!GameController.Game.isTutorial)
			{
				contentTypes.Add(Content.Type.LEADERBOARD);
			}

			// During the tutorial the leaderboard is always added. The flag is cleared here, so
			// later calls treat the game as past the tutorial.
			if (GameController.Game.isTutorial)
			{
				contentTypes.Add(Content.Type.LEADERBOARD);
				GameController.Game.isTutorial = false;
			}

//		Is video ad available?
			if(rewardedAds.IsAdReady())
			{
				// With an ad ready, a video is offered 71 times in 100. Otherwise a player who is
				// not logged in and verified gets a login offer 71 times in 100 and the rating
				// offer the rest of the time, and verified players get the rating offer.
				if(UnityEngine.Random.Range(0, 100) <= 70)
				{
					contentTypes.Add(Content.Type.VIDEO);
				} 
				else if(!IsLoggedInAndVerified())
				{
					if(UnityEngine.Random.Range(0, 100) <= 70)
					{
						contentTypes.Add(Content.Type.FACEBOOK);
					}
					else
					{
						contentTypes.Add(Content.Type.RATEUS);
					}
				} 
				else
				{
					contentTypes.Add(Content.Type.RATEUS);
				}
			} 
			else
			{
				contentTypes.Add(Content.Type.RATEUS);
			}

			// For each chosen type, the first content item of that type is taken; types with no
			// matching item are skipped.
			for(int i = 0; i < contentTypes.Count; ++i)
			{
				for(int j = 0; j < content.Length; ++j)
				{
					if(contentTypes[i] == content[j].type)
					{
						notifyContent.Add(content[j]);
						break;
					}
				}
			}

			notifyContent = notifyContent.OrderBy((x) => x.weight).ToList();
			return notifyContent.ToArray();
		}

		private bool IsLoggedInAndVerified()
		{
			// Verified means the current social login's user id matches the facebookId stored in
			// social state.
			return socialNetworkService.IsLoggedIn  &&  socialStateModel.GetState().facebookId == socialNetworkService.UserId;
		}

		private bool CanPurchasePrize()
		{
			return prizeCharacterService.CanBuyAnotherCharacter();
		}
	}
}
