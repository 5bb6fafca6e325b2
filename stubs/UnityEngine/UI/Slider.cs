// Stand-in for the Unity engine's Slider: a value kept between its bounds, telling its listeners when
// it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A value picked between two bounds.
    /// </summary>
    public class Slider : Selectable
    {
        private float valueValue;

        /// <summary>
        /// Listeners of the value's changes.
        /// </summary>
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Lowest value.
        /// </summary>
        public float minValue { get; set; }

        /// <summary>
        /// Highest value.
        /// </summary>
        public float maxValue { get; set; } = 1f;

        /// <summary>
        /// The value, clamped to the bounds; a change invokes <see cref="onValueChanged"/>.
        /// </summary>
        public float value
        {
            get
            {
                return this.valueValue;
            }

            set
            {
                float clamped = Mathf.Clamp(value, this.minValue, this.maxValue);
                if (this.valueValue == clamped)
                {
                    return;
                }

                this.valueValue = clamped;
                this.onValueChanged.Invoke(clamped);
            }
        }

        /// <summary>
        /// Event of a slider's change.
        /// </summary>
        [System.Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
    }
}
