/*
 * Fills the character screen every frame from game data: player level, XP bar and indicator,
 * lifetime records, prestige count and damage bonus. It also decides whether prestige is open by
 * comparing the player level with the minimum level for the current prestige count, showing either
 * the prestige button and its labels or the prerequisite labels.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace mobi.garnodor.ui
{
    public class CharacterScreenController : BaseScreenController
    {
        public TextMeshProUGUI CurrentDamageBonusText;
        public TextMeshProUGUI CurrentXpText;
        data.GameDataController gd;
        public TextMeshProUGUI TapToPrestigeLabel1;
        public TextMeshProUGUI TapToPrestigeLabel2;
        public TextMeshProUGUI PrerequisiteLabel1;
        public TextMeshProUGUI PrerequisiteLabel2;
        public TextMeshProUGUI PrerequisiteLabel3;
        public TextMeshProUGUI LevelText;
        public TextMeshProUGUI LevelUpXpText;
        public TextMeshProUGUI LifetimeMaxWaveText;
        public TextMeshProUGUI LifetimeMaxWeaponLevelText;
        public Image PlayerXpFill;
        public Button PrestigeButton;
        public TextMeshProUGUI PrestigeCountText;
        public Image XpIndicator;

        void Start()
        {
            // Filling once here means the screen already shows correct values on its first frame.
            gd = data.GameDataController.Instance;
            UpdateLevel();
        }

        void Update()
        {
            UpdateLevel();
        }

        public void OnPrestigeButtonClicked()
        {
            // Closes this screen first so only the confirmation screen remains.
            UiController.Instance.HideAllScreens();
            UiController.Instance.ShowScreen<screen.PrestigeConfirmationScreen>();
        }

        void UpdateLevel()
        {
            int plLevel = gd.persistentData.playerData.playerLevel;
            // Prestige counts past the table's end reuse its last entry, e.g. a length of 3 and a
            // count of 5 give index 2.
            int index = Mathf.Min(gd.staticData.playerData.prestigeMinLevel.Length - 1, gd.persistentData.persistentPlayerData.prestigeCount);
            int reqLevel = gd.staticData.playerData.prestigeMinLevel[index];
            bool atLeastReached = plLevel >= reqLevel;
            PrestigeButton.gameObject.SetActive(atLeastReached);
            var boostPercentage = gd.CalculatePrestigeBonusPercentage();
            if (atLeastReached)
            {
                TapToPrestigeLabel1.gameObject.SetActive(true);
                TapToPrestigeLabel2.gameObject.SetActive(true);
                PrerequisiteLabel1.gameObject.SetActive(false);
                PrerequisiteLabel2.gameObject.SetActive(false);
                PrerequisiteLabel3.gameObject.SetActive(false);
                TapToPrestigeLabel2.GetComponent<LocalizationParamsManager>().SetParameterValue("BoostPercentage", boostPercentage.ToString());
            }
            else
            {
                TapToPrestigeLabel1.gameObject.SetActive(false);
                TapToPrestigeLabel2.gameObject.SetActive(false);
                PrerequisiteLabel1.gameObject.SetActive(true);
                PrerequisiteLabel2.gameObject.SetActive(true);
                PrerequisiteLabel3.gameObject.SetActive(true);
                PrerequisiteLabel1.GetComponent<LocalizationParamsManager>().SetParameterValue("BoostPercentage", boostPercentage.ToString());
                PrerequisiteLabel2.GetComponent<LocalizationParamsManager>().SetParameterValue("LevelIndex", reqLevel.ToString());
                PrerequisiteLabel3.GetComponent<LocalizationParamsManager>().SetParameterValue("BoostPercentage", boostPercentage.ToString());
            }
            LevelText.text = plLevel.ToString();

            var percentage = PlayerLevelHelper.Instance.CalculateXpPercentage();
            PlayerXpFill.fillAmount = percentage;
            CurrentXpText.text = NumericalFormatter.Format(PlayerLevelHelper.Instance.CurrentXp) + " XP";
            LevelUpXpText.text = NumericalFormatter.Format(PlayerLevelHelper.Instance.XpOfLevel) + " XP";

            var indRect = (RectTransform)XpIndicator.transform;
            // The indicator sits along the bar at the XP fraction, e.g. 0.4 of a 500-wide fill
            // gives x = 200; y is kept.
            indRect.anchoredPosition = new Vector2(percentage * ((RectTransform)PlayerXpFill.transform).sizeDelta.x, indRect.anchoredPosition.y);

            // Turns a multiplier into a whole percent bonus, e.g. 1.256 becomes 26 and is shown as
            // 26%.
            float damageStrength = Mathf.Round((gd.persistentData.playerData.weaponsDamageMultiplier - 1) * 100);
            LifetimeMaxWaveText.text = gd.persistentData.persistentPlayerData.lifetimeMaxWave.ToString();
            LifetimeMaxWeaponLevelText.text = gd.persistentData.persistentPlayerData.lifetimeMaxWeaponLevel.ToString();
            PrestigeCountText.text = gd.persistentData.persistentPlayerData.prestigeCount.ToString();
            CurrentDamageBonusText.text = damageStrength + "%";
        }
    }
}
