// Stand-in for Unity's UnityEngine.UI controls (engine stand-in, no renderer): Selectable (interactable), Button (onClick),
// Toggle (isOn, in a ToggleGroup) and Slider (value), whose changes invoke onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // Unity's Selectable finds its target graphic here; nothing needs doing without a renderer.
        protected virtual void Awake()
        {
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool on = true;
        private ToggleGroup toggleGroup;

        public ToggleGroup group
        {
            get => toggleGroup;
            // A null group throws here; Unity accepts null and takes the toggle out of its group.
            set
            {
                toggleGroup = value;
                value.toggles.Add(this);
            }
        }

        // In a group that allows no switch-off, a toggle is only turned off by another one turning on.
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value || (!value && toggleGroup != null && !toggleGroup.allowSwitchOff))
                {
                    return;
                }
                on = value;
                if (on && toggleGroup != null)
                {
                    foreach (var other in toggleGroup.toggles)
                    {
                        if (other != this && other.on)
                        {
                            other.on = false;
                            other.onValueChanged.Invoke(false);
                        }
                    }
                }
                onValueChanged.Invoke(on);
            }
        }

        protected virtual void Start()
        {
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal readonly System.Collections.Generic.List<Toggle> toggles = new System.Collections.Generic.List<Toggle>();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue, maxValue or wholeNumbers leaves value untouched here; Unity's Slider
        /// re-clamps the value then, calling onValueChanged if it moves.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers)
                {
                    v = Mathf.Round(v);
                }
                if (v != current)
                {
                    current = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }
}
