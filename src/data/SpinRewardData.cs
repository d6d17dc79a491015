using System;

namespace mobi.garnodor.data
{
    /// <summary>
    /// A slice of the daily spin wheel; weight is its chance of being picked.
    /// </summary>
    [Serializable]
    public class SpinRewardData : RewardData
    {
        public float weight;
    }
}
