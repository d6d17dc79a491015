/*
 * Saved crystal count and spin state; UpdateCrystal changes playerCrystal and raises
 * CrystalChanged.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class InventoryData
    {
        public int bonusSpinCount;
        public bool dailySpinUsed;
        public int playerCrystal;
    }
}
