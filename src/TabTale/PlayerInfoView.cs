/*
 * Shows the player's top score, name and profile picture in UI elements. On registration it fills
 * all three from the progress, match and social models. Social-progress and match-score signals
 * recompute the score and name, while the top-score signal writes its value straight to the score
 * text. The picture is loaded in a coroutine through the remote image service, and the social
 * model's URL is preferred over the one the image-ready signal passes.
 */
using UnityEngine;
using UnityEngine.UI;
namespace TabTale
{
    public class PlayerInfoView : MainView 
    {
        public Text topScore;
        public Text playerName;
        public Image profileImage;

        [Inject]
        public ProgressStateModel progressStateModel{get;set;}

        [Inject]
        public SocialStateModel socialStateModel{get;set;}

        [Inject]
        public MatchStateModel matchStateModel{get;set;}

        [Inject]
        public RemoteImageService remoteImageService{get;set;}
        
        [Inject]
        public SocialImageReadySignal socialImageReadySignal{get;set;}
        
        [Inject]
        public TopScoreSignal topScoreSignal{get;set;}

        [Inject]
        public SocialProgressUpdatedSignal socialProgressUpdatedSignal{get;set;}

        [Inject]
        public MatchScoreUpdatedSignal matchScoreUpdatedSignal{get;set;}
        
        protected override void OnRegister()
        {
            base.OnRegister();
            DisplayPlayerInfo();
        }

        protected override void AddListeners()
        {
            // Each listener added here is removed in RemoveListeners with the same method, so the
            // two lists must change together.
            socialImageReadySignal.AddListener(AttemptDisplayPlayerImage);
            topScoreSignal.AddListener(OnTopScore);
            socialProgressUpdatedSignal.AddListener(OnSocialProgressUpdated);
            matchScoreUpdatedSignal.AddListener(OnMatchScoreUpdated);
        }

        protected override void RemoveListeners()
        {
            socialImageReadySignal.RemoveListener(AttemptDisplayPlayerImage);
            topScoreSignal.RemoveListener(OnTopScore);
            socialProgressUpdatedSignal.RemoveListener(OnSocialProgressUpdated);
            matchScoreUpdatedSignal.RemoveListener(OnMatchScoreUpdated);
        }

        private void OnTopScore(int score)
        {
            // Writes the signal's value as is, without comparing it to the stored or match score.
            topScore.text = score.ToString();
        }

        private void OnSocialProgressUpdated()
        {
            UpdatePlayerInfo();
        }

        private void OnMatchScoreUpdated(int score)
        {
            UpdatePlayerInfo();
        }

        protected virtual void DisplayPlayerInfo()
        {
            UpdatePlayerInfo();
            // An empty fallback means only the social model's URL can load a picture at
            // registration.
            AttemptDisplayPlayerImage(string.Empty);
        }

        private void UpdatePlayerInfo()
        {
            // Shows the larger of the saved top score and the current match score; e.g. 120 saved
            // and 150 in the match gives "150".
            int topScoreNum = Mathf.Max(progressStateModel.GetTopScore(), matchStateModel.Player.score);
            topScore.text = topScoreNum.ToString();
            playerName.text = socialStateModel.GetPlayerName();
        }

        protected void AttemptDisplayPlayerImage(string url)
        {
            // The URL from the model wins; the signal's url is used only when the model has none.
            string profileImageUrl = socialStateModel.GetProfileImage().value;

            if(string.IsNullOrEmpty(profileImageUrl))
            {
                profileImageUrl = url;
            }

            // Each call starts its own coroutine and earlier loads are not stopped, so whichever
            // finishes last sets the sprite.
            StartCoroutine(AttemptDisplayPlayerImageCoro(profileImageUrl));
        }

        private System.Collections.IEnumerator AttemptDisplayPlayerImageCoro(string photoUrl)
        {
            // With no URL the coroutine ends at once and the current sprite stays.
            if(string.IsNullOrEmpty(photoUrl))
            {
                yield break;
            }

            WWW www = remoteImageService.getCachedWWW(photoUrl);
            // Yielding the WWW suspends the coroutine until the download completes.
            yield return www;
            Texture2D tex = www.texture;
            if(tex != null)
            {
                // The sprite covers the whole texture, with its pivot at the centre.
                profileImage.sprite = Sprite.Create(tex,new Rect(0.0f,0.0f,tex.width,tex.height),new Vector2(0.5f,0.5f));
            }
        }
    }
}
