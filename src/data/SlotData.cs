/*
 * Static layout of one slot, read from JSON; GameDataController copies its instanceId into a saved
 * SlotInstance.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.data
{
    [Serializable]
    public class SlotData
    {
        public float highlightPosX;
        public float highlightPosY;
        public int instanceId;
        public int level;
        public float posX;
        public float posY;
        public float slotRot;
        public float textPosX;
        public float textPosY;
    }
}
