// The rules the jobs rest on: jump judgement and speed limits, places, the end request's logs, the interstitial
// after a rewarded video, the end-screen offers, the leaderboard tabs offline, track rows, the tutorial's end,
// NPC speed and the purchase answers.
using System.Collections.Generic;
using System.Linq;
using TabTale;
using TabTale.Plugins.Ilrd;
using TabTale.Publishing;
using TabTale.RunnerCore.OlympicRun;
using UnityEngine.UI;
using Xunit;
using JumpResult = TabTale.RunnerCore.OlympicRun.GameController.JumpResult;
using State = TabTale.RunnerCore.OlympicRun.GameController.State;

namespace Tests
{
	public class RuleTests : SceneTest
	{
		[Theory]
		[InlineData(12f, 0.55f, JumpResult.Perfect, 12.5f, "PERFECT!")]
		[InlineData(12f, 1.15f, JumpResult.Ok, 12f, "OK!")]
		[InlineData(12f, 1.3f, JumpResult.TooSoon, 11.5f, "TOO SOON!")]
		[InlineData(12f, -1.3f, JumpResult.TooLate, 11.5f, "TOO LATE!")]
		[InlineData(16f, 0f, JumpResult.Perfect, 16f, "PERFECT!")]    // speed stays in speedRange
		[InlineData(10f, 3f, JumpResult.TooSoon, 10f, "TOO SOON!")]
		public void Jump_JudgedAgainstHalfAJumpAheadWithWindowsScaledBySpeed(float speed, float error, JumpResult result, float after, string message)
		{
			Start();
			s.Game.speed = speed;
			var judged = new List<JumpResult>();
			EventManager.Events.playerJumped += r => judged.Add(r);
			EventManager.Events.playerJumpedRequest(s.Player.jumpDuration * speed * 0.5f + error);
			Assert.Equal(new[] { result }, judged);
			Assert.Equal(after, s.Game.speed);
			Assert.Equal(message, Message);
		}

		[Theory]
		[InlineData(FinishPlace.First, MatchStatus.Won)]
		[InlineData(FinishPlace.Second, MatchStatus.Lost)]
		public void RaceFinished_OnlyFirstPlaceWins(FinishPlace place, MatchStatus status)
		{
			Start();
			Go();
			Run("frames 30");
			EventManager.Events.raceFinished(place);
			Assert.Equal(State.End, s.Game.state);
			Assert.Equal(status == MatchStatus.Lost, Printed.Contains("Sound: play LoseMusic"));
			Run("frames 100");   // the end screen saves the match
			Assert.Equal(status, Get<MatchStateModel>().MatchStatus);
		}

		[Theory]
		[InlineData(0f, 0, 1, 0)]
		[InlineData(1234f, 600, 246, 499)]
		[InlineData(20000f, 7, 2500, 7)]
		public void EndRequest_LogsScoreInStepsOfFiveAndCappedCoinsButCreditsThemAll(float distance, int coins, int score, int logged)
		{
			Start();
			Go();
			s.Game.runCurrency = coins;
			s.Game.distance = distance;
			EventManager.Events.gameStateChangeRequest(State.End);
			Assert.Contains("Analytics: Run_Score {score=" + score + "}", Printed);
			Assert.Contains("Analytics: Run_Coins {coins=" + logged + "}", Printed);
			Assert.Equal(coins, Wallet);
			Assert.Equal(0, s.Game.runCurrency);
			Assert.Equal(State.End, s.Game.state);
		}

		[Fact]
		public void Interstitial_SkippedOnceAfterARewardedVideo()
		{
			Start();
			EndWithVideoOffer();
			Run("click Video");
			Assert.Contains("Ads: rewarded video watched", Printed);
			int mark = Printed.Length;
			Run("click Restart", "frames 160");
			Assert.Equal(State.Ready, s.Game.state);
			Assert.DoesNotContain("Ads: interstitial requested", Since(mark));
			Go();
			Crash();
			mark = Printed.Length;
			Run("click Restart");
			Assert.Contains("Ads: interstitial requested", Since(mark));
		}

