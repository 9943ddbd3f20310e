/*
 * Wraps RewardService for the "gifts" reward config. It reports whether a gift is available,
 * collects a random gift normally or at once, and works out how long until the next gift. Every
 * method fetches the config again through rewardService's config model and stores it in the shared
 * rewardConfigData field. Methods that collect rewards return only the first element of the reward
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.RunnerCore.OlympicRun {
    public class GiftService {
        /// <summary>
        /// The config fetched most recently, overwritten by every method call.
        /// </summary>
        RewardConfigData rewardConfigData;
        [Inject]
        public RewardConfigModel rewardConfigModel { get; set; }

        [Inject]
        public ServerTime serverTime { get; set; }

        [Inject]
        public CurrencyStateModel currencyStateModel { get; set; }

        [Inject]
        public RewardService rewardService { get; set; }
        /// <summary>
        /// The config comes from rewardService.rewardConfigModel, not from the injected
        /// rewardConfigModel property.
        /// </summary>
        public bool GiftAvailable () {

            rewardConfigData = rewardService.rewardConfigModel.GetConfig ("gifts");
            bool eligble = rewardService.EligbleForReward (rewardConfigData.id);

            return eligble;
        }

        public GameElementData GetRandomGift () {
            rewardConfigData = rewardService.rewardConfigModel.GetConfig ("gifts");
            List<GameElementData> list = rewardService.CollectRandomReward (rewardConfigData.id);
            // Only the first collected reward is returned.
            return list [0];

        }

        public GameElementData GetImmediateRandomGift () {
            rewardConfigData = rewardService.rewardConfigModel.GetConfig ("gifts");
            List<GameElementData> list = rewardService.CollectImmediateRandomReward (rewardConfigData.id);
            return list [0];

        }

        /// <summary>
        /// Returns a TimeSpan from now until the last reward time plus the first configured delay.
        /// For example, with a last reward at 10:00, a delay of 3 Hours and a local time of 11:30,
        /// it returns 1.5 hours. A time that has already passed gives a negative span.
        /// </summary>
        public TimeSpan GetSecondsToNextGift () {
            rewardConfigData = rewardService.rewardConfigModel.GetConfig ("gifts");
            DateTime localTime = serverTime.GetLocalTime ();
            // The last rewarded date is converted to local time, so both sides of the subtraction
            // use the same time base.
            DateTime lastRewardedDate = serverTime.ToLocal (rewardService.rewardStateModel.GetLastRewardedDate (rewardConfigData.id));
            DateTime newLastRewardedDate = lastRewardedDate;

            // With no delays, or a delayType other than these three, the last reward time is used
            // without any delay added.
            if (rewardConfigData.delays.Count > 0) {
                switch(rewardConfigData.delayType) {
                    case DelayType.Days:
                        newLastRewardedDate = newLastRewardedDate.AddDays (rewardConfigData.delays [0]);
                        break;
                    case DelayType.Hours:
                        newLastRewardedDate = newLastRewardedDate.AddHours (rewardConfigData.delays [0]);
                        break;
                    case DelayType.Minutes:
                        newLastRewardedDate = newLastRewardedDate.AddMinutes (rewardConfigData.delays [0]);
                        break;
                }
            }

            TimeSpan diff = newLastRewardedDate - localTime;
            return diff;
        }
    }
}
