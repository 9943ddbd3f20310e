/*
 * A connect button kept active only on the Android player. A click calls socialService.Init, and a
 * successful authentication signal hides the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun {
    [RequireComponent (typeof(Button))]
    public class GooglePlayConnectView : GameActor {

        [Inject]
        public ISocialService socialService { get; set; }

        [Inject]
        public SocialServiceAuthenticateSignal socialServiceAuthenticateSignal { get; set; }

        protected override void Awake () {
            // On other platforms the object is deactivated and base.Awake is skipped.
            if (Application.platform != RuntimePlatform.Android) {
                gameObject.SetActive (false);
                return;
            }
            base.Awake ();
        }

        protected override void AddListeners () {
            base.AddListeners ();

            GetComponent<Button> ().onClick.AddListener (OnClick);

            socialServiceAuthenticateSignal.AddListener (OnConnect);
        }

        /// <summary>
        /// Only the signal listener is removed here; the click listener on the Button is left in
        /// place.
        /// </summary>
        protected override void RemoveListeners () {
            base.RemoveListeners ();
            socialServiceAuthenticateSignal.RemoveListener (OnConnect);
        }

        void OnClick () {
            socialService.Init ();
        }

        /// <summary>
        /// A failed authentication leaves the button visible, so the player can try again.
        /// </summary>
        void OnConnect (bool result, string msg) {
            if (result) {
                gameObject.SetActive (false);
            }
        }
    }
}
