/*
 * Shows the run time as text, for example 12.3456 becomes "12.35s". The timePassed event refreshes
 * it, and on Start it is seeded from the run duration.
 */
using UnityEngine.UI;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun
{
    public class TimeView : MonoBehaviour, ISubscribable
    {       
        private bool _isSubscribed;
        private Text _text;

        public void Subscribe()
        {
            // Unsubscribing first keeps repeated Subscribe calls from attaching the handler twice;
            // removing a handler that isn't attached does nothing.
            Unsubscribe();

            EventManager.Events.timePassed += OnTimePassed;

            _isSubscribed = true;
        }

        public void Unsubscribe()
        {
            EventManager.Events.timePassed -= OnTimePassed;

            _isSubscribed = false;
        }

        public bool isSubscribed { get { return _isSubscribed; } }

        void OnDestroy()
        {
            if (_isSubscribed)
                Unsubscribe();
        }

        void Start()
        {
            // The Text is fetched before subscribing and before the first update, because
            // OnTimePassed writes to it.
            _text = GetComponent<Text>();
            Subscribe();
            OnTimePassed(GameController.Game.runDuration);
        }

        void OnTimePassed(float time)
        {
            _text.text = string.Format("{0}{1}", time.ToString("F"), "s");
        }
    }
}
