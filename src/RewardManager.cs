/*
 * Grants daily login rewards and applies reward items. On Start it compares today with the saved
 * first and last daily login dates to grant, skip or restart the streak, then writes both dates
 * back and saves. ClaimReward applies one reward by type and scales gold by the current enemy gold
 * value.
 */
using System;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using UnityEngine;

namespace mobi.garnodor
{
    public class RewardManager : MonoBehaviour
    {
        public static RewardManager Instance;
        public DailyRewardScreenController DailyRewardScreen;
        private GameDataController gd;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            gd = GameDataController.Instance;

            CheckDailyReward();
        }

        private void CheckDailyReward()
        {
            var firstTimeStamp = gd.persistentData.timestampData.firstDailyLoginTime;
            var lastTimeStamp = gd.persistentData.timestampData.lastDailyLoginTime;


            //sanity check
            if ((DateTime.Now - firstTimeStamp).Days > 2000)
            {
                firstTimeStamp = DateTime.Now.Date;
                lastTimeStamp = DateTime.Now.Date;
            }
            else
                //daily reward to claim
            if ((DateTime.Now - lastTimeStamp).Days == 1)
            {
                lastTimeStamp = DateTime.Now.Date;
                if ((DateTime.Now - firstTimeStamp).Days > 30)
                {
                    // Moving the first date back ten years pushes the next check past 2000 days,
                    // so the streak restarts from that day.
                    firstTimeStamp = firstTimeStamp.AddYears(-10);
                }
                else
                {
                    // Example: first login on day 1 and today on day 3 gives 2, so dailyRewards[1]
                    // is granted.
                    GiveDailyReward((lastTimeStamp - firstTimeStamp).Days);
                }
            }
                //user missed days, reset firsttimestamp and lasttimestamp
                //and dont give any reward.
            else if ((DateTime.Now - lastTimeStamp).Days > 1)
            {
                firstTimeStamp = DateTime.Now.Date;
                lastTimeStamp = DateTime.Now.Date;
            }

            // Saved here too: a claim above saved before these were written back.
            gd.persistentData.timestampData.firstDailyLoginTime = firstTimeStamp;
            gd.persistentData.timestampData.lastDailyLoginTime = lastTimeStamp;
            gd.Save();
        }

        private void GiveDailyReward(int days)
        {
            // days is one-based. Streaks reach at most 30 days here, so dailyRewards needs at
            // least 30 entries.
            var dailyReward = gd.staticData.dailyRewards[days - 1];
            ClaimReward(dailyReward);
            DailyRewardScreen.UpdateWithDailyRewardItems(days - 1);
            UiController.Instance.ShowDailyRewardScreen();
        }

        public double GetRewardAmount(double baseAmount)
        {
            var gd = GameDataController.Instance;
            return baseAmount * gd.CalculateEnemyGold(gd.persistentData.enemyData.enemyLevel,
                gd.staticData.enemyData.packCount);
        }

        public void ClaimReward(RewardData reward, bool isDouble = false)
        {
            var gd = GameDataController.Instance;

            var multiplier = isDouble ? 2f : 1f;

            switch (reward.typeId)
            {
                case RewardType.Gold:
                    // Gold is amount × multiplier × CalculateEnemyGold, the same scaling
                    // GetRewardAmount uses, so gold rewards follow the enemy level.
                    gd.UpdateGold(reward.amount * multiplier * gd.CalculateEnemyGold(
                                      gd.persistentData.enemyData.enemyLevel, gd.staticData.enemyData.packCount));
                    break;
                case RewardType.Crystal:
                    // Crystal and spin counts are truncated: 2.5 doubled gives 5, and 1.5 single
                    // gives 1.
                    gd.UpdateCrystal((int) (reward.amount * multiplier));
                    break;
                case RewardType.Speed:
                    // Example: 300 per item, a cap of 1800, 1700 left and amount 1 give min(1800,
                    // 2000) = 1800.
                    gd.persistentData.playerData.speedBoostDuration = Mathf.Min(
                        gd.staticData.miscData.speedBoostMaxDuration,
                        gd.persistentData.playerData.speedBoostDuration +
                        gd.staticData.miscData.speedBoostDurationPerItem * (int) (reward.amount * multiplier));
                    break;
                case RewardType.LuckySpin:
                    gd.persistentData.inventoryData.bonusSpinCount += (int) (reward.amount * multiplier);
                    break;
                default:
                    // An unknown type throws before Save, so nothing is saved for it.
                    throw new ArgumentOutOfRangeException();
            }

            gd.Save();
        }
    }
}
