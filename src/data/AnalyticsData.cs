/*
 * Lifetime and current-prestige start times and active durations; a new PersistentData starts both
 * now, with zero durations.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class AnalyticsData
    {
        public float currentPrestigeActiveDuration;
        public DateTime firstCurrentPrestigePlayTime;

        public DateTime firstLifetimePlayTime;
        public float lifetimeActiveDuration;
    }
}
