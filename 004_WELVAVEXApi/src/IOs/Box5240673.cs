/*
 * Models a temperature box with two thermocouple inputs, T1 and T2, and a differential quantity
 * DT, each a private nested CASSYQuantity subclass created by the constructor with this box as
 * input. Both single temperatures share one class told apart by a channel number, which sets their
 * symbol and is ORed into each range setting. DT reads T1 and T2 through its typed Input to decide
 * whether its own value is valid, so it depends on their Selected and ValueValid state.
 * DrawGraphic and Select tie the two sockets to T1 and T2, and ConvertFrom maps quantities from
 * five other box types onto these three.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using WELVAVEX.Api;
using System.Globalization;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Temperature Measurement Box
    /// </summary>
    public class Box5240673 : CASSYIO
    {
        private CASSYQuantity quantityT1;
        private CASSYQuantity quantityT2;
        private CASSYQuantity quantityDT;

        #region Interface

        public CASSYQuantity QuantityT1 { get { return quantityT1; } }
        public CASSYQuantity QuantityT2 { get { return quantityT2; } }
        public CASSYQuantity QuantityDT { get { return quantityDT; } }

        /// <summary>
        /// Gets the collection of compatible CASSYs.
        /// </summary>
        /// <value>The compatible CASSYs.</value>
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketMobileUmisCollection; } }

        #endregion

        internal override double DefaultOscilloscopeInterval { get { return 1; } }

        /// <summary>
        /// Temperature Measurement Box Constructor
        /// </summary>
        /// <param name="cassy">The CASSY device to which the measurement box is connected.</param>
        /// <param name="ab">Analyzer-Buffer id</param>        
        public Box5240673(CASSY cassy, int ab)
            : base(cassy, ab, 5240673)
        {
            quantityT1 = new T5240673(this, 0);
            quantityT2 = new T5240673(this, 1);
            quantityDT = new dT5240673(this);

            AddConfiguration(quantityT1);
            AddConfiguration(quantityT2);
            AddConfiguration(quantityDT);
            // Declared combinations: each quantity alone, T1 with T2, and all three; DT is never
            // paired with only one temperature.
            AddConfiguration(quantityT1, quantityT2);
            AddConfiguration(quantityT1, quantityT2, quantityDT);
        }

        #region CASSY IO specific implementation

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawSensorS(SensorBoxValid);
            g.DrawSymbol(g.SocketS, SymbolStyle.Left, this);
            // Each socket shows as in use when its own temperature or DT is selected, since DT
            // draws on both inputs.
            g.DrawSocket(g.SocketS1, Sockets.RedTypeK, QuantityT1.Selected || QuantityDT.Selected);
            g.DrawSocket(g.SocketS2, Sockets.RedTypeK, QuantityT2.Selected || QuantityDT.Selected);
            return g.SmallBox;
        }

        internal override bool Select(BoxGraphics g, Point pos, bool set)
        {
            // Picks the socket horizontally nearer the click, with ties going to T1: for pos.X 50,
            // S1.X 40 and S2.X 70 the distances are 10 and 20, so T1 is selected. DT cannot be
            // chosen by clicking, and the method always returns true.
            if (Math.Abs(pos.X - g.SocketS1.X) <= Math.Abs(pos.X - g.SocketS2.X))
                Select(QuantityT1, set);
            else
                Select(QuantityT2, set);

            return true;
        }

        #region Conversion

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524036 box0 = invalidInput as Box524036;
            Box524044 box1 = invalidInput as Box524044;
            Box524045 box2 = invalidInput as Box524045;
            Box524067 box3 = invalidInput as Box524067;
            Box52815 box5 = invalidInput as Box52815;

            if (box0 != null)
            {
                list.Convert(box0.QuantityTC, QuantityT1);
                // Set after the Convert call, so T1 ends on index 1, the second entry of its range
                // list.
                QuantityT1.RangeIndex = 1;
            }
            if (box1 != null)
            {
                list.Convert(box1.QuantityTC, QuantityT1);
                QuantityT1.RangeIndex = 1;
            }
            if (box2 != null)
            {
                list.Convert(box2.QuantityTC1, QuantityT1);
                list.Convert(box2.QuantityTC2, QuantityT2);
                list.Convert(box2.QuantityDT, QuantityDT);
            }
            if (box3 != null)
            {
                // If the old box's T1 was selected, T1 and T2 map straight across; otherwise its
                // T2, T3 and DT shift onto T1, T2 and DT.
                if (box3.QuantityT1.Selected)
                {
                    list.Convert(box3.QuantityT1, QuantityT1);
                    list.Convert(box3.QuantityT2, QuantityT2);
                }
                else
                {
                    list.Convert(box3.QuantityT2, QuantityT1);
                    list.Convert(box3.QuantityT3, QuantityT2);
                    list.Convert(box3.QuantityDT, QuantityDT);
                }
            }
            if (box5 != null)
            {
                list.Convert(box5.QuantityTC, QuantityT1);
            }
        }

        #endregion Conversion

        #endregion CASSY IO specific implementation

        #region Quantity implementation

        /// <summary>
        /// Thermocouple temperature for one channel: channel 0 gives symbol &amp;J1, channel 1
        /// gives &amp;J2. Its GetSensorBoxValue converts only when xValue is below 0.1 for range
        /// indices 0, 1, 2 and 4, or below 1.0 for index 3; any other reading or index yields NaN.
        /// For index 1 an xValue of 0.05 converts and 0.2 gives NaN. The conversion passes the
        /// scaled xValue and, as second argument, the temperature Thermistor5K derives from the
        /// negated yValue.
        /// </summary>
        private class T5240673 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            public T5240673(CASSYIO input, int channel)
                : base(input,
                    Properties.Resources.QuantityTemperature,
                    "&J" + (channel + 1).ToString(CultureInfo.InvariantCulture))
            {
                // Five ranges follow; the channel is ORed into each first argument so the two
                // channels get distinct range settings, and the fourth entry uses a different base
                // value from the others.
                Ranges.Add(new CASSYRange(
                    (CASSYRanges)1096 | (CASSYRanges)channel, CASSYRanges.Box1V | CASSYRanges.SD10,
                    -80.192, -200, 50, 50, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(
                    (CASSYRanges)1096 | (CASSYRanges)channel, CASSYRanges.Box1V | CASSYRanges.SD10,
                    -80.192, -20, 120, 50, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(
                    (CASSYRanges)1096 | (CASSYRanges)channel, CASSYRanges.Box1V | CASSYRanges.SD10,
                    -80.192, -100, 200, 100, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(
                    (CASSYRanges)1032 | (CASSYRanges)channel, CASSYRanges.Box1V | CASSYRanges.SD10,
                    -80.192, 0, 1200, 500, 0, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(
                    (CASSYRanges)1096 | (CASSYRanges)channel, CASSYRanges.Box1V | CASSYRanges.SD10,
                    -80.192, 0, 40, 10, 1, Units.DegreeCelsius));
                RangeIndex = 1;
                Measurement = IOs.Measurement.Mean;
            }

            // conversion of sensor signal in mV to Celsius
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // check for overrange (short circuit or thermocouple disconnected)
                if (((RangeIndex < 3 || RangeIndex == 4) && xValue < 0.1) || (RangeIndex == 3 && xValue < 1.0))
                    return Thermoelement.ToTemperature(xValue*Range.BoxScale, Thermistor5K.ToTemperature524067(-yValue));

                // else return invalid
                return double.NaN;
            }
        }

        /// <summary>
        /// Deriving from CASSYQuantity&lt;Box5240673&gt; gives a typed Input, which
        /// GetSensorBoxValue uses to read T1 and T2. It returns NaN when either is selected but has
        /// no valid value, while an unselected temperature does not block it. Otherwise it converts
        /// the scaled xValue with the one-argument Thermoelement.ToTemperature.
        /// </summary>
        private class dT5240673 : CASSYQuantity<Box5240673>, IRange, IMeasurement, IOrigin, ICalibration
        {
            public dT5240673(Box5240673 input)
                : base(input,
                    Properties.Resources.QuantityDifferentialTemperature,
                    "&DT", "T1-T2")
            {
                // Unlike T1 and T2, these ranges carry no channel bits and all use SD1.
                Ranges.Add(new CASSYRange(
                    CASSYRanges.Box0V1 | CASSYRanges.SD1,
                    -80.192, -200, 200, 100, 1, Units.Kelvin));
                Ranges.Add(new CASSYRange(
                    CASSYRanges.Box0V03 | CASSYRanges.SD1,
                    -80.192, -60, 60, 25, 1, Units.Kelvin));
                Ranges.Add(new CASSYRange(
                    CASSYRanges.Box0V01 | CASSYRanges.SD1,
                    -80.192, -20, 20, 10, 2, Units.Kelvin));
                Measurement = IOs.Measurement.Mean;
            }

            // conversion of sensor signal in mV to Delta-Temperature in Kelvin
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // invalid if a selected single temperature is invalid
                if ((Input.QuantityT1.Selected && !Input.QuantityT1.ValueValid) ||
                    (Input.QuantityT2.Selected && !Input.QuantityT2.ValueValid))
                    return double.NaN;

                // else return Delta-T
                return Thermoelement.ToTemperature(xValue*Range.BoxScale);
            }
        }
        #endregion Quantity implementation
    }
}
