/*
 * Keeps the spin button and its label in step with saved spin data every frame. The button is
 * usable when bonus spins remain or the reset time has passed. In the same cases the ready label
 * shows; otherwise a localized hours-and-minutes countdown shows.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class SpinButtonController : MonoBehaviour
    {
        private const string ReadyStr = "READY";
        private GameButton button;

        private data.GameDataController gd;
        private GameObject readyLabel;
        private GameObject durationText;

        private float storedRemainingDurationInMinutes;

        private void Start()
        {
            readyLabel = transform.Find("ReadyLabel").gameObject;
            durationText = transform.Find("DurationText").gameObject;
            button = GetComponentInChildren<GameButton>();
            gd = data.GameDataController.Instance;
        }

        private void Update()
        {
            var spinResetTime = data.GameDataController.Instance.persistentData.timestampData.spinResetTime;
            var spinCount = gd.persistentData.inventoryData.bonusSpinCount;
            // The saved reset time is compared with local time from DateTime.Now.
            button.interactable = spinCount > 0 || spinResetTime < DateTime.Now;

            var remainingDuration = spinResetTime - DateTime.Now;
            var durationInMinutes = Mathf.Floor((float) remainingDuration.TotalMinutes);
            if (remainingDuration.TotalSeconds < 0 || spinCount > 0)
            {
                readyLabel.SetActive(true);
                durationText.SetActive(false);
                // Forgets the shown minute, so the countdown comes back as soon as it is due.
                storedRemainingDurationInMinutes = -1;
            }
            else
            {
                // The localization parameters are rewritten only when the whole minute changes,
                // not every frame. With 90.5 minutes left, the stored value becomes 90 and the
                // text gets 1 hour and 30 minutes.
                if (!durationInMinutes.Equals(storedRemainingDurationInMinutes))
                {
                    storedRemainingDurationInMinutes = durationInMinutes;

                    var locParams = durationText.GetComponent<I2.Loc.LocalizationParamsManager>();
                    // TimeSpan.Hours is the hours part within a day, from 0 to 23, so whole days
                    // do not appear in the shown value.
                    locParams.SetParameterValue("Hours", Mathf.FloorToInt(remainingDuration.Hours).ToString());
                    locParams.SetParameterValue("Minutes",
                        Mathf.FloorToInt(remainingDuration.Minutes).ToString());
                    readyLabel.gameObject.SetActive(false);
                    durationText.gameObject.SetActive(true);
                }
            }
        }
    }
}
