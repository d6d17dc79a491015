/*
 * Store item categories; Gold is zero, the default when unset.
 */
namespace mobi.garnodor
{
    public enum StoreCategoryType
    {
        Gold,
        Crystal
    }
}
