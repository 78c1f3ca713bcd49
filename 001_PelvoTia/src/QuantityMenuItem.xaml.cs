using System;
using Xamarin.Forms;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	public partial class QuantityMenuItem : ContentView
	{
		/// <summary>
		/// Color defaults to green and binds two-way; nothing in this class reads it, so it is used
		/// only by the XAML, if at all.
		/// </summary>
		public static readonly BindableProperty ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(QuantityMenuItem), Color.Green, BindingMode.TwoWay);
        /// <summary>
        /// Each assignment of Quantity runs OnQuantityChanged, which rebinds the view and moves the
        /// "toggle settings" subscription to the new quantity.
        /// </summary>
        public static readonly BindableProperty QuantityProperty = BindableProperty.Create("Quantity", typeof(CASSYQuantitiyNotifyer), typeof(QuantityMenuItem), null, BindingMode.TwoWay, null, OnQuantityChanged);

        /// <summary>
        /// The change callback for Selected is empty, so setting Selected has no effect inside this
        /// class.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create("Selected", typeof(bool), typeof(QuantityMenuItem), false, BindingMode.TwoWay, null, OnSelectedChanged);

        public event EventHandler ItemSelected;

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public CASSYQuantitiyNotifyer Quantity
        {
            get { return (CASSYQuantitiyNotifyer)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public QuantityMenuItem()
		{
			InitializeComponent();

            // Lifts the colour box by the application-wide ButtonBorderWidth resource, which must
            // be stored as a double for this cast to work.
            channelColorBox.TranslationY = -(double)Application.Current.Resources["ButtonBorderWidth"];
        }
       
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Always requests 80 by 110 units, whatever constraints are passed in.
            return new SizeRequest(new Size(80, 110));
        }

        static void OnQuantityChanged(BindableObject bindable, object oldValue, object newValue)
        {

            ((QuantityMenuItem)bindable).OnQuantityChanged((CASSYQuantitiyNotifyer)oldValue, (CASSYQuantitiyNotifyer)newValue);
        }

        static void OnSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private void Layout_Tapped(object sender, EventArgs e)
        {
            // A tap acts only while live values are shown or on an already selected quantity. In
            // those cases it selects the quantity and raises ItemSelected. Any other tap is ignored.
            if (Quantity.Quantity.OscilloscopeMode == MeasurementMode.LiveValue || Quantity.Selected)
            {
                if (!Quantity.Selected)
                {
                    Quantity.Selected = true;
                }
                ItemSelected?.Invoke(this, EventArgs.Empty);
            }
        }
        
        void OnQuantityChanged(CASSYQuantitiyNotifyer oldValue, CASSYQuantitiyNotifyer newValue)
        {
            // Drops the earlier subscription first so that messages about the old quantity stop
            // raising ItemSelected.
            if(oldValue != null)
                MessagingCenter.Unsubscribe<CASSYQuantity>(this, "toggle settings");

            // The XAML bindings then read from the new notifier.
            BindingContext = newValue;

            if (newValue != null)
            {
                // reduce fontsize if object has more than 4 chars
                if (StringFormatter.RemoveScriptChars(newValue.Symbol).Length > 4)
                    label.FontSize = 70 / (newValue.Symbol.Length) * 1.8;

                // The source filter is Quantity.Quantity, which is already the new value here, so
                // only messages sent by that quantity raise ItemSelected.
                MessagingCenter.Subscribe<CASSYQuantity>(this, "toggle settings", (x) =>
                {
                    ItemSelected?.Invoke(this, EventArgs.Empty);
                }, Quantity.Quantity);
            }
        }

        private void Selected_Tapped(object sender, EventArgs e)
        {
            // Unlike Layout_Tapped, this tap raises ItemSelected without checking the mode or the
            // selection.
            ItemSelected?.Invoke(this, EventArgs.Empty);
        }
    }
}
