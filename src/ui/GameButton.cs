/*
 * A button that plays the click sound on every click. A subclass that overrides OnButtonClicked
 * loses that sound unless it calls the base method.
 */
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class GameButton : Button
    {
        protected override void Awake()
        {
            onClick.AddListener(OnButtonClicked);
        }

        protected virtual void OnButtonClicked()
        {
            AudioController.Instance.Play(SfxType.ButtonClick1, 0.4f);
        }
    }
}
