/*
 * Adds only the Serializable attribute to Dictionary and has no members.
 */
using System;
using System.Collections.Generic;

namespace mobi.garnodor.util
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
