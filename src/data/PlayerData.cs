/*
 * PrestigeInstancePlayerData holds the values that ResetPlayerData rebuilds; PersistentPlayerData
 * holds counters it leaves alone, such as prestigeCount.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.data
{
    [Serializable]
    public class PrestigeInstancePlayerData
    {
        public DateTime lastActiveTime;
        public int maxMergeLevel;

        public double playerGold;
        public int playerLevel;
        public int playerXp;
        /// <summary>
        /// In seconds; each resume takes the idle time off it, and while it is above zero, weapon
        /// DPS is doubled.
        /// </summary>
        public float speedBoostDuration;
        public float weaponsDamageMultiplier;
    }

    [Serializable]
    public class PersistentPlayerData
    {
        public int lifetimeMaxWave;
        public int lifetimeMaxWeaponLevel;
        public int prestigeCount;
        public TutorialState tutorialState;
        public bool gameRated;
    }
}
