namespace mobi.garnodor.data
{
    /// <summary>
    /// The names are also sprite names, so they must not change.
    /// </summary>
    public enum RewardType
    {
        Gold,
        Crystal,
        Speed,
        LuckySpin,
        Weapon
    }
}
