/*
 * Reads a type K thermocouple on one compatible device type and converts it to °C. The thermistor
 * reading supplies cold-junction compensation. The single temperature quantity offers five ranges,
 * and the drawing lights the yellow socket whenever any quantity is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents the 531 836 output/input box.
    /// </summary>
    public class Box531836 : CASSYIO
    {
        #region Input quantities
        CASSYQuantity quantityT;
        public CASSYQuantity QuantityT { get { return quantityT; } }
        #endregion
        #region Output quantities
        #endregion

        public override string SensorBoxName { get { return Resources.TypeK; } }
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.UmiC); } }

        internal override double DefaultOscilloscopeInterval { get { return 1; } }

        /// <summary>
        /// Ranges 0 to 2 and 4 use the 0.1 V thermocouple input, and range 3 (0 to 1200 °C) uses
        /// the 1 V input. Index 1 (-20 to 120 °C) is the default.
        /// </summary>
        class T531836 : CASSYQuantity, IRange
        {
            public T531836(CASSYIO input)
                : base(input, Resources.QuantityTemperature, "&J_K_")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, -80.192, -200, 50, 50, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, -80.192, -20, 120, 50, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, -80.192, -100, 200, 100, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(CASSYRanges.TypeK1V, CASSYRanges.Ntc, -80.192, 0, 1200, 500, 0, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, -80.192, 0, 40, 10, 1, Units.DegreeCelsius));
                RangeIndex = 1;
            }

            /// <summary>
            /// The raw voltage xValue must stay below 0.1 in magnitude on the 0.1 V ranges and
            /// below 1 on range 3; otherwise the result is NaN. It is negated, scaled by BoxScale
            /// and combined with the thermistor temperature computed from yValue.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                if ((RangeIndex < 3 || RangeIndex == 4) && Math.Abs(xValue) < 0.1 || RangeIndex == 3 && Math.Abs(xValue) < 1)
                    return Thermoelement.ToTemperature(-xValue * Range.BoxScale, Thermistor5K.ToTemperature531836(yValue));
                return double.NaN;
            }
        }

        public Box531836(CASSY cassy) : base(cassy, 1, 524030)
        {
            quantityT = new T531836(this);
            AddConfiguration(quantityT);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            // The socket sits a fifth across and a sixth down the box, with the symbol half a 19
            // mm step to its right.
            Point left = new Point(g.FullRect.Left + g.FullRect.Width / 5, g.FullRect.Top + g.FullRect.Height / 6);
            g.DrawSymbol(left + g.X19mmDiv2, SymbolStyle.Right, this);
            g.DrawSocket(left, Sockets.YellowTypeK, SelectedQuantities.Count>0);
            return g.FullRect;
        }
    }
}
