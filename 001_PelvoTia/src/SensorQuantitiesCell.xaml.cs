/*
 * Lists CASSYQuantity items in a picker and ties the picker position to the item whose Selected
 * flag is set. Choosing a new index marks that item and broadcasts it with a "toggle settings"
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SensorQuantitiesCell : QuantitySetting<IList>
	{
		public SensorQuantitiesCell()
		{
			InitializeComponent();
		}

		public int SensorIndex
		{
			get
			{
				if (this.Quantity == null)
					return 0;
				// FirstOrDefault yields null when no item is selected, so the result then depends
				// on how this list's IndexOf treats null.
				return this.Quantity.IndexOf(Quantity.Cast<CASSYQuantity>().FirstOrDefault(q => q.Selected));
			}
			set
			{
				// Ignoring an unchanged index keeps a repeated set from sending another toggle
				// message.
				if (this.Quantity != null && value != SensorIndex)
				{
					((CASSYQuantity)Quantity[value]).Selected = true;
					MessagingCenter.Send<CASSYQuantity>((CASSYQuantity)Quantity[value], "toggle settings");
					OnPropertyChanged("SensorIndex");
				}
			}
		}

		protected override void OnQuantityChanged(IList oldValue, IList newValue)
		{
			sensorPicker.Items.Clear();
			if (newValue != null)
			{
				foreach (var n in newValue.Cast<CASSYQuantity>())
				{
					sensorPicker.Items.Add(n.Comment.ReplaceAllGreekLetters());
				}
			}
			// The items are rebuilt before Update, so the position it receives indexes the new
			// list.
			sensorPicker.Update(SensorIndex);
			OnPropertyChanged("SensorIndex");
		}
	}
}
