/*
 * Plain session values held in public fields with no methods, so each field starts at zero or
 * false until other code writes it.
 */
namespace mobi.garnodor.data
{
    /// <summary>
    /// Values kept only for the current session; never saved.
    /// </summary>
    public class TempData
    {
        public float bossTimer;
        public double curEnemyHp;
        public double currentWeaponCost;
        public bool isWeaponDragging;
        public float modifiedOfflineDuration;
        public float offlineDuration;
        public double offlineEarnings;
        public int passedLevelCount;
        public bool pausedByAd;
        public float realtimeSinceStartup;
        public bool showRateScreen;
        public int tapCount;
    }
}
