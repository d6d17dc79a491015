/*
 * Static stats of one weapon type from JSON; GetWeaponDamage expects each entry's array position
 * to equal its typeId.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.data
{
    [Serializable]
    public class WeaponData
    {
        public float critChance;
        public float critMultiplier;
        public int level;
        public string name;
        public float rateOfFire;
        public int typeId;
    }
}
