namespace mobi.garnodor
{
    /// <summary>
    /// Normal is first so that a projectile whose type was never set still deals damage.
    /// </summary>
    public enum ProjectileHitType
    {
        Normal,
        Weapon,
        Player
    }
}
