/*
 * Shows an MCA quantity's channel count, pulse polarity and gain as bindable properties for a cell
 * view. Each setter writes through to the quantity and raises its own change notice, and a newly
 * assigned quantity re-announces all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PelvoTia
{
	public partial class McaCell : QuantitySetting<WELVAVEX.Api.IOs.IMca>
	{
		/// <summary>
		/// The picker is filled in this order, so a picker index is also an index into this list.
		/// </summary>
		readonly List<int> channelCounts = new List<int> { 256, 512, 1024, 2048 };

		public McaCell() : base()
		{
			InitializeComponent();
			channelCountPicker.Items.AddRange(channelCounts.Select(x => x.ToString()));
		}

		#region UI
		public int ChannelCountIndex
		{
			// Gives -1 when there is no quantity or its channel count is not in the list.
			get { return Quantity == null ? -1 : channelCounts.IndexOf(Quantity.ChannelCount); }
			set
			{
				if (Quantity != null && value != ChannelCountIndex)
				{
					Quantity.ChannelCount = channelCounts[value];
					OnPropertyChanged(nameof(ChannelCountIndex));
				}
			}
		}

		public bool NegativePulses
		{
			get { return Quantity == null ? false : (Quantity.Gain < 0); }
			set
			{
				if (Quantity != null && value != NegativePulses)
				{
					// Polarity lives only in the sign of Gain, so negating flips it and keeps the
					// magnitude.
					Quantity.Gain *= -1;
					OnPropertyChanged(nameof(NegativePulses));
				}
			}
		}

		public double Gain
		{
			// Shows ten times the absolute gain, rounded: a gain of -1.25 shows as 13. With no
			// quantity it shows 10.
			get { return Quantity == null ? 10 : Math.Round(Math.Abs(Quantity.Gain) * 10); }
			set
			{
				if (Quantity != null && value != Gain)
				{
					// Divides by ten and keeps the current sign: 15 with a negative gain stores
					// -1.5.
					Quantity.Gain = (Quantity.Gain < 0 ? -1 : 1) * value / 10;
					OnPropertyChanged(nameof(Gain));
				}
			}
		}
		#endregion UI

		protected override void OnQuantityChanged(WELVAVEX.Api.IOs.IMca oldValue, WELVAVEX.Api.IOs.IMca newValue)
		{
			if (newValue != null)
			{
				OnPropertyChanged(nameof(ChannelCountIndex));
				OnPropertyChanged(nameof(NegativePulses));
				OnPropertyChanged(nameof(Gain));
			}
		}
	}
}
