/*
 * A toggle used as a tab whose label turns dark when selected and light when not.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class TabButton : Toggle
    {
        private const string SelectedColor = "#262B6E";
        private const string InactiveColor = "#7DEBFF";
        private TextMeshProUGUI label;

        protected override void Start()
        {
            base.Start();

            label = GetComponentInChildren<TextMeshProUGUI>();
            // The listener is added in Start, so the label colour follows only changes made after
            // that; the starting state is not recoloured here.
            onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(bool value)
        {
            ColorUtility.TryParseHtmlString(value ? SelectedColor : InactiveColor, out var color);
            label.color = color;
        }
    }
}
