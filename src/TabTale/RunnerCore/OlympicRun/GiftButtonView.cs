/*
 * Drives the menu gift button from the reward timer in the ticker service. Start and Reset pick a
 * style: greyed while the timer runs, enabled once it has expired, and otherwise greyed with the
 * timer stopped. When the timer's loop completes, the button is enabled. A click collects a
 * "gifts" reward, shows GiftUnlockView with the first reward's value, and disables the button.
 * Disabling GiftUnlockView later restarts the timer. Update refreshes the countdown text every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.OlympicRun {
    public class GiftButtonView : GameView, IResetable {
        [Inject]
        public CurrencyStateModel currencyStateModel { get; set; }

        [Inject]
        public GiftService giftService { get; set; }

        [Inject]
        public RewardService rewardService { get; set; }

        [Inject]
        public NetworkCheck networkCheck { get; set; }

        [Inject]
        public TickerService tickerService { get; set; }

        [Inject]
        public TimerLoopCompleteSignal timerLoopCompleteSignal { get; set; }

        [Inject]
        public RewardConfigModel rewardConfigModel { get; set; }

        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

        [Header ("Gift Button")]
        public Button gift;
        public RectTransform onStyle;
        public RectTransform offStyle;
        public Text giftCounter;
        public GiftUnlockView giftUnlock;

        /// <summary>
        /// A running timer only greys out the UI, so the timer keeps counting. The last case also
        /// stops the timer.
        /// </summary>
        protected override void Start () {
            base.Start ();

            if (tickerService.IsTimerRunning (tickerService.RewardTimerID)) {
                DisableGiftButtonUI ();
            } else if (tickerService.RewardTimerExpired ()) {
                EnableGiftButtonUI ();
            } else {
                DisableGiftButton ();
            }
        }

        /// <summary>
        /// These overrides replace the base listener setup; they do not call the base methods.
        /// </summary>
        protected override void AddListeners () {
            timerLoopCompleteSignal.AddListener (OnTimerLoopEnded);
        }
        protected override void RemoveListeners () {
            timerLoopCompleteSignal.RemoveListener (OnTimerLoopEnded);
        }

        /// <summary>
        /// The signal carries other timers' ids too, so only the reward timer enables the button.
        /// </summary>
        void OnTimerLoopEnded (string id) {
            if (id == tickerService.RewardTimerID) {
                EnableGiftButton ();
            }
        }

        /// <summary>
        /// Rewrites the counter text every frame from the ticker service.
        /// </summary>
        void Update () {
            giftCounter.text = tickerService.TimerCounter (tickerService.RewardTimerID);
        }

        /// <summary>
        /// Stops the reward timer if it is still running, so it does not keep counting while the
        /// gift is available.
        /// </summary>
        public void EnableGiftButton () {
            if (tickerService.IsTimerRunning (tickerService.RewardTimerID)) {
                tickerService.StopTimer (tickerService.RewardTimerID);
            }

            EnableGiftButtonUI ();
        }

        public void DisableGiftButton () {
            if (tickerService.IsTimerRunning (tickerService.RewardTimerID)) {
                tickerService.StopTimer (tickerService.RewardTimerID);
            }
            DisableGiftButtonUI ();
        }

        /// <summary>
        /// The two UI-only methods change the button's look and interactability without touching
        /// the timer.
        /// </summary>
        public void DisableGiftButtonUI () {
            gift.interactable = false;
            onStyle.gameObject.SetActive (false);
            offStyle.gameObject.SetActive (true);
        }

        public void EnableGiftButtonUI () {
            gift.interactable = true;
            onStyle.gameObject.SetActive (true);
            offStyle.gameObject.SetActive (false);
        }

        public void OnClick () {
            List<GameElementData> rewards = rewardService.CollectReward ("gifts");
            // The first reward's value is passed on as the coin amount shown by the unlock screen.
            giftUnlock.Unlock (rewards [0].value);
            analytics.LogEvent ("Gift_Coins", new Dictionary<string, object> ());
            // The button is disabled after the unlock screen is shown; the timer restarts when
            // that screen is disabled.
            DisableGiftButton ();
            EventManager.Events.currencyChanged ();
        }

        public void Reset () {
            // Without a connection the whole button is hidden rather than greyed out, and shown again
            // once the connection is back.
            if (!networkCheck.HasInternetConnection ()) {
                gameObject.SetActive (false);
                return;
            }
            gameObject.SetActive (true);
            // The same three-way choice as Start.
            if (tickerService.IsTimerRunning (tickerService.RewardTimerID)) {
                DisableGiftButtonUI ();
            } else if (tickerService.RewardTimerExpired ()) {
                EnableGiftButtonUI ();
            } else {
                DisableGiftButton ();
            }
        }
    }
}
