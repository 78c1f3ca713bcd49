/*
 * Binds a picker to a timer-stop setting: the first entry disables it, later entries map to fixed
 * counts, and the selected index is read from and written back to the current quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using WELVAVEX.Api.IOs;
using WELVAVEX.Api;

namespace PelvoTia
{
	public partial class TimerStopCell : QuantitySetting<ITimerStop>
	{
		public TimerStopCell()
		{
			InitializeComponent();
		}

		static readonly int[] timerCounts = { 1, 2, 3, 4, 5, 21, 50, 60, 70, 80, 90, 100, 120, 140, 160 };

		public int TimerStopIndex
		{
			get
			{
				// Gives -1 with no quantity, 0 when disabled, otherwise the count's position
				// shifted by one for the disabled entry.
				if (Quantity == null)
					return -1;
				else if (!Quantity.TimerStop)
					return 0;
				else
					return FindIndex(timerCounts, Quantity.TimerStopCount) + 1;
			}
			set
			{
				if (Quantity != null && value >= 0 && value != TimerStopIndex)
				{
					if (value == 0)
						Quantity.TimerStop = false;
					else
					{
						Quantity.TimerStop = true;
						// Index 3 selects timerCounts[2], a count of 3.
						Quantity.TimerStopCount = timerCounts[value - 1];
					}
					OnPropertyChanged(nameof(TimerStopIndex));
				}
			}
		}

		protected override void OnQuantityChanging(ITimerStop oldValue, ITimerStop newValue)
		{
			var distance = (newValue as ISpokeDistance)?.SpokeDistance ?? 0;
			measurementPicker.Items.Clear();
			measurementPicker.Items.Add(Languages.Disabled);
			measurementPicker.Items.AddRange(timerCounts.Select(x =>
			{
				if (distance == 0 || x < 10)
					return x.ToString();
				else
				{
					// Spans count minus one gaps, rounded to 0.05; spacing 50 with count 21 gives
					// 20 gaps, shown as 1.00.
					var km = (x - 1) * distance / 1000;
					km = Math.Round(km / 0.05) * 0.05;
					return $"{x} ({km:N2} {Units.Meter})";
				}
			}));
		}

		protected override void OnQuantityChanged(ITimerStop oldValue, ITimerStop newValue)
		{
			// Items were rebuilt before the change, so the bound index refreshes afterwards.
			if (newValue != null)
				OnPropertyChanged(nameof(TimerStopIndex));
		}
	}
}
