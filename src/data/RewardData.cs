/*
 * Base of daily and spin rewards: amount, RewardType kind, subtype id.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class RewardData
    {
        public float amount;
        public int subTypeId;
        public RewardType typeId;
    }
}
