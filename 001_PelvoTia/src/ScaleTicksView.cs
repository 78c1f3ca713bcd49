using System;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// The tick marks of a scale, drawn by the platform renderer from Parameters; also the home of
    /// the step calculations that scales share.
    /// </summary>
    public class ScaleTicksView : View
    {
        public static readonly BindableProperty ParametersProperty =
            BindableProperty.Create("Parameters", typeof(ScaleParameters), typeof(ScaleTicksView), ScaleParameters.Default);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("Orientation", typeof(ScaleOrientation), typeof(ScaleTicksView), ScaleOrientation.Bottom);

        public static readonly BindableProperty ShowLineProperty =
            BindableProperty.Create("ShowLine", typeof(bool), typeof(ScaleTicksView), false);

        public ScaleParameters Parameters
        {
            get { return (ScaleParameters)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        public ScaleOrientation Orientation
        {
            get { return (ScaleOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool ShowLine
        {
            get { return (bool)GetValue(ShowLineProperty); }
            set { SetValue(ShowLineProperty, value); }
        }

        /// <summary>
        /// Step between two large ticks for a range of the given width. The given scale is kept
        /// while it gives 2 to 10 steps; otherwise a step of 1, 2 or 5 times a power of ten is
        /// taken that gives about 5 steps, e.g. width 37 gives 5 and width 0.8 gives 0.2.
        /// </summary>
        public static double CalcScale(double width, double scale)
        {
            width = Math.Abs(width);
            if (width == 0 || double.IsNaN(width) || double.IsInfinity(width))
                return scale;
            if (scale > 0 && width / scale >= 2 && width / scale <= 10)
                return scale;
            double decade = Trunc10(width / 5);
            double mantissa = width / 5 / decade;
            return (mantissa < 1.5 ? 1 : mantissa < 3.5 ? 2 : mantissa < 7.5 ? 5 : 10) * decade;
        }

        /// <summary>
        /// Largest power of ten not above |value| (see CASSYRange.Trunc10).
        /// </summary>
        public static double Trunc10(double value)
        {
            return CASSYRange.Trunc10(value);
        }
    }
}
