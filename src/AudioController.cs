/*
 * Plays looping background music on this object's AudioSource and sound effects through one added
 * AudioSource per key in AudioArray. Playback is gated by the PlayerPrefs flags "music_enabled"
 * and "sound_enabled". Other scripts reach it through the static Instance set in Awake.
 */
using System.Collections.Generic;
using mobi.garnodor.data;
using mobi.garnodor.util;
using UnityEngine;

namespace mobi.garnodor
{
    public class AudioController : MonoBehaviour
    {
        public static AudioController Instance;

        public AudioDictionary AudioArray;

        private AudioSource bgmSource;

        private Dictionary<SfxType, AudioSource> sourceDict;

        private void Awake()
        {
            Instance = this;

            sourceDict = new Dictionary<SfxType, AudioSource>();
            // Each effect type gets its own source, so different effects can overlap, while
            // replaying one type restarts that type's source.
            foreach (var kvp in AudioArray)
            {
                var source = gameObject.AddComponent<AudioSource>();
                sourceDict[kvp.Key] = source;
            }
        }

        private void Start()
        {
            var musicEnabled = PlayerPrefs.GetInt("music_enabled");
            bgmSource = GetComponent<AudioSource>();
            // A missing key reads as 0, so music starts muted. It still plays, so unmuting later
            // continues the track instead of starting it.
            bgmSource.mute = musicEnabled == 0;
            bgmSource.Play();
        }

        public void Play(SfxType sfxType, float volume = 1f, float pitch = 1f)
        {
            // Only an exact 1 enables effects; a missing key gives 0 and keeps them silent.
            if (PlayerPrefs.GetInt("sound_enabled") != 1)
                return;

            var source = sourceDict[sfxType];
            source.clip = AudioArray[sfxType];
            source.pitch = pitch;
            source.volume = volume;
            source.Play();
        }

        public void Play(AudioSource source, float volume = 1f)
        {
            if (PlayerPrefs.GetInt("sound_enabled") != 1)
                return;

            source.volume = volume;
            source.Play();
        }
        
        public void SetMusicEnabled()
        {
            var musicEnabled = PlayerPrefs.GetInt("music_enabled");
            // Depends on bgmSource assigned in Start and rereads the stored flag, so callers save
            // the preference before calling.
            bgmSource.mute = musicEnabled == 0;
        }
    }
}
