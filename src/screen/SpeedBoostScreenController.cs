/*
 * Shows how much speed boost time is left, as minutes-and-seconds text and a fill bar, and extends
 * the boost when a rewarded video pays out. Update reads the duration from persistent player data
 * every frame. The reward handler, attached only while the screen is enabled, adds one item's
 * worth of time to that duration, capped at the configured maximum.
 */
using GoogleMobileAds.Api;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.screen
{
    public class SpeedBoostScreenController : BaseScreenController
    {
        private GameDataController gd;

        /// <summary>
        /// Remaining duration fill.
        /// </summary>
        public Image RemainingDurationFill;

        /// <summary>
        /// Remaining duration text.
        /// </summary>
        public TextMeshProUGUI RemainingDurationText;

        private float storedSpeedBoostDuration;

        private void Start()
        {
            gd = GameDataController.Instance;
            // -1 differs in whole seconds from any non-negative duration, so the first Update
            // always writes the text.
            storedSpeedBoostDuration = -1;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            RewardBasedVideoAd.Instance.OnAdRewarded += OnSpeedBoostRewarded;
        }

        public void OnDisable()
        {
            RewardBasedVideoAd.Instance.OnAdRewarded -= OnSpeedBoostRewarded;
        }

        private void Update()
        {
            var remainingDuration = gd.persistentData.playerData.speedBoostDuration;
            // The text is rebuilt only when the whole-second part changes: going from 61.7 to 61.2
            // keeps it, going from 61.2 to 60.9 updates it.
            if (!Mathf.Floor(storedSpeedBoostDuration).Equals(Mathf.Floor(remainingDuration)))
            {
                storedSpeedBoostDuration = remainingDuration;
                var parameterManager = RemainingDurationText.GetComponent<LocalizationParamsManager>();
                parameterManager.SetParameterValue("Minutes",
                    Utils.GetMinutesFormatted(remainingDuration));
                parameterManager.SetParameterValue("Seconds",
                    Utils.GetSecondsFormatted(remainingDuration));
            }

            // Fraction of the maximum: 150 left of a 300 maximum fills half the bar.
            RemainingDurationFill.fillAmount =
                remainingDuration / gd.staticData.miscData.speedBoostMaxDuration;
        }

        public void OnSpeedBoostWithAdButtonClicked()
        {
            AnalyticsWrapper.LogEvent("speedBoostAdClicked");
            Ad.Instance.ShowAd();
        }

        private void OnSpeedBoostRewarded(object sender, Reward e)
        {
            AnalyticsWrapper.LogEvent("speedBoostAdRewarded");
            // Example: with a maximum of 300, a current 250 and 120 per item, the result is 300
            // rather than 370.
            gd.persistentData.playerData.speedBoostDuration =
                Mathf.Min(gd.staticData.miscData.speedBoostMaxDuration,
                    gd.persistentData.playerData.speedBoostDuration +
                    gd.staticData.miscData.speedBoostDurationPerItem);
        }
    }
}
