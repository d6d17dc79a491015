// Stand-in for I2 Localization's I2.Loc.Localize: writes its term's translation (parameters filled
// from a LocalizationParamsManager on the object, then the term modifier) into the object's TMP text.
using System;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public enum TermModification { DontModify, ToUpper, ToLower }

        public TermModification PrimaryTermModifier = TermModification.DontModify;

        [SerializeField] private string mTerm = string.Empty;

        [NonSerialized] private string lastLocalizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary))
            {
                mTerm = primary;
            }
            OnLocalize(true);
        }

        // Without force, only when the language changed since this text was last localized.
        public void OnLocalize(bool Force = false)
        {
            string language = LocalizationManager.CurrentLanguage;
            if (string.IsNullOrEmpty(mTerm) || (!Force && lastLocalizedLanguage == language))
            {
                return;
            }
            string translation = LocalizationManager.GetTranslation(mTerm);
            if (translation == null)
            {
                Debug.LogWarning("I2: missing term '" + mTerm + "' on " + gameObject.name);
                return;
            }
            lastLocalizedLanguage = language;
            translation = LocalizationManager.ApplyParameters(translation, gameObject);
            // Only a TMP_Text on the object gets the text here, while I2 also drives other targets
            // such as Unity's Text.
            var target = GetComponent<TMP_Text>();
            if (target != null)
            {
                target.text = Modify(translation);
            }
        }

        private string Modify(string text)
        {
            switch (PrimaryTermModifier)
            {
                case TermModification.ToUpper:
                    return text.ToUpperInvariant();
                case TermModification.ToLower:
                    return text.ToLowerInvariant();
                default:
                    return text;
            }
        }

        private void OnEnable()
        {
            if (!LocalizationManager.LiveLocalizes.Contains(this))
            {
                LocalizationManager.LiveLocalizes.Add(this);
            }
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.LiveLocalizes.Remove(this);
        }

        private void OnDestroy()
        {
            LocalizationManager.LiveLocalizes.Remove(this);
        }
    }
}
