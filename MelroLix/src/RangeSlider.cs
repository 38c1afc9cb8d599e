/*
 * Xamarin.Forms view that holds a two-thumb range as bindable floats for a platform renderer to
 * draw. Setting LeftValue or RightValue stores the value and then invokes the matching callback,
 * so whoever assigns those actions hears of each change.
 */
using System;

using Xamarin.Forms;

namespace MelroLix
{
    public class RangeSlider : View
    {
        /// <summary>
        /// All five are OneWay and default to 0, except MaxValue, which defaults to 1. Nothing here
        /// clamps the values to each other.
        /// </summary>
        public static readonly BindableProperty LeftValueProperty = BindableProperty.Create<RangeSlider, float>(p => p.LeftValue, 0, BindingMode.OneWay);
        public static readonly BindableProperty RightValueProperty = BindableProperty.Create<RangeSlider, float>(p => p.RightValue, 0, BindingMode.OneWay);
        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create<RangeSlider, float>(p => p.MaxValue, 1, BindingMode.OneWay);
        public static readonly BindableProperty MinValueProperty = BindableProperty.Create<RangeSlider, float>(p => p.MinValue, 0, BindingMode.OneWay);
        public static readonly BindableProperty StepProperty = BindableProperty.Create<RangeSlider, float>(p => p.Step, 0, BindingMode.OneWay);
        /// <summary>
        /// Run only from the CLR setters below, so a binding that writes through SetValue does not
        /// call them.
        /// </summary>
        public Action<float> ActionSetLeftValueSlider;
        public Action<float> ActionSetRightValueSlider;

        public RangeSlider()
        {
        }

        public float LeftValue
        {
            get { return (float)GetValue(LeftValueProperty); }
            set
            {
                // Stored first, so a callback reading LeftValue sees the new value.
                SetValue(LeftValueProperty, value);

                // Null until a handler is attached. Until then only the bindable value changes.
                if (ActionSetLeftValueSlider != null)
                    ActionSetLeftValueSlider(value);
            }
        }

        public float RightValue
        {
            get { return (float)GetValue(RightValueProperty); }
            set
            {
                SetValue(RightValueProperty, value);

                if (ActionSetRightValueSlider != null)
                    ActionSetRightValueSlider(value);
            }
        }

        public float MaxValue
        {
            get { return (float)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public float MinValue
        {
            get { return (float)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public float Step
        {
            get { return (float)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }
    }
}
