/*
 * Models an input box for Sensor2-type CASSYs, drawn on the second socket set. Its A side offers
 * voltage and current, and its B side offers voltage plus cos-phi. Its static myInputs list is
 * separate from Box524010's. Through it, the same hooks show side-B cos-phi only while side A of
 * the same CASSY is in use, and force RMS when cos-phi is selected. ConvertFrom remaps selections
 * from other boxes onto its wider tables. OnMeasurementChanged also stretches the top voltage
 * range for RMS and AC.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524013 : CASSYIO
	{
		internal override int SetSensorBoxValid()
		{
			return SensorBox;
		}

		/// <summary>
		/// Unlike Box524010, no invalid overlay is drawn. The current socket appears only on side
		/// A.
		/// </summary>
		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			if (AB == 0)
			{
				g.DrawSymbol(g.SocketI2, SymbolStyle.Right, QuantityIA.Selected ? this : null);
				g.DrawSocket(g.SocketI2, Sockets.Red4mm, QuantityIA.Selected);
			}
			g.DrawSymbol(g.SocketU2, SymbolStyle.Right, QuantityU.Selected ? this : null);
			g.DrawSocket(g.SocketU2, Sockets.Red4mm, QuantityU.Selected);
			g.DrawSocket(g.SocketGnd2, Sockets.Blue4mm, SelectedQuantities.Count > 0);
			return g.FullRect;
		}

		internal override bool Select(BoxGraphics g, Point pos, bool set)
		{
			// Same midpoint test as Box524010, but on the second socket set. Side B always picks
			// voltage.
			if (AB == 0 && pos.Y < (g.SocketI2.Y + g.SocketU2.Y) / 2)
				Select(QuantityIA, set);
			else
				Select(QuantityU, set);
			return true;
		}

		/// <summary>
		/// A RangeIndex change after Convert adjusts the range Convert left on the target. Here
		/// index 0 is ±250 V and each step narrows, down to ±0.1 V at index 7. Sources that get one
		/// step in Box524010 get two here, matching the extra top row.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524005 b524005 = invalidInput as Box524005;
			Box524010 b524010 = invalidInput as Box524010;
			Box524016AnalogIn b524016analogin = invalidInput as Box524016AnalogIn;
			Box524062 b524062 = invalidInput as Box524062;
			Box5240621 b5240621 = invalidInput as Box5240621;
			Box524438 b524438 = invalidInput as Box524438;
			Box52811 b52811 = invalidInput as Box52811;
			Box52812 b52812 = invalidInput as Box52812;
			if (b524005 != null)
			{
				list.Convert(b524005.QuantityUA, QuantityU);
				QuantityU.RangeIndex += 2;
			}
			// Box524010 lacks the ±250 V row, so its ±10 V at index 2 becomes index 3 here. Unlike
			// the reverse direction, every range converts, and current or cos-phi follows by side
			// without a range check.
			if (b524010 != null && b524010.AB == AB)
			{
				list.Convert(b524010.QuantityU, QuantityU);
				QuantityU.RangeIndex++;
				if (AB == 0)
					list.Convert(b524010.QuantityIA, QuantityIA);
				else
					list.Convert(b524010.QuantityCosPhiB, QuantityCosPhiB);
			}
			if (b524016analogin != null)
			{
				if (AB == 0)
				{
					list.Convert(b524016analogin.QuantityUA, QuantityU);
					// Index 3 is ±10 V in this table.
					QuantityU.RangeIndex = 3;
				}
				else
				{
					list.Convert(b524016analogin.QuantityUB, QuantityU);
					QuantityU.RangeIndex = 3;
					list.Convert(b524016analogin.QuantityCosPhi, QuantityCosPhiB);
				}
			}
			if (b524062 != null)
			{
				if (AB == 0)
				{
					list.Convert(b524062.QuantityI, QuantityIA);
					QuantityIA.RangeIndex++;
				}
				list.Convert(b524062.QuantityU, QuantityU);
				QuantityU.RangeIndex += 2;
			}
			if (b5240621 != null)
			{
				// On side A a selected current wins. Otherwise voltage and cos-phi are converted
				// without any range check.
				if (AB == 0 && b5240621.QuantityI.Selected)
					list.Convert(b5240621.QuantityI, QuantityIA);
				else
				{
					list.Convert(b5240621.QuantityU, QuantityU);
					QuantityU.RangeIndex += 2;
					list.Convert(b5240621.QuantityCosPhi, QuantityCosPhiB);
				}
			}
			if (b524438 != null)
			{
				list.Convert(b524438.QuantityU, QuantityU);
				QuantityU.RangeIndex += 2;
			}
			if (b52811 != null)
			{
				list.Convert(b52811.QuantityU, QuantityU);
				QuantityU.RangeIndex += 2;
			}
			if (b52812 != null && AB == 0)
				list.Convert(b52812.QuantityI, QuantityIA);
		}

		internal override void OnAddedToCASSYIOs(bool translating)
		{
			// The list is static and shared by every Box524013 on every CASSY. The visibility
			// check runs after this box is added or removed.
			myInputs.Add(this);
			SetCosPhiVisible(translating);
		}

		internal override void OnRemovedFromCASSYIOs(bool translating)
		{
			myInputs.Remove(this);
			SetCosPhiVisible(translating);
		}

		internal override void OnTranslateComplete()
		{
			// With translating false, a cos-phi left hidden by the translation is now also
			// deselected.
			SetCosPhiVisible(false);
		}

		protected override void OnQuantitySelected(CASSYQuantity quantity)
		{
			if (quantity != null && quantity == QuantityCosPhiB)
			{
				foreach (Box524013 input in myInputs)
				{
					if (input.CASSY == CASSY)
						input.Measurement = Measurement.Rms;
				}
			}
			base.OnQuantitySelected(quantity);
		}

		/// <summary>
		/// Cos-phi is visible only while some side-A Box524013 on the same CASSY has a selected
		/// quantity. Only the first matching side-B box is updated. Outside translation a hidden
		/// cos-phi is deselected.
		/// </summary>
		private void SetCosPhiVisible(bool translating)
		{
			bool visible = false;
			foreach (Box524013 input in myInputs)
			{
				if (input.CASSY == CASSY && input.AB == 0 && input.SelectedQuantities.Count > 0)
				{
					visible = true;
					break;
				}
			}
			foreach (Box524013 input in myInputs)
			{
				if (input.CASSY == CASSY && input.AB == 1)
				{
					input.QuantityCosPhiB.Visible = visible;
					if (translating || input.QuantityCosPhiB.Visible)
						break;
					else
					{
						input.QuantityCosPhiB.Selected = false;
						break;
					}
				}
			}
		}

		protected override void OnMeasurementChanged()
		{
			base.OnMeasurementChanged();
			if (Measurement != Measurement.Rms)
			{
				foreach (Box524013 input in myInputs)
				{
					if (input.CASSY == CASSY && input.AB == 1)
						input.QuantityCosPhiB.Selected = false;
				}
			}
			// The top row, built as ±250 V, is stretched to ±360 under RMS or AC and set back to
			// ±250 for any other measurement. Comparing Min first skips the write when the row
			// already has the wanted bounds. quantityU is null only until the constructor assigns
			// it.
			if (Measurement == Measurement.Rms || Measurement == Measurement.AC)
			{
				if (QuantityU != null && QuantityU.Ranges[0].Min != -360)
				{
					QuantityU.Ranges[0].Min = -360;
					QuantityU.Ranges[0].Max = 360;
				}
			}
			if (Measurement != Measurement.Rms && Measurement != Measurement.AC)
			{
				if (QuantityU != null && QuantityU.Ranges[0].Min != -250)
				{
					QuantityU.Ranges[0].Min = -250;
					QuantityU.Ranges[0].Max = 250;
				}
			}	
		}

		private CASSYQuantity quantityU;
		private CASSYQuantity quantityIA;
		private CASSYQuantity quantityCosPhiB;
		public CASSYQuantity QuantityU
		{
			get { return quantityU; }
		}
		public CASSYQuantity QuantityIA
		{
			get { return quantityIA; }
		}
		public CASSYQuantity QuantityCosPhiB
		{
			get { return quantityCosPhiB; }
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get { return GetCASSYTypesCollection(CASSYTypes.Sensor2); }
		}

		private static List<Box524013> myInputs = new List<Box524013>();



		/// <summary>
		/// Side A registers voltage and current as separate configurations. Side B registers
		/// voltage alone and voltage with cos-phi. The other side's quantity stays null.
		/// </summary>
		public Box524013(CASSY cassy, int ab)
			: base(cassy, ab, -1)
		{
			quantityU = new U524013(this);
			AddConfiguration(quantityU);
			if (AB == 0)
			{
				quantityIA = new I524013(this);
				AddConfiguration(quantityIA);
			}
			else
			{
				quantityCosPhiB = new CASSYCosPhiQuantity(this, false);
				AddConfiguration(quantityU, quantityCosPhiB);
			}
		}

		private class U524013 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration
		{
			public override bool MeasurementOriginOfInput
			{
				get { return true; }
			}
			public override bool IsFastOscilloscopeChannel
			{
				get { return true; }
			}
			public U524013(CASSYIO input) : base(input, Properties.Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.U250V, 1.0, -250, 250, 100.0, 1, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U100V, 1.0, -100, 100, 50.0, 1, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U30V, 1.0, -30, 30, 10.0, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -10, 10, 5.0, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1.0, -3, 3, 1.0, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1.0, -1, 1, 0.5, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U0V3, 1.0, -0.3, 0.3, 0.1, 4, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U0V1, 1.0, -0.1, 0.1, 0.05, 4, Units.Volt));
				// Default index 3 is ±10 V, the same span as Box524010's default index 2.
				RangeIndex = 3;
			}
		}

		private class I524013 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration
		{
			public override bool MeasurementOriginOfInput
			{
				get { return true; }
			}
			public override bool IsFastOscilloscopeChannel
			{
				get { return true; }
			}
			public I524013(CASSYIO input)
				: base(input, Properties.Resources.QuantityCurrent, "I")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.I3A, 1.0, -3, 3, 1.0, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -1, 1, 0.5, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A3, 1.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A1, 1.0, -0.1, 0.1, 0.05, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A03, 1.0, -0.03, 0.03, 0.01, 5, Units.Ampere));
				// Default index 1 is ±1 A. The extra ±0.03 A row has no counterpart in Box524010.
				RangeIndex = 1;
			}
		}
	}
}
