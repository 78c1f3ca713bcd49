/*
 * Connects a range quantity to a picker and an auto-range switch. When the quantity is replaced,
 * it unsubscribes from the old one, fills the picker with each range's text and listens for range
 * changes. On a change, labels are rewritten on the main thread only if origin or measurement
 * changed.
 */
using System;
namespace PelvoTia
{
	public partial class RangeCell : QuantitySetting<WELVAVEX.Api.IOs.IRange>
	{
		WELVAVEX.Api.IOs.Origin origin;
		WELVAVEX.Api.IOs.Measurement measurement;
		
		public RangeCell ()
		{
			InitializeComponent();
		}
		
		public bool IsAutoRange {
			get { return Quantity is WELVAVEX.Api.IOs.IAutoRange && ((WELVAVEX.Api.IOs.IAutoRange)Quantity).AutoRange; }
			set {
				// Setting has no effect on quantities without auto-range support.
				if (Quantity is WELVAVEX.Api.IOs.IAutoRange) {
					((WELVAVEX.Api.IOs.IAutoRange)Quantity).AutoRange = value;
					OnPropertyChanged ("IsAutoRange");
				}
			}
		}
		
		public int RangeIndex {
			get { return Quantity == null ? 0 : Quantity.RangeIndex; }
			set {
				// A value of -1 is ignored and never reaches the quantity.
				if (Quantity != null && Quantity.RangeIndex != value && value != -1) {
					Quantity.RangeIndex = value;
					OnPropertyChanged ("RangeIndex");
				}
			}
		}

		protected override void OnQuantityChanged (WELVAVEX.Api.IOs.IRange oldValue, WELVAVEX.Api.IOs.IRange newValue)
		{
			if (oldValue != null) {
				oldValue.RangeChanged -= Range_RangeChanged;
			}
			rangePicker.Items.Clear ();
			if (newValue != null) {
				// The switch shows only for auto-range quantities that are not also IRangeMax.
				autoRangeSwitchEntry.IsVisible = Quantity is WELVAVEX.Api.IOs.IAutoRange && !(Quantity is WELVAVEX.Api.IOs.IRangeMax);
				foreach (WELVAVEX.Api.IOs.CASSYRange r in newValue.Ranges) {
					rangePicker.Items.Add (r.ToString (newValue.Measurement, newValue.Origin));
				}
				newValue.RangeChanged += Range_RangeChanged;
				// Cached so Range_RangeChanged can skip relabelling when origin is unchanged.
				origin = newValue.Origin;
			}
			OnPropertyChanged ("RangeIndex");
			OnPropertyChanged ("IsAutoRange");
		}
		
		void Range_RangeChanged(object sender, EventArgs e)
		{
			if (origin != Quantity.Origin || measurement != Quantity.Measurement) {
				int index = 0;
				// Labels are replaced by position, so the range list must match the picker's item
				// count.
				Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
					foreach (WELVAVEX.Api.IOs.CASSYRange r in Quantity.Ranges) {
						rangePicker.Items[index++] = r.ToString (Quantity.Measurement, Quantity.Origin);
					}
				});
				origin = Quantity.Origin;
				measurement = Quantity.Measurement;
			}
			OnPropertyChanged ("RangeIndex");
		}
	}
}
