// Stand-in for the HSVPicker package's ColorPicker: a different colour fires onValueChanged.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace HSVPicker
{
    /// <summary>
    /// Setting CurrentColor to a colour within 1e-5 per channel of the current one fires nothing.
    /// </summary>
    [Serializable] public class ColorChangedEvent : UnityEvent<Color> { }

    public class ColorPicker : MonoBehaviour
    {
        private Color current = Color.white;
        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        public Color CurrentColor
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
