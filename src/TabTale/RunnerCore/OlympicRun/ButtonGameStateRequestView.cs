/*
 * Turns each click on the Button on this GameObject into a game state change request, passing the
 * state chosen in the inspector to the shared event hub.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun
{
    /// <summary>
    /// 用于点击按钮的时候，产生一个game状态切换的请求
    /// </summary>
    public class ButtonGameStateRequestView : MonoBehaviour
    {
        private Button _button;

        public GameController.State stateToRequest;

        // Use this for initialization
        void Start()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            EventManager.Events.gameStateChangeRequest(stateToRequest);
        }
    }
}
