/*
 * Builds the daily reward strip with one entry per configured day. Each entry's prefab depends on
 * whether that day is already earned, is the current day, or is still ahead.
 */
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class DailyRewardScreenController : BaseScreenController
    {
        public RectTransform Container;
        public GameObject CurrentRewardPrefab;

        public GameObject EarnedRewardPrefab;

        public GameObject UnearnedRewardPrefab;

        public void UpdateWithDailyRewardItems(int earnedDayCount)
        {
            var gd = data.GameDataController.Instance;
            for (var i = 0; i < gd.staticData.dailyRewards.Length; i++)
            {
                GameObject go;
                // With earnedDayCount 2 and seven rewards, days 1–2 use the earned prefab, day 3
                // the current one and days 4–7 the unearned one. A count at or past the length
                // leaves no current day.
                if (i < earnedDayCount)
                {
                    go = Instantiate(EarnedRewardPrefab, Container);
                }
                else if (i == earnedDayCount)
                {
                    go = Instantiate(CurrentRewardPrefab, Container);
                }
                else go = Instantiate(UnearnedRewardPrefab, Container);

                go.GetComponent<DailyRewardItemController>().UpdateWithData(i + 1, gd.staticData.dailyRewards[i]);
            }
        }
    }
}
