/*
 * Refreshes the main HUD every frame from the shared game data: gold, crystals, level and XP bar,
 * weapon DPS, tap damage, the speed boost countdown, and the buy and delete weapon buttons. It
 * keeps the last shown values so text is rebuilt only on change. After load it resumes an
 * interrupted tutorial step, and on pause and quit it stamps the active time and saves. Prestige
 * destroys the scene's weapon and slot models and resets progress data. It then reinitialises
 * data, castle, player level and enemy in order before saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using mobi.garnodor.util;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace mobi.garnodor
{
    public class GameController : MonoBehaviour
    {

        public Button BuyWeaponButton;
        public TextMeshProUGUI BuyWeaponCostText; //dynamic and set from code.
        public TextMeshProUGUI BuyWeaponNameText;
        public Button CharacterButton;

        public TextMeshProUGUI CrystalText;
        public Button DeleteWeaponButton;
        private EnemyController enemyController;
        private GameDataController gd;
        public TextMeshProUGUI GoldText;
        private LevelGenerator levelGenerator;
        public TextMeshProUGUI LevelText;
        public TextMeshProUGUI SpeedBoostText;
        public TextMeshProUGUI SpeedBoostDurationText;

        /// <summary>
        /// Last values written to the HUD. Each Update compares against them so text is reformatted
        /// only when a value changes.
        /// </summary>
        private double storedCrystal;
        private double storedGold;
        private int storedLevel;
        private float storedSpeedBoostDuration;
        private float storedTapDamage;
        private double storedWeaponCost;
        private float storedWeaponDps;

        public TextMeshProUGUI TapDamageText;

        public Button TestAdButton;
        public TextMeshProUGUI WeaponsDpsText;
        public Button WeaponStoreButton;
        public Image XpImage;

        private void Awake()
        {
            // Caps the frame rate and allows only one touch at a time for the whole app.
            Application.targetFrameRate = 60;
            Input.multiTouchEnabled = false;
        }

        private void Start()
        {
            gd = GameDataController.Instance;
            levelGenerator = GetComponent<LevelGenerator>();
            enemyController = GameObject.FindGameObjectWithTag("Enemy").GetComponent<EnemyController>();

            EventManager.AddListener(EventName.GoldChanged, OnGoldChanged);
            StartCoroutine(CheckTutorialStateRoutine());
        }

        /// <summary>
        /// Half a second after load, moves an interrupted tutorial step back or forward to one that
        /// can resume, stores it and reopens the tutorial screen.
        /// </summary>
        private IEnumerator CheckTutorialStateRoutine()
        {
            yield return new WaitForSeconds(0.5f);
            var curState = gd.persistentData.persistentPlayerData.tutorialState;
            // States not listed are kept as they are. MainTutorialFinished and Finished exit
            // without touching the state or opening the screen.
            switch (curState)
            {
                case TutorialState.MergeWeapons2:
                    // If a merge has already been done (max merge level above 1), the tutorial
                    // skips ahead to placement; otherwise the merge step repeats.
                    if (gd.persistentData.playerData.maxMergeLevel>1)
                    {
                        curState = TutorialState.Placement1;
                    }
                    break;
                case TutorialState.Placement2:
                    curState = TutorialState.Placement1;
                    break;
                case TutorialState.CrateSpawn:
                    curState = TutorialState.StoreButton;
                    break;
                case TutorialState.PurchaseFromStore:
                    curState = TutorialState.TapExplanation;
                    break;
                // An interruption at the tap step ends the main tutorial, and the check below then
                // opens no screen.
                case TutorialState.TapExplanation:
                    curState = TutorialState.MainTutorialFinished;
                    break;
                case TutorialState.MainTutorialFinished:
                    yield break;
                case TutorialState.Finished:
                    yield break;
            }

            gd.persistentData.persistentPlayerData.tutorialState = curState;

            if (curState != TutorialState.MainTutorialFinished)
            {
                UiController.Instance.ShowTutorialScreen().SetTutorial();
            }
        }

        private void OnGoldChanged()
        {
            UpdateSpawnButton();
        }

        private void OnApplicationQuit()
        {
            // Stamps the last active time so it is saved with the game.
            gd.persistentData.playerData.lastActiveTime = DateTime.Now;
            gd.Save();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("OnApplicationPause!!!!!!!!!!!!!!!!!" + pauseStatus);
            //Resume when status is false
            if (pauseStatus)
            {
                // Adds the seconds since the last stamp to both the lifetime and the
                // current-prestige active time. It then restamps, so the next pause counts only
                // from now; for example, a stamp 90 seconds old adds 90 to each. Any exception is
                // swallowed.
                try
                {
                    gd = GameDataController.Instance;
                    var analyticsData = gd.persistentData.analyticsData;
                    analyticsData.lifetimeActiveDuration +=
                        (float) (DateTime.Now - gd.persistentData.playerData.lastActiveTime).TotalSeconds;
                    analyticsData.currentPrestigeActiveDuration +=
                        (float) (DateTime.Now - gd.persistentData.playerData.lastActiveTime).TotalSeconds;
                    gd.persistentData.playerData.lastActiveTime = DateTime.Now;
                    gd.Save();
                }
                catch (Exception)
                {
                }
            }
        }

        private string GetWeaponCostText(double cost)
        {
            return NumericalFormatter.Format(cost);
        }

        private void Update()
        {
            gd.tempData.realtimeSinceStartup = Time.realtimeSinceStartup;
            UpdateSpawnButton();
            UpdateSpeedBoostTimer();
            UpdateLevel();
            UpdateWeaponsDpsText();
            UpdateTapDamageText();
            UpdateCurrencyText();
            
            // Pressing Y sets the spin reset time to now.
            if (Input.GetKeyDown(KeyCode.Y))
            {
                gd.persistentData.timestampData.spinResetTime = DateTime.Now;
            }
        }

        private void UpdateSpeedBoostTimer()
        {
            // Works on a local copy of the saved boost time, decremented by the frame time and
            // written back at the end.
            var remDur = gd.persistentData.playerData.speedBoostDuration;
            if (remDur > 0)
            {
                SpeedBoostDurationText.gameObject.SetActive(true);
                SpeedBoostText.gameObject.SetActive(false);
                remDur -= Time.deltaTime;
                // Labels are rebuilt only when the whole-second part changes: going from 65.2 to
                // 64.9 updates them, while going from 65.9 to 65.2 does not.
                if (!Mathf.Floor(storedSpeedBoostDuration).Equals(Mathf.Floor(remDur)))
                {
                    storedSpeedBoostDuration = remDur;
                    var paramManager = SpeedBoostDurationText.GetComponent<I2.Loc.LocalizationParamsManager>();
                    paramManager.SetParameterValue("Minutes", Utils.GetMinutesFormatted(remDur));
                    paramManager.SetParameterValue("Seconds", Utils.GetSecondsFormatted(remDur));
                }
            }

            // At zero or below, the countdown is clamped to 0 and the plain boost label replaces
            // the timer.
            if (remDur <= 0)
            {
                remDur = 0;
                SpeedBoostDurationText.gameObject.SetActive(false);
                SpeedBoostText.gameObject.SetActive(true);
            }

            gd.persistentData.playerData.speedBoostDuration = remDur;
        }

        private void UpdateCurrencyText()
        {
            if (!storedGold.Equals(gd.persistentData.playerData.playerGold))
            {
                storedGold = gd.persistentData.playerData.playerGold;
                GoldText.text = NumericalFormatter.Format(gd.persistentData.playerData.playerGold);
            }

            if (!storedCrystal.Equals(gd.persistentData.inventoryData.playerCrystal))
            {
                storedCrystal = gd.persistentData.inventoryData.playerCrystal;
                CrystalText.text = gd.persistentData.inventoryData.playerCrystal.ToString();
            }
        }

        private void UpdateTapDamageText()
        {
            // Tap damage is base weapon damage plus total weapon DPS scaled by the damage
            // modifier; EnemyController uses the same sum for its hint.
            var curTap = gd.staticData.playerData.baseWeaponDamage +
                         gd.GetTotalWeaponDps() * gd.staticData.playerData.damageModifier;
            if (!storedTapDamage.Equals(curTap))
            {
                storedTapDamage = curTap;
                TapDamageText.text = NumericalFormatter.Format(curTap);
            }
        }

        private void UpdateWeaponsDpsText()
        {
            var curDps = gd.GetTotalWeaponDps();
            if (!storedWeaponDps.Equals(curDps))
            {
                storedWeaponDps = curDps;
                WeaponsDpsText.text = NumericalFormatter.Format(curDps);
            }
        }

        private void UpdateLevel()
        {
            if (!storedLevel.Equals(GameDataController.Instance.persistentData.playerData.playerLevel))
            {
                storedLevel = GameDataController.Instance.persistentData.playerData.playerLevel;
                LevelText.text = storedLevel.ToString();
            }

            // The XP bar is driven by both fill amount and width, with the width scaled against
            // 146 units at 100%.
            XpImage.fillAmount = PlayerLevelHelper.Instance.CalculateXpPercentage();
            XpImage.rectTransform.sizeDelta = new Vector2(146 * PlayerLevelHelper.Instance.CalculateXpPercentage(),
                XpImage.rectTransform.sizeDelta.y);
        }

        /// <summary>
        /// Public and also run every frame; it fetches the generator and the data controller itself
        /// if they are not set yet.
        /// </summary>
        public void UpdateSpawnButton()
        {
            if (!levelGenerator)
            {
                levelGenerator = GetComponent<LevelGenerator>();
            }

            if (!gd)
            {
                gd = GameDataController.Instance;
            }

            // The buyable weapon level trails the best merge by five, floored at 0. A max merge of
            // 8 sells level 3; a max merge of 4 sells level 0.
            var queLevel = Mathf.Max(0, GameDataController.Instance.persistentData.playerData.maxMergeLevel - 5);
            var cost = gd.GetWeaponInstanceCost(queLevel);
            // Stored in temp data so other code reads the same cost.
            gd.tempData.currentWeaponCost = cost;

            // FindEmptySlot returns -1 when there is no free slot; buying needs both a free slot
            // and enough gold.
            var isSlotAvailable = levelGenerator.FindEmptySlot() != -1;
            var isGoldEnough = gd.persistentData.playerData.playerGold >= cost;

            BuyWeaponButton.interactable = isSlotAvailable && isGoldEnough;
            BuyWeaponNameText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("Num",
                gd.staticData.weapons[queLevel].level.ToString());

            if (!storedWeaponCost.Equals(cost))
            {
                storedWeaponCost = cost;
                BuyWeaponCostText.text = GetWeaponCostText(cost);
            }

            // Before the placement tutorial step, the buy button always shows. After it, dragging
            // a weapon swaps the buy button for the delete button.
            if (gd.persistentData.persistentPlayerData.tutorialState < TutorialState.Placement1)
            {
                BuyWeaponButton.gameObject.SetActive(true);
                DeleteWeaponButton.gameObject.SetActive(false);
            }
            else
            {
                BuyWeaponButton.gameObject.SetActive(!gd.tempData.isWeaponDragging);
                DeleteWeaponButton.gameObject.SetActive(gd.tempData.isWeaponDragging);
            }
        }

        public void Prestige()
        {
            AnalyticsWrapper.LogEvent("prestige");
            // Scene models are destroyed before their dictionaries are replaced, since the new
            // empty collections hold no references to them.
            foreach (var kvp in gd.persistentData.WeaponsDict)
            {
                if (kvp.Value.model)
                {
                    Destroy(kvp.Value.model);
                }
            }

            foreach (var kvp in gd.persistentData.SlotsDict)
            {
                if (kvp.Value.model)
                {
                    Destroy(kvp.Value.model);
                }
            }

            // Player, enemy, slot, weapon and store data are rebuilt. The prestige count is kept
            // and raised by one before the multiplier is computed.
            gd.persistentData.playerData = gd.persistentData.ResetPlayerData();
            gd.persistentData.enemyData = gd.persistentData.ResetEnemyData();
            gd.persistentData.MergeSlots = new List<SlotInstance>();
            gd.persistentData.PlatformSlots = new List<SlotInstance>();
            gd.persistentData.WeaponsDict = new Dictionary<int, WeaponInstance>();
            gd.persistentData.WeaponsStoreDict = new Dictionary<int, WeaponStoreInstance>();
            gd.persistentData.analyticsData.currentPrestigeActiveDuration = 0;
            gd.persistentData.analyticsData.firstCurrentPrestigePlayTime = DateTime.Now;
            gd.persistentData.persistentPlayerData.prestigeCount++;
            // Each prestige applies its own entry (capped at the last entry). For example, with
            // multipliers {1.5, 2} and a count of 3, the result is 1.5 × 2 × 2 = 6.
            gd.CalculateWeaponDamageMultiplierForPrestige();
            // Reinitialises in order: data first, then the castle, player level and enemy. The
            // enemy gets prestige true, so no boss failure is recorded. A save follows.
            gd.InitData();
            levelGenerator.InitCastle();
            PlayerLevelHelper.Instance.CalculateCurrentLevel();
            enemyController.ResetEnemy(true);
            
            gd.Save();

            // The completion screen opens one second later through a method looked up by name, so
            // renaming ShowPrestigeDoneScreen would break this call.
            Invoke("ShowPrestigeDoneScreen", 1f);
        }

        private void ShowPrestigeDoneScreen()
        {
            UiController.Instance.ShowScreen<PrestigeDoneScreen>();
        }
    }
}
