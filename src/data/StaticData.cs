using System;

namespace mobi.garnodor.data
{
    /// <summary>
    /// The game's fixed tables, loaded from Resources/data.json.
    /// </summary>
    [Serializable]
    public class StaticData
    {
        public DailyRewardData[] dailyRewards;
        public EnemyData enemyData;
        public SlotData[] mergeSlots;
        public MiscData miscData;
        public SlotData[] platformSlots;
        public StaticPlayerData playerData;
        public SpinRewardData[] spinRewards;
        public StoreItemData[] storeItems;
        public WeaponData[] weapons;

        /// <summary>
        /// Returns null when no weapon has that type id.
        /// </summary>
        public WeaponData GetWeaponDataByTypeId(int typeId)
        {
            foreach (var weapon in weapons)
            {
                if (weapon.typeId == typeId)
                    return weapon;
            }

            return null;
        }

        /// <summary>
        /// Returns null when no merge slot has that id.
        /// </summary>
        public SlotData GetMergeSlotDataById(int instanceId)
        {
            return FindSlot(mergeSlots, instanceId);
        }

        /// <summary>
        /// Returns null when no platform slot has that id.
        /// </summary>
        public SlotData GetPlatformSlotDataById(int instanceId)
        {
            return FindSlot(platformSlots, instanceId);
        }

        private static SlotData FindSlot(SlotData[] slots, int instanceId)
        {
            foreach (var slot in slots)
            {
                if (slot.instanceId == instanceId)
                    return slot;
            }

            return null;
        }
    }
}
