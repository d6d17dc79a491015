/*
 * Base for pop-up screens: on enable it scales and fades the screen in while darkening a sibling
 * blocker image, and on close it reverses this and then hides all screens. BgAlphaCoef lets a
 * subclass set how dark the blocker gets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class BaseScreenController : MonoBehaviour
    {
        Image bg;
        CanvasGroup canvasGroup;

        public virtual float BgAlphaCoef
        {
            get { return 0.4f; }
        }

        public virtual void OnCloseButtonClicked()
        {
            StartCoroutine(HideAnimationRoutine());
        }

        public virtual void OnEnable()
        {
            canvasGroup = transform.GetComponent<CanvasGroup>();
            // Expects an object named Blocker under the screen's grandparent; the screen is not
            // found if the hierarchy differs.
            bg = transform.parent.parent.Find("Blocker").GetComponent<Image>();
            StartCoroutine(ShowAnimationRoutine());
        }

        private IEnumerator ShowAnimationRoutine()
        {
            // The first phase grows scale and alpha from 0.05 to 1 at 5 per second, about 0.19
            // seconds.
            float currentValue = .05f;
            transform.localScale = new Vector3(currentValue, currentValue, currentValue);
            Color bgColor = bg.color;
            bgColor.a = currentValue;
            bg.color = bgColor;
            canvasGroup.alpha = currentValue;
            float endVal = 1f;
            while (currentValue < endVal)
            {
                currentValue += 5f * Time.deltaTime;
                if (currentValue > endVal)
                {
                    currentValue = endVal;
                }

                transform.localScale = new Vector3(currentValue, currentValue, currentValue);
                bgColor.a = currentValue * BgAlphaCoef;
                bg.color = bgColor;
                canvasGroup.alpha = currentValue;
                yield return null;
            }

            // The second phase only darkens the blocker, from BgAlphaCoef to twice it, e.g. 0.4 to
            // 0.8 with the default.
            endVal = 2f;
            while (currentValue < endVal)
            {
                currentValue += 5f * Time.deltaTime;
                if (currentValue > endVal)
                {
                    currentValue = endVal;
                }

                bgColor.a = currentValue * BgAlphaCoef;
                bg.color = bgColor;
                yield return null;
            }

            yield return null;
        }

        private IEnumerator HideAnimationRoutine()
        {
            var bgColor = bg.color;
            var endVal = 0f;
            // Shrinks from 1 to 0 at 10 per second, about 0.1 seconds, with blocker alpha starting
            // at twice BgAlphaCoef to match the end of the show animation.
            var currentValue = 1f;
            while (currentValue > endVal)
            {
                var delta = 10f * Time.deltaTime;
                currentValue -= delta;
                if (currentValue < endVal)
                {
                    currentValue = endVal;
                }

                transform.localScale = new Vector3(currentValue, currentValue, currentValue);
                bgColor.a = currentValue * BgAlphaCoef * 2;
                bg.color = bgColor;
                // Screen alpha stays two steps ahead of the scale.
                canvasGroup.alpha = currentValue - 2f * delta;
                yield return null;
            }

            UiController.Instance.HideAllScreens();
            yield return null;
        }
    }
}
