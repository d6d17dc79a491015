/*
 * Per-type count of copies bought, which raises that type's store price.
 */
using System;

namespace mobi.garnodor.data
{
    [Serializable]
    public class WeaponStoreInstance
    {
        public int boughtCount;
        public int typeId;
    }
}
