/*
 * Single enemy settings block held by StaticData.enemyData; [Serializable] lets its public fields
 * load from data.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class EnemyData
    {
        public float bossCoef;
        public float bossXp1;
        public float bossXp2;
        public float bossXp3;
        public float bossXp4;
        public int packCount;
        public float timeToBeatBoss;
    }
}
