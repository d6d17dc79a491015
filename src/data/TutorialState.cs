namespace mobi.garnodor.data
{
    /// <summary>
    /// Tutorial steps in the order they are played; the tutorial moves on with ++, so every step
    /// that ++ reaches must directly follow the step before it. Welcome3 and EnemyPack are only
    /// thresholds and sit where no ++ lands. Saved as a number, so the order is part of the save
    /// format.
    /// </summary>
    public enum TutorialState
    {
        Welcome1,
        Welcome2,
        PurchaseWeapon1,
        PurchaseWeapon2,
        MergeWeapons1,
        MergeWeapons2,
        Placement1,
        Placement2,
        CrateSpawn,
        StoreButton,
        PurchaseFromStore,
        TapExplanation,
        Welcome3,
        EnemyPack,
        MainTutorialFinished,
        Prestige1,
        Prestige2,
        TotalSteps,
        Finished
    }
}
