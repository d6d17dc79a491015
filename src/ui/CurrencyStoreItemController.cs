/*
 * Fills one store entry from its data and starts the matching purchase when it is clicked. The
 * product id is cast to a product enum, which names the icon sprite and is also passed to the
 * purchase call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class CurrencyStoreItemController : MonoBehaviour
    {
        public TextMeshProUGUI AmountText;
        public TextMeshProUGUI CostText;
        public Image CrystalBg;
        private int crystalCost;
        private data.StoreItemData data;
        public Image GoldBg;
        private double goldCost;
        private InAppPurchases.StoreProduct storeProduct;
        public Image Visual;

        public void UpdateWithData(data.StoreItemData data)
        {
            this.data = data;
            storeProduct = (InAppPurchases.StoreProduct) data.productTypeId;
            Visual.sprite = AtlasRepository.Instance.ScreenAtlas.GetSprite(storeProduct.ToString());
            // One background shows for the Gold category and the other for Crystal; any other
            // category leaves both hidden.
            GoldBg.gameObject.SetActive(data.categoryType == StoreCategoryType.Gold);
            CrystalBg.gameObject.SetActive(data.categoryType == StoreCategoryType.Crystal);
            AmountText.text = NumericalFormatter.Format(data.amount);
            // The F format is fixed-point with two decimals by default, so a price of 5 shows as
            // 5.00, with the separator set by the culture.
            CostText.text = data.price.ToString("F");
        }

        public void OnPurchaseItemClicked()
        {
            InAppPurchases.Instance.BuyStoreProduct(storeProduct);
        }
    }
}
