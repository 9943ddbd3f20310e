// Stand-in for the outside social plugins: the social network (Facebook-like; not signed in, a test
// may sign in a local user with a few friends) and the platform sign-in (Game Center / Google Play;
// answers not signed in). Also the rate-us service interface the game implements.
using System;
using System.IO;
using System.Linq;

namespace TabTale
{
	public interface ISocialNetworkService
	{
		bool IsLoggedIn { get; }
		string UserName { get; }
		string PhotoUrl { get; }
		string UserId { get; }
	}

	/// <summary>Not signed in, until a test calls SignInLocalUser.</summary>
	public class SocialNetworkService : ISocialNetworkService
	{
		// A 1x1 PNG: the profile picture of the local user and friends (there is no network to fetch one).
		const string AvatarPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";
		static readonly string[] FriendNames = { "Alex Runner", "Maya Sprint", "Tom Hurdle" };

		[Inject] internal SocialStateModel socialStateModel { get; set; }
		[Inject] internal RelationshipStateModel relationshipStateModel { get; set; }
		[Inject] internal SocialNetworkLoginCompletedSignal socialNetworkLoginCompletedSignal { get; set; }

		public bool IsLoggedIn { get; private set; }
		public string UserName { get; private set; }
		public string PhotoUrl { get; private set; }
		public string UserId { get; private set; }

		/// <summary>
		/// Test knob: signs in a local user (name, id and a local picture into SocialStateModel), gives them three
		/// friends with pictures and top scores (RelationshipStateModel), then SocialNetworkLoginCompletedSignal(true, userId).
		/// </summary>
		public void SignInLocalUser(string userName, string userId)
		{
			string avatar = Path.Combine(Path.GetTempPath(), "framework-social-avatar.png");
			if (!File.Exists(avatar))
				File.WriteAllBytes(avatar, Convert.FromBase64String(AvatarPng));
			IsLoggedIn = true;
			UserName = userName;
			UserId = userId;
			PhotoUrl = "file://" + avatar;

			SocialStateData state = socialStateModel.GetState();
			state.playerName = userName;
			state.facebookId = userId;
			state.profileImage = new ProfileImageData { value = PhotoUrl };
			socialStateModel.SetState(state);
			relationshipStateModel.SetFriends(FriendNames.Select((name, i) => new RelationshipStateData
			{
				id = userId + "-friend" + (i + 1), name = name, image = PhotoUrl, topScore = 900 - 250 * i
			}));
			socialNetworkLoginCompletedSignal.Dispatch(true, userId);
		}
	}

	public interface ISocialService
	{
		/// <summary>Starts the platform sign-in; SocialServiceAuthenticateSignal reports the result.</summary>
		void Init();
	}

	/// <summary>No platform account here: Init answers SocialServiceAuthenticateSignal(false, "not signed in").</summary>
	internal class SocialService : ISocialService
	{
		[Inject] public SocialServiceAuthenticateSignal socialServiceAuthenticateSignal { get; set; }

		public void Init()
		{
			socialServiceAuthenticateSignal.Dispatch(false, "not signed in");
		}
	}

	/// <summary>The rate-us service; the game supplies RateUsService and binds it.</summary>
	public interface IRateUsService
	{
	}
}
