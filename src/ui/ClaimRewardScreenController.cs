/*
 * Shows a pending reward with its amount, its tripled amount and an icon, and grants it when the
 * screen goes away. UpdateWithData stores the reward and fills the texts, but the grant itself
 * happens in OnDisable. Closing by button and finishing the bonus ad both pass through that grant.
 * Watching the ad triples the stored amount before the screens are hidden, so the grant then uses
 * the larger amount. The rewardClaimed flag is cleared on each enable and keeps the grant to one
 * per showing.
 */
using System;
using GoogleMobileAds.Api;
using I2.Loc;
using mobi.garnodor.data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class ClaimRewardScreenController : BaseScreenController
    {
        public TextMeshProUGUI IncreasedRewardText;
        private RewardData reward;

        private bool rewardClaimed;

        public TextMeshProUGUI RewardText;

        public Image RewardVisual;

        public override void OnEnable()
        {
            base.OnEnable();
            rewardClaimed = false;
            // The handler is added here and removed in OnDisable, so only an enabled screen reacts
            // to a finished rewarded ad, and re-enabling does not add a second handler.
            RewardBasedVideoAd.Instance.OnAdRewarded += OnIncreasedAmountRewarded;
        }

        private void OnDisable()
        {
            RewardBasedVideoAd.Instance.OnAdRewarded -= OnIncreasedAmountRewarded;
            if (!rewardClaimed)
            {
                rewardClaimed = true;
                AnalyticsWrapper.LogEvent("giftClaimed");
                RewardManager.Instance.ClaimReward(reward, false);
            }
        }

        public void UpdateWithData(RewardData data)
        {
            AudioController.Instance.Play(SfxType.Reward, 0.3f);

            reward = data;

            var typeStr = "";
            // Any type other than these three throws, and by then the sound has already played and
            // the reward is already stored.
            switch (data.typeId)
            {
                case RewardType.Gold:
                    typeStr = ScriptLocalization.Coins;
                    break;
                case RewardType.Speed:
                    typeStr = ScriptLocalization.Speed;
                    break;
                case RewardType.LuckySpin:
                    typeStr = ScriptLocalization.DailyRewardLuckySpin;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RewardText.text =
                $"{NumericalFormatter.Format(RewardManager.Instance.GetRewardAmount(data.amount))} {typeStr}";
            // Shows what the ad would give: with amount 100 the two texts read
            // GetRewardAmount(100) and GetRewardAmount(300), which matches the tripling in
            // OnIncreasedAmountRewarded.
            IncreasedRewardText.text =
                $"{NumericalFormatter.Format(RewardManager.Instance.GetRewardAmount(data.amount * 3))}";

            // The sprite name is the type's enum name followed by the sub-type value, so Gold with
            // sub-type 2 gives Gold2.
            var visualStr = $"{data.typeId}{data.subTypeId}";
            RewardVisual.sprite = AtlasRepository.Instance.ScreenAtlas.GetSprite(visualStr);
        }

        public void OnClaimRewardButtonClicked()
        {
            UiController.Instance.HideAllScreens();
        }

        public void OnWatchAdButtonClicked()
        {
            AnalyticsWrapper.LogEvent("increasedGiftAmountAdClicked");
            Ad.Instance.ShowAd();
        }

        private void OnIncreasedAmountRewarded(object sender, Reward e)
        {
            AnalyticsWrapper.LogEvent("increasedGiftAmountAdRewarded");
            // The amount is tripled before the screens are hidden so that the grant in OnDisable
            // uses the larger amount.
            reward.amount *= 3;
            UiController.Instance.HideAllScreens();
        }
    }
}
