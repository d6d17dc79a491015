/*
 * Runs a two-tab currency store. Each time it is enabled it rebuilds both item lists from static
 * data and opens the crystal tab. Every item goes into the gold or the crystal container and gets
 * its own item controller. The toggle callbacks and the Activate methods choose the visible panel
 * and keep the tab buttons' on state in step.
 */
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class CurrencyStoreScreenController : BaseScreenController
    {
        public TabButton CrystalButton;

        public RectTransform CrystalPanel;
        public RectTransform CrystalPanelContainer;

        public GameObject CurrencyStoreItemPrefab;

        public TabButton GoldButton;

        public RectTransform GoldPanel;
        public RectTransform GoldPanelContainer;

        public override void OnEnable()
        {
            UpdateWithStoreItems();
            ActivateCrystalPanel();
            base.OnEnable();
        }

        /// <summary>
        /// Acts only when this toggle turns on; the other tab turning off is ignored, so the switch
        /// follows the tab that was selected.
        /// </summary>
        public void OnGoldToggleChanged(bool value)
        {
            if (value)
            {
                ActivateGoldPanel();
            }
        }

        public void OnCrystalToggleChanged(bool value)
        {
            if (value)
            {
                ActivateCrystalPanel();
            }
        }

        public void ActivateGoldPanel()
        {
            GoldPanel.gameObject.SetActive(true);
            CrystalPanel.gameObject.SetActive(false);
            // Setting isOn keeps the tab button in step when a panel is opened from code, as
            // OnEnable does for the crystal tab.
            GoldButton.isOn = true;
        }

        public void ActivateCrystalPanel()
        {
            GoldPanel.gameObject.SetActive(false);
            CrystalPanel.gameObject.SetActive(true);
            CrystalButton.isOn = true;
        }

        public void UpdateWithStoreItems()
        {
            // Old entries are removed first, so repeated enables do not stack copies of every
            // item.
            ClearItems(GoldPanelContainer);
            ClearItems(CrystalPanelContainer);

            foreach (var item in data.GameDataController.Instance.staticData.storeItems)
            {
                Transform container;
                // Any item not in the Gold category goes to the crystal list, whatever its
                // category.
                if (item.categoryType == StoreCategoryType.Gold) container = GoldPanelContainer;
                else container = CrystalPanelContainer;

                var go = Instantiate(CurrencyStoreItemPrefab, container);
                go.GetComponent<CurrencyStoreItemController>().UpdateWithData(item);
            }
        }

        private void ClearItems(RectTransform container)
        {
            foreach (Transform child in container)
            {
                // Unity delays Destroy until the end of the frame, so removing children while this
                // loop iterates over them does not upset the loop.
                Destroy(child.gameObject);
            }
        }
    }
}
