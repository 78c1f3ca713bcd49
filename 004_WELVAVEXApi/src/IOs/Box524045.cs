/*
 * Models a two-channel temperature sensor box. Each channel is exposed as a Celsius quantity and
 * as a Kelvin quantity, and a differential temperature is also offered; the box registers which of
 * these may be selected together. Both units of a channel are built from one nested class, which
 * receives an offset constant and the channel index. The box's graphic, its click selection and
 * its mapping from legacy indexes all work on these same five quantities. ConvertFrom carries
 * selections over from several other temperature boxes.
 */
using System;
using System.Drawing;
using System.Text;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public partial class Box524045 : CASSYIO
	{
		private CASSYQuantity quantityTC1;
		private CASSYQuantity quantityTC2;
		private CASSYQuantity quantityTK1;
		private CASSYQuantity quantityTK2;
		private CASSYQuantity quantityDT;
		/// <summary>
		/// Offset passed in with the Celsius quantities; zero leaves the converted temperature
		/// unchanged.
		/// </summary>
		const double InCelsius = 0;
		/// <summary>
		/// Offset passed in with the Kelvin quantities, so a reading of 20 °C shows as 293.15 K.
		/// </summary>
		const double InKelvin = 273.15;
		/// <summary>
		/// Quantity Temperature (Celsius) 1
		/// </summary>
		public CASSYQuantity QuantityTC1 { get { return quantityTC1; } }
		/// <summary>
		/// Quantity Temperature (Celsius) 2
		/// </summary>
		public CASSYQuantity QuantityTC2 { get { return quantityTC2; } }
		/// <summary>
		/// Quantity Temperature (Kelvin) 1
		/// </summary>
		public CASSYQuantity QuantityTK1 { get { return quantityTK1; } }
		/// <summary>
		/// Quantity Temperature (Kelvin) 2
		/// </summary>
		public CASSYQuantity QuantityTK2 { get { return quantityTK2; } }
		/// <summary>
		/// Quantity Differential Temperature
		/// </summary>
		public CASSYQuantity QuantityDT { get { return quantityDT; } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketMobileCollection; } }
		internal override double DefaultOscilloscopeInterval { get { return 1.0; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524045"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box524045(CASSY cassy, int ab) : base(cassy, ab, 524045)
		{
			// The last argument picks the channel (0 or 1); the Celsius and Kelvin quantities of
			// one channel differ only in the offset argument.
			quantityTC1 = new T524045(this, InCelsius, 0);
			quantityTC2 = new T524045(this, InCelsius, 1);
			quantityTK1 = new T524045(this, InKelvin, 0);
			quantityTK2 = new T524045(this, InKelvin, 1);
			quantityDT = new dT524045(this);
			// Each call registers one set that may be selected together. DT appears alone or with
			// both channels of a single unit, so Celsius and Kelvin are never combined.
			AddConfiguration(quantityTC1);
			AddConfiguration(quantityTC2);
			AddConfiguration(quantityTK1);
			AddConfiguration(quantityTK2);
			AddConfiguration(quantityDT);
			AddConfiguration(quantityTC1, quantityTC2);
			AddConfiguration(quantityTK1, quantityTK2);
			AddConfiguration(quantityTC1, quantityTC2, quantityDT);
			AddConfiguration(quantityTK1, quantityTK2, quantityDT);
		}

		private partial class T524045 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
		{
			private double offset;
			public override bool MeasurementOriginOfInput { get { return true; } }
			protected override double GetSensorBoxValue(double xValue, double yValue)
			{
				// xValue is multiplied by the range's box scale and passed with the temperature
				// that Thermistor5K derives from yValue; the unit offset is added to the result.
				return Thermoelement.ToTemperature(xValue * Range.BoxScale, Thermistor5K.ToTemperature524045(yValue)) + offset;
			}
		}
		class dT524045 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
		{
			public dT524045(CASSYIO input) : base(input, Resources.QuantityDifferentialTemperature, "&DT")
			{
				// Three ranges, spanning ±50 K, ±15 K and ±5 K, each paired with a smaller box
				// voltage range.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 204.73, -50.0, 50.0, 25, 1, Units.Kelvin));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 204.73, -15.0, 15.0, 5, 1, Units.Kelvin));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD1, 204.73, -5.0, 5.0, 2.5, 2, Units.Kelvin));
			}
		}

		/// <summary>
		/// Maps quantity indexes stored by older files. Index 0 means Celsius and 1 means Kelvin;
		/// channel 0 picks the first socket and any other channel the second. Index 2 is the
		/// difference, and any other index yields null.
		/// </summary>
		protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
		{
			switch (quantityIndex)
			{
				case 0: return channelIndex == 0 ? QuantityTC1 : QuantityTC2;
				case 1: return channelIndex == 0 ? QuantityTK1 : QuantityTK2;
				case 2: return QuantityDT;
				default: return null;
			}
		}

		internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawBox(g.SmallBox, SensorBoxValid);
			// A socket is drawn as active when one of its quantities is selected; DT counts for
			// both sockets.
			bool first = QuantityTC1.Selected || QuantityTK1.Selected || QuantityDT.Selected;
			bool second = QuantityTC2.Selected || QuantityTK2.Selected || QuantityDT.Selected;
			g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
			g.DrawSocket(g.SocketU - g.X19mmDiv2, Sockets.Din, first);
			g.DrawSocket(g.SocketU + g.X19mmDiv2, Sockets.Din, second);
			return g.SmallBox;
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			// Each as-cast yields null unless the old box has that type, so only matching branches
			// below run.
			Box524036 old524036 = invalidInput as Box524036;
			Box524044 old524044 = invalidInput as Box524044;
			Box524067 old524067 = invalidInput as Box524067;
			Box5240673 old5240673 = invalidInput as Box5240673;
			Box52815 old52815 = invalidInput as Box52815;
			if (old524036 != null)
			{
				list.Convert(old524036.QuantityTC, QuantityTC1);
				// After the conversion, the quantity is set to range index 1.
				QuantityTC1.RangeIndex = 1;
				list.Convert(old524036.QuantityTK, QuantityTK1);
				QuantityTK1.RangeIndex = 1;
			}
			if (old524044 != null)
			{
				list.Convert(old524044.QuantityTC, QuantityTC1);
				QuantityTC1.RangeIndex = 1;
				list.Convert(old524044.QuantityTK, QuantityTK1);
				QuantityTK1.RangeIndex = 1;
			}
			if (old524067 != null)
			{
				// If any of the old box's T2, T3 or DT was selected, these map onto both channels
				// and DT; otherwise only T1 goes to channel 1.
				if (old524067.QuantityT2.Selected || old524067.QuantityT3.Selected || old524067.QuantityDT.Selected)
				{
					list.Convert(old524067.QuantityT2, QuantityTC1);
					list.Convert(old524067.QuantityT3, QuantityTC2);
					list.Convert(old524067.QuantityDT, QuantityDT);
				}
				else
					list.Convert(old524067.QuantityT1, QuantityTC1);
			}
			if (old5240673 != null)
			{
				list.Convert(old5240673.QuantityT1, QuantityTC1);
				list.Convert(old5240673.QuantityT2, QuantityTC2);
				list.Convert(old5240673.QuantityDT, QuantityDT);
			}
			if (old52815 != null)
			{
				list.Convert(old52815.QuantityTC, QuantityTC1);
				list.Convert(old52815.QuantityTK, QuantityTK1);
			}
		}

		/// <summary>
		/// A click left of SocketU switches the current quantity to its first-channel form, and a
		/// click right of it switches to the second; DT passes through unchanged. With TK1
		/// selected, a right-side click selects TK2. TC1 is used when nothing is selected.
		/// </summary>
		internal override bool Select(BoxGraphics g, Point pos, bool set)
		{
			var quantity = SelectedQuantities.Count == 0 ? QuantityTC1 : SelectedQuantities[0];
			if (pos.X < g.SocketU.X)
			{
				if (quantity == QuantityTC2)
					Select(QuantityTC1, set);
				else
					if (quantity == QuantityTK2)
						Select(QuantityTK1, set);
					else
						Select(quantity, set);
			}
			else
			{
				if (quantity == QuantityTC1)
					Select(QuantityTC2, set);
				else
					if (quantity == QuantityTK1)
						Select(QuantityTK2, set);
					else
						Select(quantity, set);
			}
			return true;
		}
	}
}
