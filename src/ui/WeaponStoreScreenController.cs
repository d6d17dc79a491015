/*
 * Fills the store screen with one item row per static weapon and checks the tutorial state shortly
 * after each enable. Rows are created in the order of the static weapons array, and the first row
 * is kept for the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class WeaponStoreScreenController : BaseScreenController
    {
        public RectTransform Container;
        public GameObject FirstItemForTutorial;

        public GameObject WeaponStoreItemPrefab;

        public override void OnEnable()
        {
            StartCoroutine(CheckTutorialRoutine());
            base.OnEnable();
        }

        IEnumerator CheckTutorialRoutine()
        {
            // Waits 0.1 s before reading the tutorial state, then moves it one step past
            // StoreButton and refreshes the tutorial screen.
            yield return new WaitForSeconds(0.1f);
            var gd = GameDataController.Instance;
            if (gd.persistentData.persistentPlayerData.tutorialState == TutorialState.StoreButton)
            {
                gd.persistentData.persistentPlayerData.tutorialState++;
                UiController.Instance.GetComponentInChildren<TutorialScreenController>().SetTutorial();
            }
        }

        public void UpdateWithWeaponStoreItems()
        {
            var gd = GameDataController.Instance;
            // Each call instantiates new rows under Container, and only the row for array index 0
            // becomes FirstItemForTutorial.
            for (var i = 0; i < gd.staticData.weapons.Length; i++)
            {
                var weaponData = gd.staticData.weapons[i];
                var go = Instantiate(WeaponStoreItemPrefab, Container);
                go.GetComponent<WeaponStoreItemController>().UpdateWithData(weaponData);
                if (i == 0)
                {
                    FirstItemForTutorial = go;
                }
            }
        }
    }
}
