/*
 * Saved state of one slot: weaponInstanceId is a key into WeaponsDict, or -1 when the slot is
 * empty.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.data
{
    [Serializable]
    public class SlotInstance
    {
        public int instanceId;
        /// <summary>
        /// Not saved, so it is null after loading.
        /// </summary>
        [NonSerialized] public GameObject model;
        public int weaponInstanceId;

        public bool IsEmpty()
        {
            return weaponInstanceId == -1;
        }

        public void EmptySlot()
        {
            weaponInstanceId = -1;
        }

        public void AssignToSlot(int weaponId)
        {
            weaponInstanceId = weaponId;
        }
    }
}
