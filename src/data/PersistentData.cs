/*
 * Holds everything written to the save file, grouped by area, plus the slot and weapon
 * collections. The constructor fills the grouped parts with starting values, such as 2000 gold, 20
 * crystals and enemy level 1, but leaves the collections null, so LoadPersistentData creates them
 * for a new save. SlotsDict is rebuilt from both slot lists on each start. The Reset methods
 * return fresh player and enemy parts with the same starting values as the constructor and change
 * nothing themselves, so callers must assign the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace mobi.garnodor.data
{
    [Serializable]
    public class PersistentData
    {
        public AnalyticsData analyticsData;
        public EnemyInstance enemyData;

        public InventoryData inventoryData;
        public NotificationData notificationData;
        public PersistentPlayerData persistentPlayerData;
        public PrestigeInstancePlayerData playerData;
        public TimestampData timestampData;

        public List<SlotInstance> PlatformSlots { get; set; }

        public List<SlotInstance> MergeSlots { get; set; }

        /// <summary>
        /// Keyed by weapon instanceId, which SlotInstance.weaponInstanceId refers to.
        /// </summary>
        public Dictionary<int, WeaponInstance> WeaponsDict { get; set; }

        /// <summary>
        /// Keyed by weapon typeId; InitWeaponsStoreDict adds any missing type.
        /// </summary>
        public Dictionary<int, WeaponStoreInstance> WeaponsStoreDict { get; set; }

        /// <summary>
        /// Holds the same SlotInstance objects as the two lists, so changing a slot through either
        /// view changes both.
        /// </summary>
        public Dictionary<int, SlotInstance> SlotsDict { get; set; }

        public PrestigeInstancePlayerData ResetPlayerData()
        {
            return new PrestigeInstancePlayerData
            {
                playerXp = 0,
                playerLevel = 1,
                maxMergeLevel = 1,
                playerGold = 2000,
                lastActiveTime = System.DateTime.Now,
                weaponsDamageMultiplier = 1f,
                speedBoostDuration = 0
            };
        }

        public EnemyInstance ResetEnemyData()
        {
            return new EnemyInstance()
            {
                enemyLevel = 1,
                enemySubLevel = 1,
                stuckAtBoss = false
            };
        }

        public PersistentData()
        {
            analyticsData = new AnalyticsData()
            {
                firstLifetimePlayTime = DateTime.Now,
                firstCurrentPrestigePlayTime = DateTime.Now,
                lifetimeActiveDuration = 0,
                currentPrestigeActiveDuration = 0
            };
            enemyData = new EnemyInstance()
            {
                enemyLevel = 1,
                enemySubLevel = 1,
                stuckAtBoss = false
            };
            inventoryData = new InventoryData()
            {
                playerCrystal = 20,
                bonusSpinCount = 0
            };
            notificationData = new NotificationData();
            persistentPlayerData = new PersistentPlayerData()
            {
                prestigeCount = 0,
                lifetimeMaxWave = 0,
                lifetimeMaxWeaponLevel = 0,
                tutorialState = TutorialState.Welcome1,
                gameRated = false
            };
            playerData = new PrestigeInstancePlayerData
            {
                playerXp = 0,
                playerLevel = 1,
                maxMergeLevel = 1,
                playerGold = 2000,
                lastActiveTime = System.DateTime.Now,
                weaponsDamageMultiplier = 1f,
                speedBoostDuration = 0
            };
            timestampData = new TimestampData
            {
                firstDailyLoginTime = DateTime.Now.Date.AddYears(-10),
                lastDailyLoginTime = DateTime.Now.Date,
                spinResetTime = DateTime.Now,
                buyWeaponWithAdTime = DateTime.Now
            };
        }
    }
}
