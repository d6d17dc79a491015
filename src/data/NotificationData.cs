/*
 * Saved notification ids, created empty with a new save.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class NotificationData
    {
        public int inactiveId;
        public int offlineEarningsLimitId;
    }
}
