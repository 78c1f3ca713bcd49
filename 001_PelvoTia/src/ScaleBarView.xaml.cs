/*
 * Draws a horizontal bar for a quantity's value against its displayed range, with the zero point
 * splitting a negative bar and background on the left from a positive one on the right. Swapping
 * the quantity moves the range subscription and channel to the new one. The range handler
 * recomputes tick scales and displayed min and max. ReDraw turns min and max into converter
 * factors and offsets and lays out the bars.
 */
using System;
using System.Diagnostics;
using System.Threading;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	public partial class ScaleBarView : QuantitySetting<CASSYQuantitiyNotifyer>
	{
		public static readonly BindableProperty FastModeDisabledProperty =
            BindableProperty.Create("FastModeDisabled", typeof(bool), typeof(ScaleBarView), true, BindingMode.OneWayToSource);

        /// <summary>
        /// Raised on each construction and lowered in the finalizer, so it counts instances not yet
        /// finalized.
        /// </summary>
        static int counter = 0;

        double max = 0;
        double min = 0;
        double scale;
        double smallScale;

        public ScaleBarView()
        {
			var watch = new Stopwatch();
			watch.Start ();
            InitializeComponent();

            layout.SizeChanged += (s, e) => 
            {
                ReDraw();
            };

            watch.Stop();
            Interlocked.Increment(ref counter);
        }

        ~ScaleBarView()
        {
            Interlocked.Decrement(ref counter);
        }

		public Channel ChannelX
		{
			get;
			private set;
		}

		public bool FastModeDisabled
		{
            get { return (bool)GetValue(FastModeDisabledProperty); }
			set { SetValue (FastModeDisabledProperty, value); }
		}

		protected override void OnQuantityChanged (CASSYQuantitiyNotifyer oldValue, CASSYQuantitiyNotifyer newValue)
		{
			if (oldValue != null) 
			{
				// Unsubscribe before disposing the channel so the old quantity's range changes
				// stop reaching this view.
				oldValue.Quantity.RangeChanged -= Quantity_RangeChanged;

				ChannelX.Dispose ();
			}

			if (newValue != null)
			{
				newValue.Quantity.RangeChanged += Quantity_RangeChanged;
					
                ChannelX = new Channel ()
				{  
					ParentQuantity = newValue.Quantity,
				};
                OnPropertyChanged(nameof(ChannelX));

                // Called directly so min and max already match the new quantity when ReDraw runs
                // below.
                Quantity_RangeChanged(this, EventArgs.Empty);
			}

            ReDraw();
		}

		void Quantity_RangeChanged(object sender, EventArgs e)
		{
			CASSYRange range = Quantity.Quantity.Range;

			scale = range.Scale;
			scale = ScaleTicksView.CalcScale(range.Width, scale);
			smallScale = ScaleTicksView.Trunc10(scale);
			// If smallScale is not clearly below scale (0.001% tolerance), it drops by a factor of
			// ten.
			if ((1.00001) * smallScale > scale)
				smallScale = smallScale / 10;

			// If scale is not a whole multiple of smallScale, use a fifth of scale: scale 2.5,
			// smallScale 1 gives 2.5 > 2.00002, so smallScale becomes 0.5.
			if (scale / smallScale > (1.00001) * Math.Truncate((1.00001) * scale / smallScale)) 
				smallScale = scale / 5;

			min = range.GetDisplayedMin(Quantity.Quantity.Measurement, Quantity.Quantity.Origin);
			max = range.GetDisplayedMax(Quantity.Quantity.Measurement, Quantity.Quantity.Origin);

			// ReDraw changes layout bounds and bindings, so it is queued on the main thread.
			Device.BeginInvokeOnMainThread(() =>
            {
                ReDraw();
            });
		}

		void ReDraw()
		{
			var watch = new Stopwatch();
			watch.Start();

			if (Quantity != null && layout.Width > 0)
			{
				double range = max - min;

				barLengthConverterPositive.Factor = (layout.Width-4) / range;
				barLengthConverterNegative.Factor = (layout.Width-4) / range;

				// Pixel position of zero inside 2 px margins: width 204, min -50, max 50 gives
				// 200*50/100+2 = 102.
				double offset = (layout.Width-4) * -min / range + 2;
				// With zero left of the bar (min 10, max 110, width 204), offset is -18, so the
				// positive converter shifts by 18 and the right bar starts at 0.
				barLengthConverterNegative.Offset = offset > 0 ? -offset : double.MaxValue;
				barLengthConverterPositive.Offset = offset < 0 ? -offset : 0;
				offset = offset > 0 ? offset : 0;

				AbsoluteLayout.SetLayoutBounds(valueBarRight, new Rectangle(offset, 20, AbsoluteLayout.AutoSize, 40));
				AbsoluteLayout.SetLayoutBounds(valueBarLeft, new Rectangle(0, 20, AbsoluteLayout.AutoSize, 40));
				AbsoluteLayout.SetLayoutBounds(backgroundLeft, new Rectangle(0, 20, offset, 40));
				AbsoluteLayout.SetLayoutBounds(backgroundRight, new Rectangle(offset, 20, layout.Width-offset, 40));

				valueBarRight.SetBinding(WidthRequestProperty, new Binding("Quantity.Value", converter: barLengthConverterPositive));
				valueBarLeft.SetBinding(WidthRequestProperty, new Binding("Quantity.Value", converter: barLengthConverterNegative));
			}
			watch.Stop();
		}
  }
}
