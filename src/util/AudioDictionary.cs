/*
 * Non-generic, Serializable subclass binding sound-effect types to audio clips.
 */
using System;
using UnityEngine;

namespace mobi.garnodor.util
{
    [Serializable]
    public class AudioDictionary : SerializableDictionary<SfxType, AudioClip>
    {

    }
}
