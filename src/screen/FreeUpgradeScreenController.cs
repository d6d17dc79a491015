/*
 * Shows a crate's weapon level next to the level it would reach with a bonus, and lets the player
 * watch a rewarded video to claim that bonus. UpdateWithData fills the two icons and level texts,
 * and the rewarded-ad callbacks are attached only while the screen is enabled. Each handled exit
 * spawns the crate through SpawnCrateNextFrame: with ExtraLevelReward extra levels after a reward,
 * or with zero when the screen or the ad is closed.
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
    public class FreeUpgradeScreenController : BaseScreenController
    {
        /// <summary>
        /// Crate.
        /// </summary>
        public CrateController Crate;

        /// <summary>
        /// Current level.
        /// </summary>
        public TextMeshProUGUI CurrentLevelText;

        /// <summary>
        /// Current weapon.
        /// </summary>
        public Image CurrentLevelWeapon;

        /// <summary>
        /// Extra reward.
        /// </summary>
        public int ExtraLevelReward;

        /// <summary>
        /// Upgraded level.
        /// </summary>
        public TextMeshProUGUI UpgradedLevelText;

        /// <summary>
        /// Upgraded weapon.
        /// </summary>
        public Image UpgradedLevelWeapon;

        public void UpdateWithData()
        {
            // The shown level is one above typeId, so typeId 0 is displayed as level 1.
            var currentLevel = Crate.Instance.typeId + 1;
            // The bonus is capped at the player's maxMergeLevel: current 10, ExtraLevelReward 3
            // and maxMergeLevel 12 give 12, not 13.
            var upgradedLevel =
                Mathf.Min(GameDataController.Instance.persistentData.playerData.maxMergeLevel,
                    currentLevel + ExtraLevelReward);
            // The icon lookup clamps the level to 50, so any higher level reuses the WeaponIcon50
            // sprite while the text still shows the real number.
            CurrentLevelWeapon.sprite =
                AtlasRepository.Instance.WeaponsAtlas.GetSprite("WeaponIcon" + Mathf.Min(50, currentLevel));
            CurrentLevelWeapon.preserveAspect = true;
            UpgradedLevelWeapon.sprite =
                AtlasRepository.Instance.WeaponsAtlas.GetSprite("WeaponIcon" + Mathf.Min(50, upgradedLevel));
            UpgradedLevelWeapon.preserveAspect = true;
            CurrentLevelText.GetComponent<LocalizationParamsManager>().SetParameterValue("Num", currentLevel.ToString());
            UpgradedLevelText.GetComponent<LocalizationParamsManager>().SetParameterValue("Num", upgradedLevel.ToString());
        }

        public override void OnEnable()
        {
            base.OnEnable();
            // Subscribed here and removed in OnDisable, so the handlers run only while the screen
            // is open and are not added a second time when it reopens.
            RewardBasedVideoAd.Instance.OnAdRewarded += OnWeaponUpgradeRewarded;
            RewardBasedVideoAd.Instance.OnAdClosed += OnWeaponUpgradeAdClosed;
        }

        public void OnDisable()
        {
            RewardBasedVideoAd.Instance.OnAdRewarded -= OnWeaponUpgradeRewarded;
            RewardBasedVideoAd.Instance.OnAdClosed -= OnWeaponUpgradeAdClosed;
        }

        public void OnWatchAdButtonClicked()
        {
            AnalyticsWrapper.LogEvent("freeUpgradeAdClicked");
            Ad.Instance.ShowAd();
        }

        private void OnWeaponUpgradeRewarded(object sender, Reward reward)
        {
            AnalyticsWrapper.LogEvent("freeUpgradeAdRewarded");
            Crate.SpawnCrateNextFrame(ExtraLevelReward);
            // Calls the base close directly, so the override's SpawnCrateNextFrame(0) does not run
            // on this path after the crate was spawned with the bonus.
            base.OnCloseButtonClicked();
        }

        private void OnWeaponUpgradeAdClosed(object sender, System.EventArgs e)
        {
            OnCloseButtonClicked();
        }

        public override void OnCloseButtonClicked()
        {
            Crate.SpawnCrateNextFrame(0);
            base.OnCloseButtonClicked();
        }
    }
}
