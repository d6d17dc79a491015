/*
 * Asks the player to rate the game and records each choice in analytics. Rating marks the game as
 * rated, so later merges stop setting the rate screen flag. Both choices close the screen.
 */
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class RateGameScreenController : BaseScreenController
    {
        /// <summary>
        /// Start runs once per component, so showing the same instance again does not log the open
        /// a second time.
        /// </summary>
        private void Start()
        {
            AnalyticsWrapper.LogEvent("rateScreenOpened");
        }

        public void OnRateButtonClicked()
        {
            AnalyticsWrapper.LogEvent("rateButtonClicked");
            data.GameDataController.Instance.persistentData.persistentPlayerData.gameRated = true;
            Application.OpenURL("market://details?id=com.examplestudio.idlearrows");
            OnCloseButtonClicked();
        }

        public void OnRateLaterButtonClicked()
        {
            AnalyticsWrapper.LogEvent("rateLaterButtonClicked");
            OnCloseButtonClicked();
        }
    }
}
