using WELVAVEX.Api.Properties;
using System;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// A measurement box with current as input.
    /// </summary>
    public class Box52812 : CASSYIO
    {
        #region CASSY Quantities

        private CASSYQuantity quantityI;
        
        /// <summary>
        /// The current I.
        /// </summary>
        public CASSYQuantity QuantityI
        {
            get { return quantityI; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a BOX 52812.
        /// </summary>
        /// <param name="cassy">The CASSY the BOX belongs to.</param>
        public Box52812(CASSY cassy)
            : base(cassy, 0, 52812)
        {
            quantityI = new I52812(this);
            AddConfiguration(quantityI);
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Current quantity that takes on tare, auto-range, RMS measurement and origin behaviour
        /// through its interfaces.
        /// </summary>
        private class I52812 : CASSYQuantity, ITare, IAutoRange, IRmsMeasurement, IOrigin
        {
            #region Additional Properties

            /// <summary>
            /// Tare always reports ToZero, and DoTare below performs it through the base offset
            /// compensation.
            /// </summary>
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }

            #endregion

            #region Additional Methods

            public void DoTare()
            {
                DoOffsetCompensation();
            }

            #endregion

            public override bool IsFastOscilloscopeChannel => true;

            public I52812(CASSYIO input)
                : base(input, Resources.QuantityCurrent, "I")
            {
                // All three ranges share one box scale derived from these constants: 3.3/1.015 =
                // 3.2512 and -2.244/1.015 = -2.2108, so the difference is 5.4621; dividing by 2,
                // 3.072 and 4.7 and multiplying by 10 gives about 1.892.
                double U = 3.3;
                double zero = -2.244;
                U = (U / 1.015);
                zero = zero / 1.015;

                // Ranges in list order: index 0 spans -3..3 A and index 1 spans -1..1 A, both on
                // I3A, while index 2 spans -0.3..0.3 A on I0A3.
                Ranges.Add(new CASSYRange(CASSYRanges.I3A, (U - zero) / 2.0 / 3.072 / 4.7 * 10.0, -3, 3, 1.0, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.I3A, (U - zero) / 2.0 / 3.072 / 4.7 * 10.0, -1, 1, 0.5, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.I0A3, (U - zero) / 2.0 / 3.072 / 4.7 * 10.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
            }
        }

        #endregion

        public override string SensorBoxName => "";

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get
            {
                return GetCASSYTypesCollection(CASSYTypes.MicroCurrent);
            }
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawSymbol(g.SocketM, SymbolStyle.Left, this);
            g.DrawSocket(g.SocketM1, Sockets.Red4mm, QuantityI.Selected);
            g.DrawSocket(g.SocketM2, Sockets.Blue4mm, QuantityI.Selected);
            return g.SmallBox;
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // Each check accepts a source quantity only if its range maximum is within 0.3..3
            // inclusive, and the checks are separate ifs rather than else-ifs.
            if (invalidInput is Box524005 i && i.AB == 1 && i.QuantityIB.Range.Max >= 0.3 && i.QuantityIB.Range.Max <= 3)
                list.Convert(i.QuantityIB, QuantityI);
            if (invalidInput is Box524010 vI && vI.AB == 0 && vI.QuantityIA.Range.Max >= 0.3 && vI.QuantityIA.Range.Max <= 3)
                list.Convert(vI.QuantityIA, QuantityI);
            if (invalidInput is Box524013 vi && vi.AB == 0 && vi.QuantityIA.Range.Max >= 0.3 && vi.QuantityIA.Range.Max <= 3)
                list.Convert(vi.QuantityIA, QuantityI);
            if (invalidInput is Box524062 vII && vII.QuantityI.Range.Max >= 0.3 && vII.QuantityI.Range.Max <= 3)
            {
                list.Convert(vII.QuantityI, QuantityI);
                // After converting from a Box524062, the selected range index is advanced by one,
                // for example from 0 (-3..3 A) to 1 (-1..1 A).
                QuantityI.RangeIndex++;
            }
            if (invalidInput is Box5240621 v && v.QuantityI.Range.Max >= 0.3 && v.QuantityI.Range.Max <= 3)
                list.Convert(v.QuantityI, QuantityI);
        }
    }
}
