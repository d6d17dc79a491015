/*
 * A floating label that starts at a random horizontal offset from -10 to +10, rises 200 units per
 * second while fading, and destroys itself once above 250.
 */
using mobi.garnodor.data;
using TMPro;
using UnityEngine;

namespace mobi.garnodor
{
    public class FloatingTextController : MonoBehaviour
    {
        private CanvasGroup canvasGroup;

        private TextMeshProUGUI text;

        private void Start()
        {
            text = transform.GetComponentInChildren<TextMeshProUGUI>();
            canvasGroup = transform.GetComponentInChildren<CanvasGroup>();
            var pos = ((RectTransform) transform).anchoredPosition;
            pos.x = -10 + Random.Range(0f, 20f);
            ((RectTransform) transform).anchoredPosition = pos;
        }

        private void Update()
        {
            // Alpha falls 0.8 per second, so a fully opaque label fades out in 1.25 seconds, about
            // when one starting at y 0 passes 250.
            canvasGroup.alpha -= 0.8f * Time.deltaTime;
            var pos = ((RectTransform) transform).anchoredPosition;
            pos.y += 200f * Time.deltaTime;
            ((RectTransform) transform).anchoredPosition = pos;

            if (pos.y > 250)
            {
                Destroy(gameObject);
            }
        }
    }
}
