/*
 * Slider subclasses: SmallSlider adds nothing to Slider, and ExtendedSlider snaps each value
 * change to the nearest multiple of StepValue, which defaults to 1.0. Writing the snapped Value
 * raises ValueChanged again, but a snapped value rounds to itself, so the second pass settles.
 */
using System;

using Xamarin.Forms;

namespace PelvoTia
{
    public class SmallSlider : Slider
    {
        public SmallSlider()
        {

        }
    }

    /// <summary>
    /// A slider that is value constrained to certain values not everything between minimum and maximum.
    /// </summary>
    public class ExtendedSlider : SmallSlider
    {
        public static readonly BindableProperty CurrentStepValueProperty =
            BindableProperty.Create(nameof(StepValue), typeof(double), typeof(ExtendedSlider), 1.0, BindingMode.OneWay);

        public ExtendedSlider()
        {
            this.ValueChanged += this.OnSliderValueChanged;
        }

        public double StepValue
        {
            get
            {
                return (double)this.GetValue(CurrentStepValueProperty);
            }
            set
            {
                this.SetValue(CurrentStepValueProperty, value);
            }
        }

        private void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Math.Round rounds halves to even. With step 0.5, a value of 1.3 gives 2.6, which
            // rounds to 3 and snaps to 1.5, while 1.25 gives 2.5, which rounds to 2 and snaps to
            // 1.0.
            double result = Math.Round(e.NewValue / this.StepValue);
            this.Value = result * this.StepValue;
        }
    }
}
