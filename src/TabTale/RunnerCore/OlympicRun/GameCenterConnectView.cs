/*
 * A connect button kept active only on the iPhone player. A click calls socialService.Init. A
 * successful authentication signal shows the tick and makes the button non-interactive, so the
 * connection cannot be started twice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun {
    [RequireComponent (typeof(Button))]
    public class GameCenterConnectView : GameActor {

        [Inject]
        public ISocialService socialService { get; set; }

        [Inject]
        public SocialServiceAuthenticateSignal socialServiceAuthenticateSignal { get; set; }
    
        public GameObject tick;

        protected override void Awake () {
            // On other platforms the object is deactivated and base.Awake is skipped.
            if (Application.platform != RuntimePlatform.IPhonePlayer) {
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

        void OnConnect (bool result, string msg) {
            if (result) {
                tick.SetActive (true);
                GetComponent<Button> ().interactable = false;
            }
        }
    }
}
