/*
 * Saved state of one placed weapon, keyed by instanceId in WeaponsDict.
 */
using UnityEngine;
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class WeaponInstance
    {
        public int instanceId;
        public bool isCrateOpened;
        [NonSerialized] public GameObject model;
        public int slotId;

        public int typeId;

        public bool IsOnPlatform()
        {
            // Slot ids of 200 and above count as platform slots, and only their weapons add to
            // DPS.
            return slotId >= 200;
        }
    }
}
