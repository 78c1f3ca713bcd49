/*
 * Binds the two trigger thresholds of an IThresholds quantity, labelled 0 → 1 and 1 → 0, to
 * pickers and entries by turning picker indices into threshold fields and back. When the quantity
 * changes, OnQuantityChanged moves the BinaryValueChanged subscription, rebuilds
 * TriggerQuantities, re-syncs the selected trigger quantities, raises change notifications and
 * shows or hides the per-threshold controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	public partial class ThresholdsCell : QuantitySetting<IThresholds>
	{
		/// <summary>
		/// A new list is built from TriggerQuantities on every read; its "Off" entry has a null
		/// value.
		/// </summary>
		public List<KeyValuePair<string, CASSYQuantity>> TriggerQuantityList => TriggerQuantities.ToList();
		public List<string> TriggerSlopeValues { get; } = new List<string> { Languages.Rising, Languages.Falling };
	    /// <summary>
	    /// Index 0 means the duration is off; DurationStrings holds the labels for the same
	    /// indices.
	    /// </summary>
	    public int[] Durations { get; } = {0, 1, 5, 10, 30};
		public string[] DurationStrings { get; }

		private KeyValuePair<string, CASSYQuantity> trigger01Quantity;

		public KeyValuePair<string, CASSYQuantity> Trigger01Quantity
		{
			get { return trigger01Quantity; }
            set
			{
				trigger01Quantity = value;
				// With no Quantity yet, only the selection is stored and no threshold is changed.
				if (Quantity == null) return;
				Quantity.Threshold01.TriggerQuantity = trigger01Quantity.Value;
				// Choosing the "Off" entry stores null and so turns the trigger off.
				Quantity.Threshold01.TriggerActive = Quantity.Threshold01.TriggerQuantity != null;
				UpdateEntryVisibility();
			}
		}

		private KeyValuePair<string, CASSYQuantity> trigger10Quantity;

		public KeyValuePair<string, CASSYQuantity> Trigger10Quantity
		{
			get { return trigger10Quantity; }
			set
			{
				trigger10Quantity = value;
				if (Quantity == null) return;
				Quantity.Threshold10.TriggerQuantity = trigger10Quantity.Value;
				Quantity.Threshold10.TriggerActive = Quantity.Threshold10.TriggerQuantity != null;
				UpdateEntryVisibility();
			}
		}

		public int Trigger01SlopeIndex
		{
			get { return GetSlopeIndex(Quantity?.Threshold01); }
			set { SetSlopeIndex(Quantity?.Threshold01, value); }
		}

		public int Trigger10SlopeIndex
		{
			get { return GetSlopeIndex(Quantity?.Threshold10); }
			set { SetSlopeIndex(Quantity?.Threshold10, value); }
		}

		public int Trigger01DurationIndex
		{
			get { return GetDurationIndex(Quantity?.Threshold01); }
			set { SetDuration(Quantity?.Threshold01, value); }
		}

		public int Trigger10DurationIndex
		{
			get { return GetDurationIndex(Quantity?.Threshold10); }
			set { SetDuration(Quantity?.Threshold10, value); }
		}

		public Dictionary<string, CASSYQuantity> TriggerQuantities { get; } = new Dictionary<string, CASSYQuantity>();

		public ThresholdsCell()
		{
			DurationStrings = Durations.Select(d => d == 0 ? Languages.Off : d + " s").ToArray();
			InitializeComponent();
			entry01.Text = Languages.Trigger + " 0 → 1";
			entry10.Text = Languages.Trigger + " 1 → 0";
		}

		private int GetDurationIndex(Threshold threshold)
		{
			if (threshold == null) return -1;
		    if (threshold?.DurationActive == true)
		    {
                // durations between the supported values are mapped to the next lower one
                var duration = threshold.Duration;
                // Values below 1 count as 1, so an active duration never maps to the off index 0.
                if (duration < Durations[1]) duration = Durations[1];
                var index = Array.BinarySearch(Durations, duration);
                // A miss gives the complement of the insertion point, so this picks the next lower
                // entry: 7 gives insertion point 3, then index 2 (5 s); 60 gives index 4 (30 s).
                if (index < 0) index = ~index - 1;
                return index;
		    }
		    return 0;
		}

		private void SetDuration(Threshold threshold, int pickerIndex)
		{
			if (threshold != null)
			{
				// Index 0 or an out-of-range index turns the duration off and resets Duration to
				// 1.
				threshold.DurationActive = pickerIndex > 0 && pickerIndex < Durations.Length;
				threshold.Duration = threshold.DurationActive ? Durations[pickerIndex] : 1;
			}
		}

		private int GetSlopeIndex(Threshold threshold)
		{
			if (threshold == null) return -1;
			// 0 is Rising and 1 is Falling, matching the order of TriggerSlopeValues.
			return threshold.TriggerRising ? 0 : 1;
		}

		private void SetSlopeIndex(Threshold threshold, int pickerIndex)
		{
			// -1 means no selection, and it leaves the slope unchanged.
			if (threshold != null && pickerIndex != -1)
			    threshold.TriggerRising = pickerIndex == 0 ? true : false;
		}

        protected override void OnQuantityChanged(IThresholds oldValue, IThresholds newValue)
		{
			// The value switch follows the thresholds' switching.
			if (oldValue != null) oldValue.BinaryValueChanged -= Quantity_BinaryValueChanged;
			// newValue is dereferenced, so it must not be null.
			newValue.BinaryValueChanged += Quantity_BinaryValueChanged;
			TriggerQuantities.Clear();
			// "Off" is added first with a null value, so a threshold with no trigger quantity
			// matches it below; a repeated Symbol makes Add throw.
			TriggerQuantities.Add(Languages.Off, null);
		    foreach (var quantity in newValue.TriggerQuantities)
            {
                TriggerQuantities.Add(quantity.Symbol, quantity);
            }
			// Only the backing fields are set, so the setters do not write back into the
			// thresholds.
			trigger01Quantity = TriggerQuantityList.FirstOrDefault(pair => pair.Value == Quantity?.Threshold01.TriggerQuantity);
			trigger10Quantity = TriggerQuantityList.FirstOrDefault(pair => pair.Value == Quantity?.Threshold10.TriggerQuantity);

			// Bound pickers re-read every index, because each one comes from the new thresholds.
			OnPropertyChanged("TriggerQuantityList");
			OnPropertyChanged("Trigger01Quantity");
			OnPropertyChanged("Trigger10Quantity");
			OnPropertyChanged("Trigger01SlopeIndex");
			OnPropertyChanged("Trigger01DurationIndex");
			OnPropertyChanged("Trigger10SlopeIndex");
			OnPropertyChanged("Trigger10DurationIndex");
			UpdateEntryVisibility();
		}

		/// <summary>
		/// The event may arrive off the UI thread, so the Quantity notification is posted to the
		/// main thread.
		/// </summary>
		private void Quantity_BinaryValueChanged(object sender, EventArgs e) => Device.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(Quantity)));

		private void UpdateEntryVisibility()
		{
			// This needs a non-null Quantity; units and controls follow whether each trigger
			// quantity is set.
			unit01.Text = Quantity.Threshold01.TriggerQuantity?.Unit;
			unit10.Text = Quantity.Threshold10.TriggerQuantity?.Unit;
			level01.IsVisible = slope01.IsVisible = duration01.IsVisible = Quantity.Threshold01.TriggerQuantity != null;
			level10.IsVisible = slope10.IsVisible = duration10.IsVisible = Quantity.Threshold10.TriggerQuantity != null;
		}

		private void TriggerQuantityPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateEntryVisibility();
		}
	}
}
