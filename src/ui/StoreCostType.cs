namespace mobi.garnodor.ui
{
    /// <summary>
    /// Locked is first so that an item without data yet counts as locked, not as an ad item.
    /// </summary>
    public enum StoreCostType
    {
        Locked,
        Gold,
        Crystal,
        Ad,
        AdTurnedGold
    }
}
