/*
 * Tuning values read from static JSON; GameDataController's cost and damage formulas raise the
 * modifiers here to powers.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.data
{
    [Serializable]
    public class MiscData
    {
        public float baseMergeXp;
        public float baseNewMergeXp;
        public float baseWeaponCost;
        /// <summary>
        /// Raised to the power of typeId in GetWeaponBaseCost.
        /// </summary>
        public float baseWeaponCostModifier;
        public float baseWeaponDps;
        /// <summary>
        /// Raised to the power of typeId in GetWeaponDamage.
        /// </summary>
        public float baseWeaponModifier;

        public float buyWeaponWithAdPeriod; //in minutes

        public float crateSpawnPeriod;
        public float crateUpgradeChance;

        public float giftChestSpawnTimeMax;
        public float giftChestSpawnTimeMin;
        public int[] mergeSlotPerLevel;
        public float mergeXpModifier;

        public float offlineCrateSpawnPeriod;
        public int[] platformSlotPerLevel;
        public float speedBoostDurationPerItem;
        public float speedBoostMaxDuration;
        /// <summary>
        /// Raised to the power of copies bought in GetWeaponInstanceCost.
        /// </summary>
        public float weaponCostModifier;
    }
}
