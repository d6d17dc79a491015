/*
 * Switches an Image between an enabled and a disabled sprite, either by flipping it or by setting
 * the state directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class SpriteSwapper : MonoBehaviour
    {
        [SerializeField] private Sprite DisabledSprite;
        [SerializeField] private Sprite EnabledSprite;
        private Image image;

        public void Awake()
        {
            image = GetComponent<Image>();
        }

        public void SwapSprite()
        {
            // Any sprite other than the enabled one, including one set elsewhere, flips to the
            // enabled sprite.
            image.sprite = image.sprite == EnabledSprite ? DisabledSprite : EnabledSprite;
        }

        public void SetEnabled(bool spriteEnabled)
        {
            image.sprite = spriteEnabled ? EnabledSprite : DisabledSprite;
        }
    }
}
