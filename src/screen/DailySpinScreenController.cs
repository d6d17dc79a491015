using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.screen
{
    /// <summary>
    /// Screen that spends the daily or a bonus spin, animates the wheel to a weighted random slice
    /// and then shows the reward to claim.
    /// </summary>
    public class DailySpinScreenController : BaseScreenController
    {
        private float anglePerItem;
        public List<AnimationCurve> AnimationCurves;
        private GameDataController gd;
        public GameObject GiftSlicePrefab;
        private int itemNumber;
        private float fullSpinCount;
        private RewardData reward;

        public TextMeshProUGUI RewardText;
        public Image RewardVisual;
        public Image RewardVisualContainer;
        private float[] rewardWeightTable;

        /// <summary>
        /// SpinButton
        /// </summary>
        public Button SpinButton;

        private GameObject spinner;
        public GameObject SpinModeContainer;
        public GameObject ClaimRewardModeContainer;
        private bool spinning;
        private Transform wheel;

        private void Start()
        {
            gd = GameDataController.Instance;
            spinner = transform.Find("SpinModeContainer/Spinner").gameObject;
            wheel = transform.Find("SpinModeContainer/Spinner/Wheel");
            CreateRewardWeightTable();
            spinning = false;
            // Slices are evenly spaced, so eight rewards give 45 degrees each; this must run after
            // the weight table exists because it reads its length.
            anglePerItem = 360f / rewardWeightTable.Length;
            CreateRewardObjects();
        }

        /// <summary>
        /// Closing the screen mid-spin still grants the picked reward, so a spin that was already
        /// paid for is never lost; the screen goes back to spin mode so it cannot be claimed again,
        /// and the wheel returns to its resting tilt.
        /// </summary>
        private void OnDisable()
        {
            if (spinning)
            {
                RewardManager.Instance.ClaimReward(reward, false);
                SpinMode();
            }

            spinning = false;
            wheel.eulerAngles = new Vector3(45f, 0f, 0f);
        }

        public override void OnEnable()
        {
            base.OnEnable();
            SpinButton.interactable = true;
        }

        /// <summary>
        /// Instantiates the gift slice prefabs evenly spaced around the wheel, sets their rotation and attaches the correct information and sprite
        /// </summary>
        private void CreateRewardObjects()
        {
            for (var i = 0; i < gd.staticData.spinRewards.Length; i++)
            {
                var item = gd.staticData.spinRewards[i];
                // Refills the same weights that CreateRewardWeightTable already wrote, so the
                // table must be allocated before this loop runs.
                rewardWeightTable[i] = item.weight;
                var slice = Instantiate(GiftSlicePrefab, wheel); // Make this slice a child of the wheel
                // Slice i is turned clockwise by i slices from a 22.5 degree start, which centres
                // slice 0 at the top when there are eight 45 degree slices.
                slice.transform.rotation = Quaternion.Euler(45f, 0f, 22.5f - i * anglePerItem);
                if (item.typeId == RewardType.Speed)
                {
                    slice.GetComponentInChildren<Localize>().PrimaryTermModifier = Localize.TermModification.ToUpper;
                    slice.GetComponentInChildren<Localize>().SetTerm("Speed");
                }

                // Getting the sprite name
                var spriteName = item.typeId.ToString();
                if (item.typeId == RewardType.Gold || item.typeId == RewardType.Crystal)
                {
                    // If Gold or Crystal then add on the subType
                    spriteName += item.subTypeId;
                    // Setting the reward number text
                    var amount = RewardManager.Instance.GetRewardAmount(item.amount); // get mulitplied amount
                    slice.GetComponentInChildren<TextMeshProUGUI>().text = NumericalFormatter.Format(amount);
                }

                // Setting the icon
                var spriteFromScreenAtlas = AtlasRepository.Instance.ScreenAtlas.GetSprite(spriteName);
                slice.transform.Find("GiftVisual").GetComponent<Image>().sprite = spriteFromScreenAtlas;
            }
        }

        /// <summary>
        /// Creates a list with the reward weights from game data controller for ease of access
        /// </summary>
        private void CreateRewardWeightTable()
        {
            rewardWeightTable = new float[gd.staticData.spinRewards.Length];
            for (var i = 0; i < gd.staticData.spinRewards.Length; i++)
            {
                var item = gd.staticData.spinRewards[i];
                rewardWeightTable[i] = item.weight;
            }
        }

        /// <summary>
        /// Uses up the daily or a bonus spin, spins the wheel, sets the spinning bool, and starts the coroutine
        /// </summary>
        public void OnSpinButtonPressed()
        {
            SpinButton.interactable = false;
            // A lapsed reset time means the free daily spin is used and the next one is a day
            // away; otherwise a stored bonus spin pays for it.
            if (gd.persistentData.timestampData.spinResetTime < DateTime.Now)
            {
                gd.persistentData.timestampData.spinResetTime = DateTime.Now.AddDays(1); // Set the spin reset time to a day after now
            }
            else
            {
                gd.persistentData.inventoryData.bonusSpinCount -= 1; // Remove a spin from storage
            }

            // The spin cost is saved before the animation starts, so quitting mid-spin cannot
            // refund it.
            gd.Save();
            if (!spinning)
            {
                // Pick the amount of spins around the wheel
                fullSpinCount = UnityEngine.Random.Range(4, 6);

                // Calculate the prize item given the weights
                itemNumber = Utils.WeightedRandom(rewardWeightTable);

                // Pick a random amount of degrees to rotate within the item slice
                var randomOffset = UnityEngine.Random.Range(0f, 1f) * anglePerItem;

                // Calculate the max angle.
                // Full spins + angle correction to account for the 22.5 degree starting offset + small random spin within item slice
                var maxAngle = 360f * fullSpinCount + (7 - itemNumber + 1) * anglePerItem + randomOffset;

                // Tag the reward for the next screen based on the item number
                reward = gd.staticData.spinRewards[itemNumber];

                // Pass variables to the coroutine
                StartCoroutine(SpinTheWheel(2f * fullSpinCount, maxAngle));
            }
        }

        /// <summary>
        /// Handles the animation for the wheel spinning
        /// </summary>
        /// <param name="time">The time the spin should take</param>
        /// <param name="maxAngle">The final maximum angle of the wheel</param>
        private IEnumerator SpinTheWheel(float time, float maxAngle)
        {
            spinning = true;
            AnalyticsWrapper.LogEvent("dailySpinUsed");
            var timer = 0f;
            var startAngle = wheel.eulerAngles.z;
            // Adding the start angle and subtracting it again below keeps the final pose relative
            // to where the wheel already sits.
            maxAngle += startAngle;
            var animationCurveNumber = UnityEngine.Random.Range(0, AnimationCurves.Count);

            // Animation loop
            var spinAngle = 0f;
            while (timer < time)
            {
                // The chosen curve maps 0..1 of elapsed time to the share of the total angle, so
                // it has to end at 1 for the wheel to reach maxAngle.
                var angle = maxAngle * AnimationCurves[animationCurveNumber].Evaluate(timer / time);
                var prevAngle = wheel.eulerAngles.z;
                wheel.eulerAngles = new Vector3(45f, 0f, -angle + startAngle);

                // A tick plays each time the wheel passes about 45 degrees; an Euler wrap between
                // 0 and 360 adds a large jump and triggers an extra tick.
                spinAngle += Mathf.Abs(wheel.eulerAngles.z - prevAngle);
                if (spinAngle > 45.0f)
                {
                    spinAngle = 0.0f;
                    AudioController.Instance.Play(SfxType.Spin, 0.2f);
                }

                timer += Time.deltaTime;
                yield return 0;
            }

            // Sets to max angle in case the wheel ends short
            wheel.eulerAngles = new Vector3(45f, 0f, -maxAngle + startAngle);

            // This pause lets the player see the stopped wheel before the reward panel appears.
            yield return new WaitForSeconds(1.2f);
            AudioController.Instance.Play(SfxType.Reward, 0.3f);
            ClaimRewardMode(); // Switch mode to claim reward

            // Tweening the reward box and the reward visual to display winning prize
            RewardVisualContainer.transform.localScale = Vector3.zero;
            float t = 0.0f;
            // The reward box scales from 0 to 1 over about 0.2 seconds, since t grows at 5 per
            // second and is clamped to 1.
            while (t < 1f)
            {
                t += 5f * Time.deltaTime;
                if (t > 1f)
                {
                    t = 1f;
                }

                RewardVisualContainer.transform.localScale = new Vector3(t, t, t);
                yield return null;
            }

            // The spinning flag clears only after the reveal ends, so closing during the reveal
            // still pays out through OnDisable.
            spinning = false;
            SpinButton.interactable = true;
        }

        /// <summary>
        /// Switches modes to allow the player to view their reward and close the screen
        /// </summary>
        private void ClaimRewardMode()
        {
            // Setting the title of the reward box to the different possible outcomes
            var text = "";
            // Gold, Crystal, Speed and LuckySpin have titles; any other reward type throws here.
            switch (reward.typeId)
            {
                case RewardType.Gold:
                    text = NumericalFormatter.Format(RewardManager.Instance.GetRewardAmount(reward.amount)) + " " +
                           ScriptLocalization.Coins;
                    break;
                case RewardType.Crystal:
                    text = NumericalFormatter.Format(reward.amount);
                    break;
                case RewardType.Speed:
                    text = ScriptLocalization.Speed;
                    break;
                case RewardType.LuckySpin:
                    text = ScriptLocalization.DailyRewardLuckySpin;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RewardText.text = text;

            // Setting the icon of the reward box to the reward sprite
            var spriteName = reward.typeId.ToString();
            if (reward.typeId == RewardType.Gold || reward.typeId == RewardType.Crystal)
            {
                // If Gold or Crystal then add on the subType
                spriteName += reward.subTypeId;
            }

            RewardVisual.sprite = AtlasRepository.Instance.ScreenAtlas.GetSprite(spriteName);
            ClaimRewardModeContainer.SetActive(true);
            SpinModeContainer.SetActive(false);
        }

        private void SpinMode()
        {
            ClaimRewardModeContainer.SetActive(false);
            SpinModeContainer.SetActive(true);
            // When no spin remains the button stays disabled even though the screen returns to
            // spin mode.
            SpinButton.interactable = CanSpin();
        }

        public void OnClaimRewardButtonClicked()
        {
            RewardManager.Instance.ClaimReward(reward, false);
            SpinMode();
            if (!CanSpin())
            {
                UiController.Instance.HideAllScreens(); //close this if no more spins left.
            }
        }

        private bool CanSpin()
        {
            return gd.persistentData.timestampData.spinResetTime < DateTime.Now ||
                   gd.persistentData.inventoryData.bonusSpinCount > 0;
        }
    }
}
