using System;

namespace mobi.garnodor.data
{
    /// <summary>
    /// Fixed player tuning (StaticData.playerData); the saved player state is in PlayerData.cs.
    /// </summary>
    [Serializable]
    public class StaticPlayerData
    {
        public int baseXp;
        public float baseWeaponDamage;
        public float damageModifier;
        public int[] prestigeMinLevel;
        public float[] weaponsDamageMultiplierPerPrestige;
        public float xpModifier;
    }
}
