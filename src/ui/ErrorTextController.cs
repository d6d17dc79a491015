/*
 * Gives the scene one access point for error messages: it registers itself in Awake and passes
 * each message to the scrolling text container on the same object.
 */
using UnityEngine;

namespace mobi.garnodor.ui
{
    public class ErrorTextController : MonoBehaviour
    {
        public static ErrorTextController Instance;
        private ScrollingTextContainer container;

        private void Awake()
        {
            Instance = this;
            container = GetComponent<ScrollingTextContainer>();
        }

        public void ShowError(string text)
        {
            container.AddText(text);
        }
    }
}
