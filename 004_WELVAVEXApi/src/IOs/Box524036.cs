/*
 * Defines a sensor box with two temperature quantities, one in degrees Celsius and one in kelvin,
 * plus a resistance quantity R. Both temperatures are instances of the same T524036 class. The
 * offset passed to its constructor selects the symbol, the ranges and the constant added after the
 * shared square-root curve. ConvertFrom copies temperature settings from other box types and then
 * forces a fixed range on each target. DrawGraphic draws a small box with one socket.
 */
using System;
using WELVAVEX.Communication;

namespace WELVAVEX.Api.IOs
{
    public class Box524036 : CASSYIO
    {
        #region fields

        private CASSYQuantity quantityTC;
        private CASSYQuantity quantityTK;
        private CASSYQuantity quantityR;
        /// <summary>
        /// The Kelvin offset is 273.15, so T(K) - T(°C) equals exactly 273.15 here. Changing it
        /// shifts every Kelvin reading.
        /// </summary>
        private const double InCelsius = 0.0, InKelvin = 273.15;

        #endregion
        #region properties

        public CASSYQuantity QuantityTC { get { return quantityTC; } }
        public CASSYQuantity QuantityTK { get { return quantityTK; } }
        public CASSYQuantity QuantityR { get { return quantityR; } }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        { get { return SensorsPocketMobileCollection; } }

        #endregion
        #region constructors

        public Box524036(CASSY cassy, int ab) : base(cassy, ab, 524036)
        {
            // The offset decides everything that differs between the two instances: the Celsius
            // instance gets two ranges and the Kelvin instance gets one.
            quantityTC = new T524036(this, Box524036.InCelsius);
            quantityTK = new T524036(this, Box524036.InKelvin);
            quantityR = new R524036(this);
            AddConfiguration(quantityTC);
            AddConfiguration(quantityTK);
            AddConfiguration(quantityR);
        }

        #endregion
        #region methods

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawBox(g.SmallBox, SensorBoxValid);
            g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
            // Unlike the pH box, this draws a Red3mm socket. It is still marked active when any
            // quantity is selected.
            g.DrawSocket(g.SocketU, Sockets.Red3mm, SelectedQuantities.Count > 0);
            return g.SmallBox;
        }

		/// <summary>
		/// RangeIndex is assigned after each Convert, so the range in use is fixed here. Index 1
		/// picks the second Celsius range, the one built with -50 and 150, and index 0 picks the
		/// only Kelvin range. Box524067 and Box5240673 supply only a Celsius source, so QuantityTK
		/// is left untouched for them.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524045 b524045 = invalidInput as Box524045;
			if (b524045 != null)
			{ list.Convert(b524045.QuantityTC1, QuantityTC); QuantityTC.RangeIndex = 1; list.Convert(b524045.QuantityTK1, QuantityTK); QuantityTK.RangeIndex = 0; }
			Box524067 b524067 = invalidInput as Box524067;
			if (b524067 != null) { list.Convert(b524067.QuantityT1, QuantityTC); QuantityTC.RangeIndex = 1; }
			Box5240673 b5240673 = invalidInput as Box5240673;
			if (b5240673 != null) { list.Convert(b5240673.QuantityT1, QuantityTC); QuantityTC.RangeIndex = 1; }
            Box52815 b52815 = invalidInput as Box52815;
			if (b52815 != null)
			{ list.Convert(b52815.QuantityTC, QuantityTC); QuantityTC.RangeIndex = 1; list.Convert(b52815.QuantityTK, QuantityTK); QuantityTK.RangeIndex = 0; }
		}

        #endregion
        #region subclasses

        private class T524036 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            private double offset;
            /// <summary>
            /// The symbol is chosen by testing offset against 0.0 directly, while the body below
            /// compares against InCelsius. Both tests match only the Celsius instance.
            /// </summary>
            public T524036(CASSYIO input, double offset) : base(input, Properties.Resources.QuantityTemperature, offset == 0.0 ? "&J" : "T")
            {
                this.offset = offset;
                if (offset == Box524036.InCelsius)
                {
                    Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, 0, 50, 25, 1, Units.DegreeCelsius));
                    Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, -50, 150, 50, 1, Units.DegreeCelsius));
                }
                else
                    Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, 250, 400, 50, 1, Units.Kelvin));
            }
            /// <summary>
            /// Square-root curve. With xValue 0, sqrt(68543) is about 261.81, minus 186.81 gives 75
            /// °C (348.15 K). A negative xValue below about -1.259 makes the root NaN.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue) { return Math.Sqrt(68543 + xValue * 54434) - 186.81 + offset; }
        }

        private class R524036 : CASSYQuantity, IRange, IMeasurement, ICalibration
        {
            public R524036(CASSYIO input) : base(input, Properties.Resources.QuantityResistance, "R")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, 250, 2500, 1000, 0, Units.Ohm));
            }
            /// <summary>
            /// Linear curve: an xValue of 0 gives 1435 Ω and an xValue of 1 gives 2435 Ω. An xValue
            /// below -1.435 gives a negative result.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue) { return 1000 * xValue + 1435; }
        }

        #endregion
    }
}