		[Fact]
		public void Notifications_OffersFollowGiftTutorialAdAndLogin()
		{
			Start();
			s.Game.isTutorial = false;
			var ads = (RewardedAds)Get<IRewardedAds>();
			string[] Draw() { return Enumerable.Range(0, 200).Select(i => string.Join(" ", s.Notifications.GenerateContent().Select(x => x.type))).ToArray(); }

			// A gift ready, an ad ready, not signed in: prize, gift, then video, Facebook or rate-us.
			Assert.Equal(new[] { "PRIZE GIFT FACEBOOK", "PRIZE GIFT RATEUS", "PRIZE GIFT VIDEO" }, Draw().Distinct().OrderBy(x => x));
			ads.SetReady(false);
			Assert.Equal(new[] { "PRIZE GIFT RATEUS" }, Draw().Distinct());

			// The gift taken: a gift offer about two times in five, else the leaderboard.
			Get<RewardService>().CollectReward("gifts");
			var draws = Draw();
			Assert.Equal(new[] { "PRIZE GIFT RATEUS", "PRIZE LEADERBOARD RATEUS" }, draws.Distinct().OrderBy(x => x));
			Assert.InRange(draws.Count(x => x.Contains("GIFT")), 50, 115);

			// In the tutorial the leaderboard comes third, once, and the tutorial ends.
			s.Game.isTutorial = true;
			Assert.EndsWith(" LEADERBOARD RATEUS", string.Join(" ", s.Notifications.GenerateContent().Select(x => x.type)));
			Assert.False(s.Game.isTutorial);

			// Signed in with the stored id: no Facebook offer.
			ads.SetReady(true);
			((SocialNetworkService)Get<ISocialNetworkService>()).SignInLocalUser("Maya", "42");
			draws = Draw();
			Assert.DoesNotContain(draws, x => x.Contains("FACEBOOK"));
			Assert.Contains(draws, x => x.EndsWith("VIDEO"));
			Assert.Contains(draws, x => x.EndsWith("RATEUS"));

			// The offers are shown by ascending weight: the prize, given the highest, comes last.
			s.Notifications.content.Single(x => x.type == Content.Type.PRIZE).weight = 9;
			Assert.Equal(Content.Type.PRIZE, s.Notifications.GenerateContent().Last().type);
		}

		[Fact]
		public void LeaderboardTabs_OfflineLabelKeepsTheTabAndLateAnswersAreDropped()
		{
			Start();
			Run("click Leaderboard", "frames 3", "net off", "toggle Country", "frames 3");
			string[] Labels() { return s.Leaderboard.content.Cast<UnityEngine.Transform>().Select(t => t.GetComponent<Text>()).Where(t => t != null).Select(t => t.text).ToArray(); }
			Assert.Empty(Rows());
			Assert.Equal(new[] { "NO INTERNET CONNECTION" }, Labels());
			Run("toggle Friends", "frames 3");
			Assert.Equal(new[] { "NO INTERNET CONNECTION" }, Labels());
			Assert.Null(s.Leaderboard.content.GetComponentInChildren<Button>());

			Run("net on");
			s.Leaderboard.RefreshCurrentState();   // the tab chosen offline
			Run("frames 3");
			Assert.NotNull(s.Leaderboard.content.GetComponentInChildren<Button>());

			// The global or country answer arrives after the friends tab was chosen: it is dropped.
			foreach (var tab in new[] { "Global", "Country" })
			{
				Run("toggle " + tab, "toggle Friends", "frames 3");
				Assert.Empty(Rows());
				Assert.NotNull(s.Leaderboard.content.GetComponentInChildren<Button>());
			}

			// Friends still loading their pictures when the global tab is chosen: no friend joins it.
			((SocialNetworkService)Get<ISocialNetworkService>()).SignInLocalUser("Maya", "42");
			Run("toggle Friends", "frames 1", "toggle Global", "frames 8");
			Assert.Equal(Answer(Get<ITeamSyncService>().GetTopTeams(false)).Count, Rows().Length);
			Assert.DoesNotContain(Rows(), r => r.name.text == "Tom Hurdle");
		}

