/*
 * Fills a picker with gate-time choices in the same order as interuptorWidths, and maps between
 * the picked position and the quantity's GateTime through WidthIndex.
 */
using System;
using System.Globalization;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;

namespace PelvoTia
{
	public partial class GateTimeCell : QuantitySetting<IGateTime>
	{
		/// <summary>
		/// Index 0 is paired with the Manual item and the rest become picker items, so a picker
		/// position equals a list index.
		/// </summary>
		readonly List<double> interuptorWidths = new List<double> { 0.0, 1.0, 5.0, 10.0, 30.0, 60.0, 100.0 };

		public GateTimeCell ()
		{
			InitializeComponent ();

			measurementPicker.Items.Add(Languages.Manual);
			foreach (double width in interuptorWidths.Skip(1)) {
				string text = string.Format (CultureInfo.CurrentCulture, "{0:F0} {1}", width, Units.Second);
				measurementPicker.Items.Add(text);
			}
		}

		public int WidthIndex {
			get {
				// Returns -1 for a GateTime not in the list.
				if (Quantity != null)
					return interuptorWidths.IndexOf (Quantity.GateTime);
				return -1;
			}
			set {
				if (value != WidthIndex && Quantity != null) {
					Quantity.GateTime = interuptorWidths [value];
					OnPropertyChanged ("WidthIndex");
				}
			}
		}

		protected override void OnQuantityChanged(IGateTime oldValue, IGateTime newValue)
		{
			// Re-reads WidthIndex for the newly bound quantity.
			OnPropertyChanged ("WidthIndex");
		}
	}
}
