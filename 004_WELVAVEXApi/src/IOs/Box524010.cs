/*
 * Models an input box for Sensor-type CASSYs. Its A side offers voltage and current, and its B
 * side offers voltage plus a cos-phi quantity. ConvertFrom takes over selections from other box
 * types and shifts their range indexes onto this box's tables. Every instance also sits in one
 * static list. Through that list, the add/remove and selection hooks show the B-side cos-phi only
 * while the A side of the same CASSY is in use, and force RMS whenever cos-phi is chosen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524010 : CASSYIO
	{
		/// <summary>
		/// Each type test runs on its own, and a RangeIndex change right after Convert adjusts
		/// whatever range Convert left on the target. In this voltage table a higher index is a
		/// narrower span, from 0 = ±100 V down to 5 = ±0.3 V.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524005 b524005 = invalidInput as Box524005;
			Box524013 b524013 = invalidInput as Box524013;
			Box524016AnalogIn b524016analogin = invalidInput as Box524016AnalogIn;
			Box524062 b524062 = invalidInput as Box524062;
			Box5240621 b5240621 = invalidInput as Box5240621;
			Box524438 b524438 = invalidInput as Box524438;
			Box52811 b52811 = invalidInput as Box52811;
			Box52812 b52812 = invalidInput as Box52812;
			if (b524005 != null)
			{
				if (b524005.AB == 0 && b524005.QuantityUA.Range.Max >= 0.3)
				{
					list.Convert(b524005.QuantityUA, QuantityU);
					QuantityU.RangeIndex++;
				}
			}
			if (b524013 != null && b524013.AB == AB)
			{
				// Box524013's voltage table runs from ±250 V down to ±0.1 V. Only the ±0.3 V to
				// ±100 V spans also exist here, so rms is false for the other two and voltage is
				// not taken over.
				bool rms = b524013.QuantityU.Range.Max >= 0.3 && b524013.QuantityU.Range.Max <= 100;
				if (rms)
				{
					list.Convert(b524013.QuantityU, QuantityU);
					// Box524013 has an extra ±250 V row at the top, so the same span sits one row
					// lower here: ±10 V is index 3 there and index 2 here.
					QuantityU.RangeIndex--;
				}
				// On side B, cos-phi follows only together with a convertible voltage range.
				if (AB == 0)
				{
					// I524010 ends at ±0.1 A, so Box524013's ±0.03 A range is not taken over.
					if (b524013.QuantityIA.Range.Max >= 0.1)
						list.Convert(b524013.QuantityIA, QuantityIA);
				}
				else if (rms)
					list.Convert(b524013.QuantityCosPhiB, QuantityCosPhiB);
			}
			if (b524016analogin != null)
			{
				if (AB == 0)
				{
					list.Convert(b524016analogin.QuantityUA, QuantityU);
					// Index 2 is ±10 V in this table, whatever range the source had.
					QuantityU.RangeIndex = 2;
				}
				else
				{
					list.Convert(b524016analogin.QuantityUB, QuantityU);
					QuantityU.RangeIndex = 2;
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
				QuantityU.RangeIndex++;
			}
			if (b5240621 != null)
			{
				// On side A a selected current wins. Otherwise voltage and cos-phi are converted
				// only when the source voltage range maximum exceeds 0.1.
				if (AB == 0 && b5240621.QuantityI.Selected)
					list.Convert(b5240621.QuantityI, QuantityIA);
				else if (b5240621.QuantityU.Range.Max > 0.1)
				{
					list.Convert(b5240621.QuantityU, QuantityU);
					QuantityU.RangeIndex++;
					list.Convert(b5240621.QuantityCosPhi, QuantityCosPhiB);
				}
			}
			if (b524438 != null)
			{
				list.Convert(b524438.QuantityU, QuantityU);
				QuantityU.RangeIndex++;
			}
			if (b52811 != null)
			{
				list.Convert(b52811.QuantityU, QuantityU);
				QuantityU.RangeIndex++;
			}
			if (b52812 != null && AB == 0)
				list.Convert(b52812.QuantityI, QuantityIA);
		}

		internal override void OnAddedToCASSYIOs(bool translating)
		{
			// myInputs is static and shared by every Box524010 on every CASSY. The visibility
			// check therefore runs with this box already in the list, or, on removal, already
			// gone.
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
			// Running again with translating false deselects a cos-phi that the translation left
			// hidden.
			SetCosPhiVisible(false);
		}

		protected override void OnQuantitySelected(CASSYQuantity quantity)
		{
			// Choosing cos-phi switches every Box524010 on the same CASSY, A and B side alike, to
			// RMS before the base handling runs.
			if (quantity != null && quantity == QuantityCosPhiB)
			{
				foreach (Box524010 input in myInputs)
				{
					if (input.CASSY == CASSY)
						input.Measurement = Measurement.Rms;
				}
			}
			base.OnQuantitySelected(quantity);
		}

		/// <summary>
		/// Cos-phi is visible only while some side-A Box524010 on the same CASSY has a selected
		/// quantity. Both branches break, so only the first side-B box of this CASSY is updated.
		/// Outside translation a hidden cos-phi is also deselected.
		/// </summary>
		private void SetCosPhiVisible(bool translating)
		{
			bool visible = false;
			foreach (Box524010 input in myInputs)
			{
				if (input.CASSY == CASSY && input.AB == 0 && input.SelectedQuantities.Count > 0)
				{
					visible = true;
					break;
				}
			}
			foreach (Box524010 input in myInputs)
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
			// Leaving RMS drops the side-B cos-phi selection, the counterpart of
			// OnQuantitySelected forcing RMS.
			if (Measurement != Measurement.Rms)
			{
				foreach (Box524010 input in myInputs)
				{
					if (input.CASSY == CASSY && input.AB == 1)
						input.QuantityCosPhiB.Selected = false;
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

		public override  ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get { return GetCASSYTypesCollection(CASSYTypes.Sensor); }
		}

		private static List<Box524010> myInputs = new List<Box524010>();



		/// <summary>
		/// Side A registers voltage and current as separate configurations. Side B registers
		/// voltage alone and voltage with cos-phi. The other side's quantity stays null.
		/// </summary>
		public Box524010(CASSY cassy, int ab)
			: base(cassy, ab, 0)
		{
			quantityU = new U524010(this);
			AddConfiguration(quantityU);
			if (AB == 0)
			{
				quantityIA = new I524010(this);
				AddConfiguration(quantityIA);
			}
			else
			{
				quantityCosPhiB = new CASSYCosPhiQuantity(this, false);
				AddConfiguration(quantityU, quantityCosPhiB);
			}
		}

		protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
		{
			// Quantity index 0 means voltage on channel 0 and cos-phi otherwise, 1 means current,
			// and any other value gives null.
			switch (quantityIndex)
			{
				case 0: return (channelIndex == 0) ? QuantityU : QuantityCosPhiB;
				case 1: return QuantityIA;
				default: return null;
			}
		}

		private class U524010 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration
		{
			public override bool MeasurementOriginOfInput
			{
				get { return true; }
			}
			public override bool IsFastOscilloscopeChannel
			{
				get { return true; }
			}
			public U524010(CASSYIO input) 
				: base(input, Properties.Resources.QuantityVoltage, "U")
			{
				// Rows run from widest to narrowest. The default index 2 is ±10 V.
				Ranges.Add(new CASSYRange(CASSYRanges.U100V, 1.0, -100, 100, 50.0, 1, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U30V, 1.0, -30, 30, 10.0, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -10, 10, 5.0, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1.0, -3, 3, 1.0, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1.0, -1, 1, 0.5, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U0V3, 1.0, -0.3, 0.3, 0.1, 4, Units.Volt));
				RangeIndex = 2;
			}
		}

		private class I524010 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration
		{
			public override bool MeasurementOriginOfInput
			{
				get { return true; }
			}
			public override bool IsFastOscilloscopeChannel
			{
				get { return true; }
			}
			public I524010(CASSYIO input)
				: base(input, Properties.Resources.QuantityCurrent, "I")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.I3A, 1.0, -3, 3, 1.0, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -1, 1, 0.5, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A3, 1.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A1, 1.0, -0.1, 0.1, 0.05, 4, Units.Ampere));
				RangeIndex = 1;
			}
		}
		/// <summary>
		/// The current socket exists only on side A. Ground is highlighted while any quantity is
		/// selected.
		/// </summary>
		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawSubD15();
			if (AB == 0)
			{
				g.DrawSymbol(g.SocketI, SymbolStyle.Left, QuantityIA.Selected ? this : null);
				g.DrawSocket(g.SocketI, Sockets.Red4mm, QuantityIA.Selected);
			}
			g.DrawSymbol(g.SocketU, SymbolStyle.Left, QuantityU.Selected ? this : null);
			g.DrawSocket(g.SocketU, Sockets.Red4mm, QuantityU.Selected);
			g.DrawSocket(g.SocketGnd, Sockets.Blue4mm, SelectedQuantities.Count > 0);
			if (!SensorBoxValid)
				g.DrawInvalid(g.FullRect);
			return g.FullRect;
		}

		internal override bool Select(BoxGraphics g, Point pos, bool set)
		{
			// Clicks above the midpoint between the current and voltage sockets pick current. For
			// example, sockets at y 20 and 60 give 40, so y 30 picks current. On side B every
			// click picks voltage.
			if (AB == 0 && pos.Y < (g.SocketI.Y + g.SocketU.Y) / 2)
				Select(QuantityIA, set);
			else
				Select(QuantityU, set);
			return true;
		}
	}
}
