/*
 * Shows the prestige bonus percentage after a prestige and keeps the close button inactive for the
 * first two seconds each time the screen opens.
 */
using System.Collections;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using UnityEngine;

namespace mobi.garnodor.screen
{
    public class PrestigeDoneScreen : BaseScreenController
    {
        /// <summary>
        /// Description parameters.
        /// </summary>
        public LocalizationParamsManager DescriptionParamsManager;

        public GameButton CloseButton;

        private void OnDisable()
        {
            // Reset on close so the delay in EnableButtonsRoutine applies again on the next
            // opening.
            CloseButton.interactable = false;
        }

        public override void OnEnable()
        {
            base.OnEnable();
            StartCoroutine(EnableButtonsRoutine());
            DescriptionParamsManager.SetParameterValue("BoostPercentage",
                GameDataController.Instance.CalculatePrestigeBonusPercentage().ToString());
        }

        private IEnumerator EnableButtonsRoutine()
        {
            yield return new WaitForSeconds(2f);
            CloseButton.interactable = true;
        }
    }
}
