/*
 * Drives one row of the weapon store. UpdateWithData compares the weapon's level with the player's
 * highest merge level to decide whether the row is locked, sold for gold or free through a
 * rewarded ad, fills the stat texts, and calls UpdateCost to show the matching buttons. Gold and
 * crystal events re-run UpdateCost. On the ad path, the watch button shows an ad, the reward
 * handler sets a flag, and the next Update spawns the weapon and starts a cooldown during which
 * the row sells for gold instead. Update also switches between Ad and AdTurnedGold as the cooldown
 * ends or ad availability changes.
 */
using System;
using GoogleMobileAds.Api;
using mobi.garnodor.data;
using mobi.garnodor.util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class WeaponStoreItemController : MonoBehaviour
    {
        public Image CostIcon;
        public TextMeshProUGUI CostText;
        /// <summary>
        /// UpdateWithData sets Locked, Gold, Ad or AdTurnedGold; after that, only Ad and
        /// AdTurnedGold switch back and forth at runtime.
        /// </summary>
        StoreCostType costType;
        public TextMeshProUGUI CritChanceText;

        public TextMeshProUGUI CritMultiplierText;
        int crystalCost;
        private WeaponData data;
        public TextMeshProUGUI DpsText;
        public Image FreeIcon;
        private GameDataController gd;
        double goldCost;
        LevelGenerator levelGenerator;

        public TextMeshProUGUI NameText;

        public Button PurchaseButton;
        public TextMeshProUGUI RateOfFireText;

        public Image WatchButton;

        public Image WeaponVisual;
        /// <summary>
        /// Set by the ad reward handler; the spawn itself happens in the next Update.
        /// </summary>
        bool willSpawnNextFrame;

        private void Start()
        {
            levelGenerator = GameObject.FindGameObjectWithTag("GameController").GetComponent<LevelGenerator>();
            // These listeners stay registered while the row is hidden and are removed only in
            // OnDestroy.
            EventManager.AddListener(EventName.GoldChanged, OnGoldChanged);
            EventManager.AddListener(EventName.CrystalChanged, OnCrystalChanged);
        }

        private void OnEnable()
        {
            // On the first enable, data is still null, so the refresh waits for UpdateWithData.
            if (data != null) UpdateWithData(data);
            // The reward subscription depends on costType at enable time, and OnDisable removes it
            // under the same test, so the two checks must stay identical.
            if ((costType == StoreCostType.Ad) || (costType == StoreCostType.AdTurnedGold))
                RewardBasedVideoAd.Instance.OnAdRewarded += OnStoreWeaponRewarded;
        }

        private void OnDisable()
        {
            if ((costType == StoreCostType.Ad) || (costType == StoreCostType.AdTurnedGold))
                RewardBasedVideoAd.Instance.OnAdRewarded -= OnStoreWeaponRewarded;
        }

        void Update()
        {
            if (willSpawnNextFrame)
            {
                willSpawnNextFrame = false;
                SpawnRewardedWeapon();
            }

            // Rows that are not in an ad state do nothing more this frame.
            if (!(costType == StoreCostType.AdTurnedGold || costType == StoreCostType.Ad)) return;

            // Once the cooldown time has passed, the row offers a free ad again.
            if (costType == StoreCostType.AdTurnedGold && gd.persistentData.timestampData.buyWeaponWithAdTime < DateTime.Now)
            {
                costType = StoreCostType.Ad;
                UpdateCost();
            }

            // If no ad is available, the row falls back to gold; both switches can happen in the
            // same frame.
            if (costType == StoreCostType.Ad && !Ad.Instance.IsAdAvailable())
            {
                costType = StoreCostType.AdTurnedGold;
                UpdateCost();
            }
        }

        void OnDestroy()
        {
            EventManager.RemoveListener(EventName.GoldChanged, OnGoldChanged);
            EventManager.RemoveListener(EventName.CrystalChanged, OnCrystalChanged);
        }

        void OnCrystalChanged()
        {
            if (data != null) UpdateCost();
        }

        private void OnGoldChanged()
        {
            if (data != null) UpdateCost();
        }

        public void UpdateWithData(WeaponData weaponData)
        {
            gd = GameDataController.Instance;
            //update costtype
            var newCostType = StoreCostType.Locked;
            var level = weaponData.level;
            var maxMergeLevel = gd.persistentData.playerData.maxMergeLevel;
            // Level 1 is always sold for gold, and other levels are sold only when below
            // maxMergeLevel − 2; exactly level maxMergeLevel − 3 is offered by ad. Example: with
            // maxMergeLevel 6, levels 1 and 2 sell for gold, level 3 is offered by ad, and levels
            // 4 and up are locked. Crystal is never chosen here.
            if (level == 1 || level < maxMergeLevel - 2)
            {
                newCostType = StoreCostType.Gold;
                if (level > 1 && level == maxMergeLevel - 3)
                {
                    newCostType = StoreCostType.Ad;
                }
            }

            costType = newCostType;

            // While the ad cooldown runs, the ad row is sold for gold.
            if (costType == StoreCostType.Ad && gd.persistentData.timestampData.buyWeaponWithAdTime > DateTime.Now)
            {
                costType = StoreCostType.AdTurnedGold;
            }


            data = weaponData;
            // The locked icon follows the level rule, not the cooldown.
            if (newCostType == StoreCostType.Locked)
                WeaponVisual.sprite = AtlasRepository.Instance.WeaponsAtlas.GetSprite("WeaponIconLocked" + weaponData.level);
            else
                WeaponVisual.sprite = AtlasRepository.Instance.WeaponsAtlas.GetSprite("WeaponIcon" + weaponData.level);
            // Uses the same per-weapon DPS as GetTotalWeaponDps, including the doubled value
            // during a speed boost.
            var speedMultiplier = gd.persistentData.playerData.speedBoostDuration > 0 ? 0.5f : 1f;
            DpsText.text = NumericalFormatter.Format(gd.GetWeaponDamage(data.typeId) / (weaponData.rateOfFire * speedMultiplier));
            RateOfFireText.text = weaponData.rateOfFire.ToString("F");
            // Crit chance is stored as a fraction, so 0.05 shows as 5.
            CritChanceText.text = (weaponData.critChance * 100).ToString("F0");
            CritMultiplierText.text = weaponData.critMultiplier.ToString("F");
            NameText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("Num", weaponData.level.ToString(), true);
            UpdateCost();
        }

        private void UpdateCost()
        {
            var typeId = data.typeId;
            var playerGold = gd.persistentData.playerData.playerGold;
            var crystal = gd.persistentData.inventoryData.playerCrystal;
            var goldCost = gd.GetWeaponInstanceCost(typeId);
            var crystalCost = gd.GetWeaponCrystalCost(typeId);
            switch (costType)
            {
                case StoreCostType.Gold:
                case StoreCostType.AdTurnedGold:
                    PurchaseButton.gameObject.SetActive(true);
                    WatchButton.gameObject.SetActive(false);
                    FreeIcon.gameObject.SetActive(false);
                    // The button stays visible but is disabled until the player can afford the
                    // price.
                    PurchaseButton.interactable = playerGold >= goldCost;
                    CostText.text = NumericalFormatter.Format(goldCost);
                    CostIcon.sprite = AtlasRepository.Instance.ScreenAtlas.GetSprite("Gold1");
                    break;
                case StoreCostType.Crystal:
                    PurchaseButton.gameObject.SetActive(true);
                    WatchButton.gameObject.SetActive(false);
                    FreeIcon.gameObject.SetActive(false);
                    PurchaseButton.interactable = crystal >= crystalCost;
                    CostText.text = crystalCost.ToString();
                    CostIcon.sprite = AtlasRepository.Instance.ScreenAtlas.GetSprite("Diamond0");
                    break;
                case StoreCostType.Ad:
                    // Ad rows hide the price and show the watch button and free icon instead.
                    PurchaseButton.gameObject.SetActive(false);
                    WatchButton.gameObject.SetActive(true);
                    FreeIcon.gameObject.SetActive(true);
                    break;
                case StoreCostType.Locked:
                    PurchaseButton.gameObject.SetActive(false);
                    WatchButton.gameObject.SetActive(false);
                    FreeIcon.gameObject.SetActive(false);
                    break;
            }
        }

        public void OnPurchaseWeaponClicked()
        {
            switch (costType)
            {
                case StoreCostType.Gold:
                case StoreCostType.AdTurnedGold:
                    // UpdateCost re-reads gold and the price after the spawn call.
                    levelGenerator.SpawnWeaponWithGold(data.typeId, "storeScreen");
                    UpdateCost();
                    break;
                case StoreCostType.Crystal:
                    levelGenerator.SpawnWeaponWithCrystal(data.typeId);
                    UpdateCost();
                    break;
                // Ad and locked rows buy nothing through this button.
                case StoreCostType.Ad:
                    break;
                case StoreCostType.Locked:
                    break;
                default:
                    break;
            }
        }

        public void OnWatchAdButtonClicked()
        {
            var slotId = levelGenerator.FindEmptySlot();
            // An ad is shown only when a free slot exists, so the rewarded weapon has somewhere to
            // go.
            if (slotId == -1)
            {
                ErrorTextController.Instance.ShowError(I2.Loc.ScriptLocalization.ErrorNoSpace);
                return;
            }
            AnalyticsWrapper.LogEvent("freeWeaponAdClicked", null);
            Ad.Instance.ShowAd();
        }

        void OnStoreWeaponRewarded(object sender, Reward reward)
        {
            AnalyticsWrapper.LogEvent("freeWeaponAdRewarded", null);
            willSpawnNextFrame = true;
        }

        void SpawnRewardedWeapon()
        {
            levelGenerator.SpawnWeaponWithAd(data.typeId);
            // Starts a cooldown of buyWeaponWithAdPeriod minutes; Update switches the row back to
            // Ad once it passes.
            gd.persistentData.timestampData.buyWeaponWithAdTime = DateTime.Now.AddMinutes(gd.staticData.miscData.buyWeaponWithAdPeriod);
            costType = StoreCostType.AdTurnedGold;
            UpdateCost();
        }
    }
}
