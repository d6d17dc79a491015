/*
 * Shows what happened while the game was closed: levels passed, offline time split into hours,
 * minutes and seconds, and gold earned. The gold is granted at most once per enable, either when
 * the screen is disabled or when the app is paused, whichever comes first; rewardClaimed is
 * cleared each time the screen is enabled.
 */
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using TMPro;
using UnityEngine;

namespace mobi.garnodor.screen
{
    public class WelcomeScreenController : BaseScreenController
    {
        public TextMeshProUGUI OfflineDurationText;
        public TextMeshProUGUI OfflineEarningsText;
        public TextMeshProUGUI PassedLevelText;

        /// <summary>
        /// Guards against paying the offline gold twice when both a pause and a disable happen.
        /// </summary>
        bool rewardClaimed;

        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                ClaimOfflineEarnings();
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();

            rewardClaimed = false;
            var gd = GameDataController.Instance;

            PassedLevelText.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("Count", gd.tempData.passedLevelCount.ToString());

            // Each part goes into the localized text as a separate parameter, so the term supplies
            // the wording.
            var hours = Utils.GetHoursOfTime(gd.tempData.offlineDuration);
            var minutes = Utils.GetMinutesOfTime(gd.tempData.offlineDuration);
            var seconds = Utils.GetSecondsOfTime(gd.tempData.offlineDuration);

            OfflineDurationText.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("Hours", hours.ToString());
            OfflineDurationText.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("Minutes", minutes.ToString());
            OfflineDurationText.GetComponent<LocalizationParamsManager>()
                .SetParameterValue("Seconds", seconds.ToString());

            // Only the displayed value; the gold itself is added in ClaimOfflineEarnings.
            OfflineEarningsText.text = "+" + NumericalFormatter.Format(gd.tempData.offlineEarnings);
        }

        void OnDisable()
        {
            ClaimOfflineEarnings();
        }

        void ClaimOfflineEarnings()
        {
            if (!rewardClaimed)
            {
                // Set before the gold is added, so any later call in this enable does nothing.
                rewardClaimed = true;
                GameDataController.Instance.UpdateGold(GameDataController.Instance.tempData.offlineEarnings);
            }
        }
    }
}
