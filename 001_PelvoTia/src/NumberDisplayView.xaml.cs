/*
 * Shows a bound quantity at a font size fitted to the view. When the binding context changes, the
 * view moves its range-change subscription to the new quantity and caches how many characters that
 * quantity needs. Each size change uses that count and the height left over to set FontSize.
 * Static helpers convert between width and height.
 */
using System;
using System.Linq;

using Xamarin.Forms;

namespace PelvoTia
{
    public partial class NumberDisplayView : ContentView
    {
        /// <summary>
        /// Defaults to true and flows one way from the binding source.
        /// </summary>
        public static readonly BindableProperty FastModeDisabledProperty =
            BindableProperty.Create("FastModeDisabled", typeof(bool), typeof(NumberDisplayView), true, BindingMode.OneWay);
        public bool FastModeDisabled
        {
            get { return (bool)GetValue(FastModeDisabledProperty); }
            set { SetValue(FastModeDisabledProperty, value); }
        }

        private double fontSize = 1.0;
        public double FontSize
        {
            get { return fontSize; }
            set { if (fontSize != value) { fontSize = value; OnPropertyChanged("FontSize"); } }
        }
        /// <summary>
        /// Live instance count, raised in the constructor and lowered by the finalizer through
        /// interlocked calls.
        /// </summary>
        private static int counter = 0;

        private int characterCount;
        private WELVAVEX.Api.IOs.CASSYQuantitiyNotifyer quantity;

        private static readonly double aspectRatio = 5.4;

        private static double FixHeight()
        {
            if (Device.Idiom == TargetIdiom.Phone)
                return 100;
            return 130;
        }

        /// <summary>
        /// Phone example: width 540 gives 540 / 5.4 + 100 = 200, and HeightToWidth(200) gives back
        /// 540.
        /// </summary>
        public static double WidthToHeight(double width)
        {
            return width / aspectRatio + FixHeight();
        }

        public static double HeightToWidth(double height)
        {
            return (height - FixHeight()) * aspectRatio;
        }

        public NumberDisplayView()
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            InitializeComponent();
            BindingContextChanged += NumberDisplayView_BindingContextChanged;
            sw.Stop();

            System.Threading.Interlocked.Increment(ref counter);
            SizeChanged += OnSizeChanged;
        }

        ~NumberDisplayView()
        {
            System.Threading.Interlocked.Decrement(ref counter);
        }

        protected void OnSizeChanged(object s, EventArgs e)
        {
            // Example: height 300 minus labels of 40 and 20 gives 156; width 400 over 8 characters
            // gives 100; 100 wins. With characterCount 0 the width term is infinite, so height
            // decides.
            var newSize = Math.Min((Height -
                nameLabel.Height -
                scaleBar.Height) * 0.65, Width / characterCount * 2);

            // Never smaller than the name label's font.
            if (newSize < nameLabel.FontSize)
                newSize = nameLabel.FontSize;
            FontSize = newSize;
        }

        void NumberDisplayView_BindingContextChanged(object sender, EventArgs e)
        {
            // Detach from the old quantity first so a replaced context stops updating this view.
            if (quantity != null)
                quantity.Quantity.RangeChanged -= Quantity_RangeChanged;
            // A context of another type leaves quantity null but keeps the old characterCount.
            quantity = BindingContext as WELVAVEX.Api.IOs.CASSYQuantitiyNotifyer;
            if (quantity != null)
            {
                quantity.Quantity.RangeChanged += Quantity_RangeChanged;
                characterCount = quantity.Quantity.CalcCharacterCount();
            }
        }

        void OnTapped(object sender, ItemTappedEventArgs e)
        {

        }

        /// <summary>
        /// Only refreshes the count; the font changes on the next size change.
        /// </summary>
        private void Quantity_RangeChanged(object sender, EventArgs e)
        {
            characterCount = quantity.Quantity.CalcCharacterCount();
        }
    }
}
