// Stand-in for the RangeSlider library's RangeSliderView: a native view holding two values (left
// and right thumb) between a minimum and a maximum, on steps, raising their changed events.
using System;
using Android.Content;

namespace RangeSlider
{
	public class RangeSliderView : Android.Views.View
	{
		float _leftValue;
		float _rightValue;

		public RangeSliderView(Context context, float minValue, float maxValue, float step) : base(context)
		{
			MinValue = minValue;
			MaxValue = maxValue;
			Step = step;
			_leftValue = minValue;
			_rightValue = maxValue;
		}

		public event Action<float> LeftValueChanged;

		public event Action<float> RightValueChanged;

		public float MinValue { get; }

		public float MaxValue { get; }

		public float Step { get; }

		/// <summary>
		/// Kept between the minimum and the right value.
		/// </summary>
		public float LeftValue
		{
			get { return _leftValue; }
			set
			{
				float newValue = Math.Min(Snap(value), _rightValue);
				if (newValue != _leftValue)
				{
					_leftValue = newValue;
					LeftValueChanged?.Invoke(newValue);
				}
			}
		}

		/// <summary>
		/// Kept between the left value and the maximum.
		/// </summary>
		public float RightValue
		{
			get { return _rightValue; }
			set
			{
				float newValue = Math.Max(Snap(value), _leftValue);
				if (newValue != _rightValue)
				{
					_rightValue = newValue;
					RightValueChanged?.Invoke(newValue);
				}
			}
		}

		float Snap(float value)
		{
			if (Step > 0)
			{
				value = MinValue + (float)Math.Round((value - MinValue) / Step) * Step;
			}
			return Math.Max(MinValue, Math.Min(MaxValue, value));
		}
	}
}
