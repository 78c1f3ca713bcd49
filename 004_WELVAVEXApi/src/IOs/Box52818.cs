/*
 * Defines a pH box that exposes one input as two quantities, a pH value and a potential in volts.
 * Each nested quantity has a single range and measures the mean. The pH quantity turns the scaled
 * input into pH in GetSensorBoxValue and declares pH-factor calibration. ConvertFrom copies pH and
 * potential settings from several other box types, and DrawGraphic highlights the single socket
 * when either quantity is selected.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// A measurement box with PH-electrode as input in pH or V.
    /// </summary>
    public class Box52818 : CASSYIO
    {
        #region CASSY Quantities

        private CASSYQuantity quantityPH, quantityU;

        /// <summary>
        /// The value in pH.
        /// </summary>
        public CASSYQuantity QuantityPH
        {
            get { return quantityPH; }
        }

        /// <summary>
        /// The value in Volts.
        /// </summary>
        public CASSYQuantity QuantityU
        {
            get { return quantityU; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a BOX 52818.
        /// </summary>
        /// <param name="cassy">The CASSY the BOX belongs to.</param>
        public Box52818(CASSY cassy)
            : base(cassy, 0, 52818)
        {
            quantityPH = new PH52818(this);
            quantityU = new U52818(this);
            AddConfiguration(quantityPH);
            AddConfiguration(quantityU);
        }

        #endregion

        #region Private Classes

        private class PH52818 : CASSYQuantity
        {
            #region Additional Properties

            /// <summary>
            /// Only the pH quantity overrides CalibrationType, and the voltage quantity does not.
            /// </summary>
            internal override CalibrationType CalibrationType
            {
                get { return CalibrationType.pHFactor; }
            }

            #endregion

            #region Initializtation

            public PH52818(CASSYIO input)
                : base(input, Resources.QuantityPHValue, "pH")
            {
                // The scale passed to the only range is -U/1.024, about -3.1907.
                double U = 3.267326732673267;

                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, -U / 1.024, 0, 14, 7, 2, Units.None));

                Measurement = Measurement.Mean;
            }

            #endregion

            #region Additional Methods

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // pH equals 7 minus the scaled input times 5040/298.15, which is about 16.90. A
                // scaled input of 0 gives pH 7, and 0.1 gives 7 - 1.690 = 5.31, so positive inputs
                // lower the pH.
                return 7.0 - (xValue * Range.BoxScale * 5040.0 / 298.15);
            }

            #endregion
        }
        
        private class U52818 : CASSYQuantity, IOrigin
        {
            #region Initializtation

            public U52818(CASSYIO input)
                : base(input, Resources.QuantityPotential, "U")
            {
                // Its range scale is -U/1.024, about -3.1750, slightly different from the pH
                // quantity's.
                double U = 3.251231527093596;

                // This -2..2 V range is the only one, so its index is 0.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, -U / 1.024, -2, 2, 1, 3, Units.Volt));

                Measurement = Measurement.Mean;
            }
            #endregion
        }

        #endregion

        public override string SensorBoxName => "";

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get
            {
                return GetCASSYTypesCollection(CASSYTypes.MicroPH);
            }
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawSymbol(g.SocketM, SymbolStyle.Left, this);
            g.DrawSocket(g.SocketM, Sockets.Red4mm, QuantityPH.Selected || QuantityU.Selected);
            return g.SmallBox;
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // From Box524035, only QuantityPH20 is carried over, and the potential keeps its
            // defaults.
            if (invalidInput is Box524035 pH)
                list.Convert(pH.QuantityPH20, QuantityPH);
            if (invalidInput is Box524067 t)
            {
                list.Convert(t.QuantityPH, QuantityPH);
                list.Convert(t.QuantityU, QuantityU);
                // U52818 has only one range, so index 0 is set explicitly after converting from
                // Box524067 or Box5240672, whatever index Convert assigned.
                QuantityU.RangeIndex = 0;
            }
            if (invalidInput is Box5240672 t2)
            {
                list.Convert(t2.QuantityPH, QuantityPH);
                list.Convert(t2.QuantityU, QuantityU);
                QuantityU.RangeIndex = 0;
            }
            if (invalidInput is Box524452 pH2)
            {
                list.Convert(pH2.QuantityPH, QuantityPH);
                list.Convert(pH2.QuantityU, QuantityU);
            }
        }
    }
}
