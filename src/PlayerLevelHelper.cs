/*
 * Tracks player XP and level. Merge and boss rewards add XP, each full threshold is spent on a
 * level up, and the remainder is saved. A level up recomputes the next threshold, unlocks slots
 * through LevelGenerator and may start the prestige tutorial.
 */
using Garnodor;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using UnityEngine;

namespace mobi.garnodor
{
    public class PlayerLevelHelper : MonoBehaviour
    {
        public static PlayerLevelHelper Instance;

        private int baseXp;
        public int CurrentXp;
        private GameDataController gd;
        private LevelGenerator levelGenerator;
        private float xpModifier;
        public int XpOfLevel;

        private void Awake()
        {
            Instance = this;
            gd = GameDataController.Instance;
            baseXp = gd.staticData.playerData.baseXp;
            xpModifier = gd.staticData.playerData.xpModifier;
            // GameDataController.Instance and an object tagged GameController carrying a
            // LevelGenerator must exist before this Awake runs.
            levelGenerator = GameObject.FindGameObjectWithTag("GameController")
                .GetComponent<LevelGenerator>();
            CalculateCurrentLevel();
        }

        public void CalculateCurrentLevel()
        {
            CalculateCurrentXp();
            CalculateXpOfCurrentLevel();
        }

        public void CalculateCurrentXp()
        {
            CurrentXp = gd.persistentData.playerData.playerXp;
        }

        #region Methods: XP Changes

        public void GainMergeXp(int level, bool newLevelMerge)
        {
            var miscData = gd.staticData.miscData;
            var baseMergeXp = newLevelMerge ? miscData.baseNewMergeXp : miscData.baseMergeXp;
            // XP grows by mergeXpModifier for each level above 1. Example: base 10, modifier 1.5,
            // level 3 gives 10 × 2.25 = 22.5, truncated to 22.
            GainXp((int) (baseMergeXp * Mathf.Pow(miscData.mergeXpModifier, level - 1)));
        }

        public void GainBossXp(int bossLevel)
        {
            var enemyData = gd.staticData.enemyData;
            var b1 = enemyData.bossXp1;
            var b2 = enemyData.bossXp2;
            var b3 = enemyData.bossXp3;
            var b4 = enemyData.bossXp4;
            // Example: b1 2, b2 2, b3 5 and b4 10 at boss level 3 give 18 + 15 + 10 = 43.
            var bossXp = (int) (b1 * Mathf.Pow(bossLevel, b2) + b3 * bossLevel + b4);

            GainXp(bossXp);
            gd.Save();
        }

        private void GainXp(int xpAmount)
        {
            CurrentXp += xpAmount;
            // One gain can cross several levels. Each LevelUp subtracts the old threshold and
            // computes the new one, so the loop stops once the remainder is below the current
            // threshold.
            while (CurrentXp >= XpOfLevel)
                LevelUp();

            gd.persistentData.playerData.playerXp = CurrentXp;
            gd.Save();
        }

        private void LevelUp()
        {
            CurrentXp -= XpOfLevel;
            gd.persistentData.playerData.playerLevel++;

            var hasPrestigeLevel = Analytics.GetGroupForABTest("prestigeLevel") != 0;

            // The prestige tutorial starts at level 15 for players in a non-zero prestigeLevel
            // test group, otherwise at prestigeMinLevel[0], and only from MainTutorialFinished.
            if (gd.persistentData.playerData.playerLevel >=
                (hasPrestigeLevel ? 15 : gd.staticData.playerData.prestigeMinLevel[0]) &&
                gd.persistentData.persistentPlayerData.tutorialState == TutorialState.MainTutorialFinished)
            {
                gd.persistentData.persistentPlayerData.tutorialState++;
                UiController.Instance.ShowScreen<TutorialScreenController>().SetTutorial();
            }

            CalculateXpOfCurrentLevel();
            levelGenerator.UpdateSlots();
            AnalyticsWrapper.LogEvent("playerLevelUp", null);
        }

        private void CalculateXpOfCurrentLevel()
        {
            // Example: xpModifier 1.2 at level 2 gives floor(1.44 × 1000 − 1000) = 440 XP for that
            // level.
            XpOfLevel = Mathf.FloorToInt(
                Mathf.Pow(xpModifier, gd.persistentData.playerData.playerLevel) * 1000f - 1000f);
        }

        public float CalculateXpPercentage()
        {
            return (float) CurrentXp / XpOfLevel;
        }

        #endregion
    }
}
