/*
 * Saved times for daily login, spin reset and the store's ad cooldown, which ends at
 * buyWeaponWithAdTime.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class TimestampData
    {
        public DateTime buyWeaponWithAdTime;
        public DateTime firstDailyLoginTime;
        public DateTime lastDailyLoginTime;
        public DateTime spinResetTime;
    }
}