		[Fact]
		public void Track_RowsByDistanceAndQuickPairsPastTheEasyArea()
		{
			Start();
			string Kind(float z)
			{
				var kinds = TrackParts("Obstacle").Where(t => t.position.z == z).Select(t => t.GetComponent<Obstacle>().description.visualKey).ToArray();
				Assert.Equal(5, kinds.Length);
				return kinds.Distinct().Single();
			}
			Assert.Equal(new[] { 40f, 40f, 40f }, new[] { 60f, 100f, 150f }.Select(z => s.Track.SpawnObstaclesAtDistance(z)));
			Assert.Equal(new[] { "Hurdle", "Pool", "HighHurdle" }, new[] { 60f, 100f, 150f }.Select(Kind));
			Assert.InRange(s.Track.SpawnObstaclesAtDistance(250f), s.Game.hurdleRange.min, s.Game.hurdleRange.max);
			Assert.Equal(5, TrackParts("Obstacle").Count(t => t.position.z == 250f));
			s.Game.hurdleRange = new Range(10f, 12f);   // short gaps become a quick pair, then a long gap
			Assert.Equal(new[] { 3f, 50f, 3f }, new[] { 300f, 303f, 353f }.Select(z => s.Track.SpawnObstaclesAtDistance(z)));
		}

		[Fact]
		public void Tutorial_EndsPastTheEasyArea()
		{
			Start();
			s.Game.easyArea = 30f;
			Go();
			Until(() => Z > 28f);
			Assert.True(s.Game.isTutorial);
			Until(() => Z > 31f);
			Assert.False(s.Game.isTutorial);
			Assert.Equal(State.Playing, s.Game.state);
		}

		[Fact]
		public void NpcRunner_AlwaysFasterAfterAJumpWithFullPerfectChance()
		{
			Start();
			foreach (var npc in s.Npcs) npc.perfectChance = 100;
			Run("click Play");
			Until(() => s.Npcs.All(n => n.transform.position.z > 95f), 1200);
			Assert.All(s.Npcs, n => Assert.Equal(11f, n.speed));   // two rows: 10 + 2 x 0.5
		}

		[Theory]
		[InlineData(PurchaseIAPResultCode.Success)]
		[InlineData(PurchaseIAPResultCode.Cancelled)]
		[InlineData(PurchaseIAPResultCode.Failed)]
		public void UnlockButton_PurchaseAnswer(PurchaseIAPResultCode answer)
		{
			Start();
			Run("click Characters", "frames 80");
			Drag(150);
			Drag(150);
			Assert.Equal("Hurdler", s.Unlock.characterNameText.text);
			((StoreManager)Get<IStoreManager>()).AnswerNextPurchase(answer);
			Run("click Unlock", "frames 100");
			var item = Get<InventoryStateModel>().GetItem("Runner3");
			// Success: owned, in use, the screen closes. Cancelled: nothing. Failed: the failure panel.
			Assert.Equal(answer == PurchaseIAPResultCode.Success, item != null && item.inUse);
			Assert.Equal(answer != PurchaseIAPResultCode.Success, s.Characters.screen.gameObject.activeSelf);
			Assert.Equal(answer == PurchaseIAPResultCode.Failed, s.Unlock.NoInternetPanel.gameObject.activeSelf);
			Run("click Characters", "frames 80");   // reopened, the owned characters keep their index order
			Assert.Equal(new[] { 0, 1, 2, 3, 4 }, s.Characters.charactersData.Select(x => x.itemConfigData.index));
		}
	}
}
