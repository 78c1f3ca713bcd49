/*
 * A settings cell that lets the user pick one of seven correction modes for a calibration
 * quantity. It turns typed set points, and in the target modes the readings captured from the
 * quantity's MeasuredValue, into the quantity's Factor and Offset. When a quantity is assigned,
 * OnQuantityChanged picks the mode from which of Factor and Offset differ from their defaults, and
 * seeds the set points from them. Changing the picker resets state and raises change notifications
 * so the bound fields refresh. Clicking a set point button captures a reading and applies the
 * correction through CalcFactorOffset, except that mode 6 waits until both readings are captured.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Globalization;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	public partial class CalibrationCell : QuantitySetting<ICalibration>
	{
		/// <summary>
		/// Captured readings; null means nothing has been captured yet, and CalcFactorOffset reads
		/// null as 0 through GetValueOrDefault.
		/// </summary>
		double? sourcePoint1;
		double? sourcePoint2;
		double setPoint1;
		double setPoint2;

		/// <summary>
		/// In mode 6 the highlight means a reading has been captured; in other modes (and while the
		/// XAML loads, before the picker is set) it means the quantity's value differs from its default.
		/// </summary>
		public bool SetPoint1Set { get { return correctionPicker?.SelectedIndex == 6 ? sourcePoint1.HasValue : Quantity?.Offset != Quantity?.DefaultOffset; } }
		public bool SetPoint2Set { get { return correctionPicker?.SelectedIndex == 6 ? sourcePoint2.HasValue : Quantity?.Factor != Quantity?.DefaultFactor; } }

		public string SetPoint1
		{ 
			get
			{
				return Quantity == null ? "" : ChannelValue.ToString(setPoint1, Quantity.Range.Dec);
			}
			set
			{ 
				// Replacing "." with the culture's separator lets "1.5" parse where the separator
				// is a comma; if parsing fails, TryParse sets setPoint1 to 0.
				Double.TryParse(value.Replace(".", CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator), out setPoint1);
			} 
		}
		public string SetPoint2
		{ 
			get
			{
				// Modes 0 to 3 show setPoint2 as a factor with two decimals, and the target modes
				// use the quantity's own decimals.
				return Quantity == null ? "" : correctionPicker.SelectedIndex < 4 ? ChannelValue.ToString(setPoint2, 2) : ChannelValue.ToString(setPoint2, Quantity.Range.Dec);
			}
			set
			{ 
				Double.TryParse(value.Replace(".", CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator), out setPoint2);
			} 
		}

		public CalibrationCell()
		{
			InitializeComponent();
			correctionPicker.Items.Add(Languages.Off);
			correctionPicker.Items.Add(Languages.Offset);
			correctionPicker.Items.Add(Languages.Factor);
			correctionPicker.Items.Add(Languages.FactorAndOffset);
			correctionPicker.Items.Add(Languages.TargetValueOffset);
			correctionPicker.Items.Add(Languages.TargetValueFactor);
			correctionPicker.Items.Add(Languages.TwoTargetValues);
		}

		protected override void OnQuantityChanged (ICalibration oldValue, ICalibration newValue)
		{
			if (newValue != null)
			{
				// Checked in this order so a quantity with both values changed opens in mode 3
				// rather than mode 1 or 2.
				if (Quantity.Factor != Quantity.DefaultFactor && Quantity.Offset != Quantity.DefaultOffset)
				{
					correctionPicker.SelectedIndex = 3;
					setPoint1 = Quantity.Offset;
					setPoint2 = Quantity.Factor;
					OnPropertyChanged("SetPoint1");
					OnPropertyChanged("SetPoint2");
				}
				else if (Quantity.Factor != Quantity.DefaultFactor)
				{
					correctionPicker.SelectedIndex = 2;
					setPoint2 = Quantity.Factor;
					OnPropertyChanged("SetPoint2");
				}
				else if (Quantity.Offset != Quantity.DefaultOffset)
				{
					correctionPicker.SelectedIndex = 1;
					setPoint1 = Quantity.Offset;
					OnPropertyChanged("SetPoint1");
				}
				else
				{
					correctionPicker.SelectedIndex = 0;
				}
			}
		}


		void correctionPicker_SelectedIndexChanged (object sender, EventArgs e)
		{
			switch (correctionPicker.SelectedIndex)
			{
				case 0: //off
					DisableCorrection();
					break;
				case 1: //offset
				case 2: //factor
				case 3: //factor + offset
					// Seeding from the quantity's current values makes the editor start from what
					// is already applied.
					setPoint1 = Quantity.Offset;
					setPoint2 = Quantity.Factor;
					break;
				case 4: //target value
				case 5: //target value
				case 6: //two target values
					// Target modes restore the defaults and clear the old captures so a stale
					// reading is never combined with a new target.
					DisableCorrection();
					setPoint1 = 0;
					setPoint2 = 0;
					sourcePoint1 = null;
					sourcePoint2 = null;
					break;
			}
			OnPropertyChanged("SetPoint1");
			OnPropertyChanged("SetPoint2");
			OnPropertyChanged("SetPoint1Set");
			OnPropertyChanged("SetPoint2Set");
		}

		void setPoint_Clicked (object sender, EventArgs e)
		{
			// The button's StyleId, "1" or "2", selects which reading slot is filled.
			if ((sender as View).StyleId == "1")
			{
				sourcePoint1 = Quantity.MeasuredValue;
			}
			if ((sender as View).StyleId == "2")
			{
				sourcePoint2 = Quantity.MeasuredValue;
			}
			// Every mode except 6 applies on each click; mode 6 needs both readings before the
			// two-point line exists.
			if (correctionPicker.SelectedIndex != 6 || (sourcePoint1.HasValue && sourcePoint2.HasValue))
			{
				ApplyCorrection();
			}
			OnPropertyChanged("SetPoint1Set");
			OnPropertyChanged("SetPoint2Set");
		}

		void CalcFactorOffset(out double factor, out double offset)
		{
			switch (correctionPicker.SelectedIndex)
			{
				case 0:	//off
					offset = Quantity.DefaultOffset;
					factor = Quantity.DefaultFactor;
					break;
				case 1: //offset
					offset = setPoint1;
					factor = Quantity.DefaultFactor;
					break;
				case 2: //factor
					offset = Quantity.DefaultOffset;
					factor = setPoint2;
					break;
				case 3: //offset + factor
					offset = setPoint1;
					factor = setPoint2;
					break;
				case 4: //target value
					// The offset shifts the reading onto the target: with target 20 and captured
					// reading 18.5, the offset is 1.5.
					offset = (setPoint1 - sourcePoint1.GetValueOrDefault());
					factor = Quantity.DefaultFactor;
					break;
				case 5: //target value
					// The factor comes from the line through the (reading, target) pair and the
					// origin, and the offset stays at its default.
					var sourcePoint = new Point(sourcePoint2.GetValueOrDefault(), setPoint2);
					var targetPoint = new Point(0, 0);
					offset = Quantity.DefaultOffset;
					factor = sourcePoint.GetSlope(targetPoint);
					break;
				case 6: //two target values
					// Each point pairs a captured reading with its typed target, and the offset
					// and slope come from the line through the two points.
					var sP1 = new Point(sourcePoint1.GetValueOrDefault(), setPoint1);
					var sP2 = new Point(sourcePoint2.GetValueOrDefault(), setPoint2);
					offset = sP1.GetOffset(sP2);
					factor = sP1.GetSlope(sP2);
					break;
				default:
					offset = Quantity.DefaultOffset;
					factor = Quantity.DefaultFactor;
					break;
			}
		}

		void ApplyCorrection()
		{
			// Without a quantity there is nothing to write to, so the call does nothing.
			if (Quantity != null)
			{
				double factor;
				double offset;
				CalcFactorOffset(out factor, out offset);
				Quantity.Factor = factor;
				Quantity.Offset = offset;
			}
		}

		void DisableCorrection()
		{
			if (Quantity != null)
			{
				Quantity.Factor = Quantity.DefaultFactor;
				Quantity.Offset = Quantity.DefaultOffset;
			}
		}
	}
}
