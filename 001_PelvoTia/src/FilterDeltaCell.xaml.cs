/*
 * A settings cell for an IFilterDelta quantity that is visible only while the quantity's
 * measurement is Rms or AC, and re-checks this whenever the measurement changes. Its switch sets
 * the delta to 30 when on and 0 when off.
 */
using WELVAVEX.Api.IOs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterDeltaCell : QuantitySetting<IFilterDelta>
    {
        public FilterDeltaCell()
        {
            InitializeComponent();
        }

        protected override void OnQuantityChanged(IFilterDelta oldValue, IFilterDelta newValue)
		{
            // Unsubscribing from the replaced quantity stops it from still changing this cell's
            // visibility.
            if(oldValue != null)
                oldValue.MeasurementChanged -= Quantity_MeasurementChanged;

			if (newValue != null)
			{
                newValue.MeasurementChanged += Quantity_MeasurementChanged;

                SetVisibilityByMeasurement();
            	// Any nonzero delta shows the switch as on.
            	DeltaSwitch.IsToggled = newValue.Delta != 0;
            }
		}

		private void Quantity_MeasurementChanged(object sender, EventArgs e)
		{
            SetVisibilityByMeasurement();
        }

        private void SetVisibilityByMeasurement()
        {
            this.IsVisible = Quantity.Measurement == Measurement.Rms || 
                             Quantity.Measurement == Measurement.AC;
        }

        private void DeltaSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            Quantity.Delta = e.Value ? 30 : 0;
        }
    }
}
