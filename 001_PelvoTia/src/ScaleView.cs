/*
 * Keeps the axis settings that the platform renderer draws from. Setting Quantity moves the
 * Changed handler from the old channel to the new one and fills Parameters and SymbolUnit at once.
 * After that, every change of the channel other than new values or selection recomputes them on
 * the main thread. While a channel is set, any value written directly to Parameters or SymbolUnit
 * lasts only until the next update.
 */
using System;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Axis scale with tick labels, drawn by the platform renderer. With a Quantity it follows the
    /// channel's zoomed range and symbol; otherwise Parameters and SymbolUnit are set directly.
    /// </summary>
    public class ScaleView : View
    {
        /// <summary>
        /// Without a Quantity, this stays at the default of 0..1 with a step of 0.2 until it is
        /// set.
        /// </summary>
        public static readonly BindableProperty ParametersProperty =
            BindableProperty.Create("Parameters", typeof(ScaleParameters), typeof(ScaleView), ScaleParameters.Default);

        public static readonly BindableProperty LineWidthProperty =
            BindableProperty.Create("LineWidth", typeof(double), typeof(ScaleView), 2.0);

        public static readonly BindableProperty ScaleToTextRatioProperty =
            BindableProperty.Create("ScaleToTextRatio", typeof(double), typeof(ScaleView), 0.5);

        public static readonly BindableProperty SymbolUnitProperty =
            BindableProperty.Create("SymbolUnit", typeof(string), typeof(ScaleView), string.Empty);

        public static readonly BindableProperty MirrorProperty =
            BindableProperty.Create("Mirror", typeof(bool), typeof(ScaleView), false);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create("Orientation", typeof(ScaleOrientation), typeof(ScaleView), ScaleOrientation.Bottom);

        public static readonly BindableProperty ShowAxisProperty =
            BindableProperty.Create("ShowAxis", typeof(bool), typeof(ScaleView), false);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create("FontSize", typeof(double), typeof(ScaleView), 20.0);

        public static readonly BindableProperty StringFormatterProperty =
            BindableProperty.Create("StringFormatter", typeof(Func<double, string>), typeof(ScaleView), null);

        public static readonly BindableProperty FastModeDisabledProperty =
            BindableProperty.Create("FastModeDisabled", typeof(bool), typeof(ScaleView), true);

        /// <summary>
        /// Toggling this reruns UpdateFromQuantity. Without a Quantity that update returns early,
        /// so a SymbolUnit that was set directly is not cleared.
        /// </summary>
        public static readonly BindableProperty ShowSymbolUnitProperty =
            BindableProperty.Create("ShowSymbolUnit", typeof(bool), typeof(ScaleView), true, propertyChanged: (b, o, n) => ((ScaleView)b).UpdateFromQuantity());

        public static readonly BindableProperty QuantityProperty =
            BindableProperty.Create("Quantity", typeof(Channel), typeof(ScaleView), null, propertyChanged: OnQuantityChanged);

        public ScaleParameters Parameters
        {
            get { return (ScaleParameters)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        public double LineWidth
        {
            get { return (double)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        /// <summary>
        /// Share of the cross size that the labels take; the ticks get the rest.
        /// </summary>
        public double ScaleToTextRatio
        {
            get { return (double)GetValue(ScaleToTextRatioProperty); }
            set { SetValue(ScaleToTextRatioProperty, value); }
        }

        public string SymbolUnit
        {
            get { return (string)GetValue(SymbolUnitProperty); }
            set { SetValue(SymbolUnitProperty, value); }
        }

        /// <summary>
        /// Puts the ticks on the other side of the labels.
        /// </summary>
        public bool Mirror
        {
            get { return (bool)GetValue(MirrorProperty); }
            set { SetValue(MirrorProperty, value); }
        }

        public ScaleOrientation Orientation
        {
            get { return (ScaleOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool ShowAxis
        {
            get { return (bool)GetValue(ShowAxisProperty); }
            set { SetValue(ShowAxisProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Text of a tick value; null shows the plain number.
        /// </summary>
        public Func<double, string> StringFormatter
        {
            get { return (Func<double, string>)GetValue(StringFormatterProperty); }
            set { SetValue(StringFormatterProperty, value); }
        }

        public bool FastModeDisabled
        {
            get { return (bool)GetValue(FastModeDisabledProperty); }
            set { SetValue(FastModeDisabledProperty, value); }
        }

        public bool ShowSymbolUnit
        {
            get { return (bool)GetValue(ShowSymbolUnitProperty); }
            set { SetValue(ShowSymbolUnitProperty, value); }
        }

        public Channel Quantity
        {
            get { return (Channel)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        /// <summary>
        /// The handler is removed from the old channel before it is added to the new one. Otherwise
        /// a replaced channel would keep rewriting this scale. Setting null only unsubscribes, and
        /// Parameters and SymbolUnit keep their last computed values.
        /// </summary>
        static void OnQuantityChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ScaleView)bindable;
            if (oldValue != null)
                ((Channel)oldValue).Changed -= view.Quantity_Changed;
            if (newValue != null)
                ((Channel)newValue).Changed += view.Quantity_Changed;
            // Runs on the thread that set Quantity, unlike later updates, which are posted to the
            // main thread.
            view.UpdateFromQuantity();
        }

        void Quantity_Changed(object sender, ChangedEventArgs e)
        {
            // New values alone do not move the scale. Channels change off the main thread, and
            // the renderer must be updated on it.
            if (e.Changed != ChangedEvent.ChannelValue && e.Changed != ChangedEvent.Selection)
                Device.BeginInvokeOnMainThread(UpdateFromQuantity);
        }

        void UpdateFromQuantity()
        {
            Channel channel = Quantity;
            if (channel == null)
                return;
            // The zoomed range, not the full one, so the ticks follow the visible part of the
            // channel.
            Range range = channel.ZoomedRange;
            // Example: zoomed 0..37 with channel Scale 2 gives 18.5 steps, more than 10. CalcScale
            // then takes decade 1 and mantissa 7.4, which gives a step of 5, and the ticks are 0,
            // 5, … 35 (LargeTicks 8). With Scale 5 the 7.4 steps are kept as they are. An empty
            // channel's infinite range returns Scale unchanged, and ScaleParameters then yields no
            // ticks.
            Parameters = new ScaleParameters(range.Min, range.Max, ScaleTicksView.CalcScale(range.Width, channel.Scale));
            // Cleared rather than left unchanged, so hiding the unit also removes one shown
            // earlier.
            SymbolUnit = ShowSymbolUnit ? channel.SymbolUnit : string.Empty;
        }
    }
}
