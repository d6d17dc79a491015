/*
 * Settings screen with sound and music toggles stored as PlayerPrefs integers and a language
 * dropdown built from the localization manager. Start loads the stored values into the controls
 * while IgnoreValueChange is raised, then lists every available language under its own native name
 * and selects the current one. Choosing an entry maps the dropdown index back into GetAllLanguages
 * and switches language only if that language is known.
 */
using System.Collections.Generic;
using I2.Loc;
using mobi.garnodor.ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.screen
{
    [AddComponentMenu("I2/Localization/SetLanguage Button")]
    public class SettingsScreenController : BaseScreenController
    {
        public bool IgnoreValueChange;

        public Slider MusicSlider;

        public Slider SoundSlider;

        public string Language;

        /// <summary>
        /// Language dropdown
        /// </summary>
        public TMP_Dropdown LanguageDropdown;

        /// <summary>
        /// Change in language
        /// </summary>
        public void OnLanguageValueChanged()
        {
            // The index lines up because Start added exactly one option per language, in
            // GetAllLanguages order.
            Language = LocalizationManager.GetAllLanguages()[LanguageDropdown.value];
            ApplyLanguage();
        }

        /// <summary>
        /// Applies language setting.
        /// </summary>
        public void ApplyLanguage()
        {
            if (LocalizationManager.HasLanguage(Language))
            {
                LocalizationManager.CurrentLanguage = Language;
            }
        }

        private void Start()
        {
            // While this is set, ToggleSound and ToggleMusic return without touching PlayerPrefs,
            // so callbacks raised by assigning the slider values here leave the stored settings
            // alone.
            IgnoreValueChange = true;
            SoundSlider.value = PlayerPrefs.GetInt("sound_enabled");
            MusicSlider.value = PlayerPrefs.GetInt("music_enabled");

            // Load language dropdown options.
            var options = new List<string>();
            var index = 0;
            var selectedIndex = 0;
            foreach (var language in LocalizationManager.GetAllLanguages())
            {
                // Requests the NativeLanguage term translated into that language, so each entry
                // reads in its own language.
                options.Add(LocalizationManager.GetTermTranslation("NativeLanguage", true, 0, true, false, null,
                    language));
                if (LocalizationManager.CurrentLanguage == language)
                {
                    selectedIndex = index;
                }

                index++;
            }

            LanguageDropdown.AddOptions(options);
            LanguageDropdown.value = selectedIndex;
            IgnoreValueChange = false;
            // Applies the Language field; if it names no known language, the current language
            // stays as it is.
            ApplyLanguage();
        }

        /// <summary>
        /// Toggles the sound.
        /// </summary>
        public void ToggleSound()
        {
            if (IgnoreValueChange)
            {
                return;
            }

            var value = PlayerPrefs.GetInt("sound_enabled");
            // Flips between 0 and 1: a stored 1 becomes 0, and a missing key reads as 0 and
            // becomes 1.
            PlayerPrefs.SetInt("sound_enabled", 1 - value);
        }

        /// <summary>
        /// Toggles the music.
        /// </summary>
        public void ToggleMusic()
        {
            if (IgnoreValueChange)
            {
                return;
            }

            var value = PlayerPrefs.GetInt("music_enabled");
            PlayerPrefs.SetInt("music_enabled", 1 - value);
            AudioController.Instance.SetMusicEnabled();
        }

        public void OnMediationTestSuiteButtonClicked()
        {
            Ad.Instance.ShowMediationTestSuite();
        }
    }
}
