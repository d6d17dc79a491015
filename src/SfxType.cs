/*
 * Sound effect kinds numbered by order from zero; inserting one shifts those after it.
 */
namespace mobi.garnodor
{
    public enum SfxType
    {
        ButtonClick1,
        CrateOpen,
        CrateSpawn,
        Merge,
        PlayerShoot1,
        Purchased,
        Reward,
        SevenLeagueBoots,
        Spin,
        UnrealSorcery,
        WeaponShoot1
    }
}
