/*
 * Shows a tutorial panel only while GameController.Game.isTutorial is true; tapping it or the Hide
 * handler closes it and clears that flag.
 */
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
    [UnityEngine.RequireComponent(typeof(Button))]
    public class TutorialPanel : GameActor
    {
        [Inject]
        public BackButtonManager backButtonManager { get; set; }

        Button _button;

        protected override void OnRegister()
        {
            base.OnRegister();
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
            // Hide closes the panel the same way a tap does and returns true to the manager.
            backButtonManager.AddBackButtonHandler(Hide);
        }

        protected override void Start()
        {
            base.Start();

            // Once the tutorial flag is cleared, the panel deactivates itself at start.
            if (GameController.Game.isTutorial == false)
            {
                gameObject.SetActive(false);
            }
        }

        void OnClick()
        {
            gameObject.SetActive(false);
            GameController.Game.isTutorial = false;
        }

        bool Hide()
        {
            OnClick();
            return true;
        }
    }
}
