/*
 * Confirmation screen for prestige that shows the bonus percentage the player will get and reveals
 * its two buttons only after a two-second delay. Confirming calls Prestige on the object tagged
 * GameController and then hides all screens.
 */
using System.Collections;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using UnityEngine;

namespace mobi.garnodor.screen
{
    public class PrestigeConfirmationScreen : BaseScreenController
    {
        /// <summary>
        /// Description parameters.
        /// </summary>
        public LocalizationParamsManager DescriptionParamsManager;

        public GameButton PrestigeButton;
        public GameButton ContinueGameButton;

        private void OnDisable()
        {
            // The buttons are hidden when the screen closes, so the two-second reveal in
            // EnableButtonsRoutine starts over each time it opens.
            PrestigeButton.gameObject.SetActive(false);
            ContinueGameButton.gameObject.SetActive(false);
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
            PrestigeButton.gameObject.SetActive(true);
            ContinueGameButton.gameObject.SetActive(true);
        }

        public void OnPrestigeConfirmationButtonClicked()
        {
            // Looked up by tag on every click, so an object tagged GameController carrying a
            // GameController component must exist in the scene.
            GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().Prestige();
            UiController.Instance.HideAllScreens();
        }
    }
}
