/*
 * Provides the fixed voltage input of a micro voltage CASSY, always at position 0 and with an
 * empty sensor box name. Its single quantity U has ranges of ±30, ±10 and ±3 V and tares by offset
 * compensation. It is drawn as a symbol with a red and a blue 4 mm socket, shown as selected while
 * U is. ConvertFrom adopts voltage setups from six box types, but only where the source range tops
 * out between 3 and 30 V.
 */
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box52811 : CASSYIO
	{
		private CASSYQuantity quantityU;

		public CASSYQuantity QuantityU
		{
			get
			{
				return quantityU;
			}
		}

		public override string SensorBoxName { get { return ""; } }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.MicroVoltage); } }

		public Box52811(CASSY cassy) :
			base(cassy, 0, 52811)
		{
			quantityU = new U52811(this);

			AddConfiguration(new CASSYQuantity[] { quantityU });
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawSymbol(g.SocketM, SymbolStyle.Left, this);
			g.DrawSocket(g.SocketM1, Sockets.Red4mm, QuantityU.Selected);
			g.DrawSocket(g.SocketM2, Sockets.Blue4mm, QuantityU.Selected);
			return g.SmallBox;
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524005 box5 = invalidInput as Box524005;
			Box524010 box10 = invalidInput as Box524010;
			Box524013 box13 = invalidInput as Box524013;
			Box524062 box62 = invalidInput as Box524062;
			Box5240621 box621 = invalidInput as Box5240621;
			Box524438 box4438 = invalidInput as Box524438;

			// From Box524005 only input A (AB 0) and its QuantityUA are taken.
			if (box5 != null && box5.AB == 0
			    && box5.QuantityUA.Range.Max >= 3 && box5.QuantityUA.Range.Max <= 30)
			{ // Boxsensor 524 005, A
				list.Convert(box5.QuantityUA, QuantityU);
			}

			if (box10 != null
			    && box10.QuantityU.Range.Max >= 3 && box10.QuantityU.Range.Max <= 30)
			{ // Boxsensor 524 010
				list.Convert(box10.QuantityU, QuantityU);
				// Moves the converted index one place earlier in this input's three-range list;
				// the Box524013 branch below moves it two places.
				QuantityU.RangeIndex -= 1;
			}

			if (box13 != null
			    && box13.QuantityU.Range.Max >= 3 && box13.QuantityU.Range.Max <= 30)
			{ // Boxsensor 524 013
				list.Convert(box13.QuantityU, QuantityU);
				QuantityU.RangeIndex -= 2;
			}

			if (box62 != null
			    && box62.QuantityU.Range.Max >= 3 && box62.QuantityU.Range.Max <= 30)
			{ // Boxsensor 524 062
				list.Convert(box62.QuantityU, QuantityU);
			}

			if (box621 != null
			    && box621.QuantityU.Range.Max >= 3 && box621.QuantityU.Range.Max <= 30)
			{ // Boxsensor 524 062.1
				list.Convert(box621.QuantityU, QuantityU);
			}

			if (box4438 != null
			    && box4438.QuantityU.Range.Max >= 3 && box4438.QuantityU.Range.Max <= 30)
			{ // Boxsensor 524 438
				list.Convert(box4438.QuantityU, QuantityU);
			}
		}

		private class U52811 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare
		{
			public Tare Tare
			{
				get { return Tare.ToZero; }
			}

			public void DoTare()
			{
				DoOffsetCompensation();
			}

			public override bool IsFastOscilloscopeChannel { get { return true; } }

			public U52811(CASSYIO input) : base(input, Properties.Resources.QuantityVoltage, "U")
			{
				// All three ranges use the same factor. 3.3 and -2.244 divided by 1.011 give about
				// 3.2641 and -2.2196, and half their span is 2.7418. Dividing that by 30.72 and
				// scaling by 1000/68 yields about 1.3125. Only the range bits differ: U30V for ±30
				// and ±10 V, and U3V for ±3 V.
				double max = 3.3;
				double min = -2.2439999999999998;
				max /= 1.011;
				min /= 1.011;

				Ranges.Add(new CASSYRange (CASSYRanges.U30V, ((max - min) / 2) / 30.72 * 1000 / 68.0, -30, 30, 10, 2, Units.Volt));
				Ranges.Add(new CASSYRange (CASSYRanges.U30V, ((max - min) / 2) / 30.72 * 1000 / 68.0, -10, 10, 5, 2, Units.Volt));
				Ranges.Add(new CASSYRange (CASSYRanges.U3V, ((max - min) / 2) / 30.72 * 1000 / 68.0, -3, 3, 1, 3, Units.Volt));
			}
		}
	}
}
