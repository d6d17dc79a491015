/*
 * Daily reward entry: inherits amount and reward kind, adds subTextId.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class DailyRewardData : RewardData
    {
        public int subTextId;
    }
}
