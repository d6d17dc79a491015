/*
 * A serializable record of a store item: its product id, category, price and amount.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class StoreItemData
    {
        public double amount;
        public StoreCategoryType categoryType;
        public float price;
        public int productTypeId;
    }
}
