/*
 * Saved enemy progress; offline simulation in GameDataController advances enemyLevel and
 * enemySubLevel.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class EnemyInstance
    {
        public int enemyIndex;
        public int enemyLevel;
        public int enemySubLevel;
        public bool stuckAtBoss;
    }
}
