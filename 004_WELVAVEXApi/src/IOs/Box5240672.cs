/*
 * Describes a pH measurement box with two quantities, a pH value and a voltage U, each a private
 * nested CASSYQuantity subclass that the constructor creates with this box as its input. The
 * constructor declares which combinations of these quantities may be chosen. DrawGraphic marks the
 * box's single BNC socket as in use whenever a quantity is selected. ConvertFrom carries pH and U
 * over from four other box types. The pH quantity turns the raw reading into pH with a fixed
 * linear formula, while U only declares two ranges.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// pH-Measurement Box
    /// </summary>
    public class Box5240672 : CASSYIO
    {
        private CASSYQuantity quantityPH;
        private CASSYQuantity quantityU;

        #region Interface

        /// <summary>
        /// pH quantity
        /// </summary>
        public CASSYQuantity QuantityPH { get { return quantityPH; } }

        /// <summary>
        /// U quantity
        /// </summary>
        public CASSYQuantity QuantityU { get { return quantityU; } }

        /// <summary>
        /// Gets the collection of compatible CASSYs.
        /// </summary>
        /// <value>The compatible CASSYs.</value>
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get
            {
                // Built from SensorsPocketMobileCollection plus UmiC and UmiB.
                return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiC, CASSYTypes.UmiB);
            }
        }

        #endregion

        internal override double DefaultOscilloscopeInterval { get { return 1; } }

        /// <summary>
        /// pH-Measurement Box Constructor
        /// </summary>
        /// <param name="cassy">The CASSY device to which the measurement box is connected.</param>
        /// <param name="ab">Analyzer-Buffer id</param>        
        public Box5240672(CASSY cassy, int ab)
            : base(cassy, ab, 5240672)
        {
            quantityPH = new pH5240672(this);
            quantityU = new U5240672(this);

            // Three combinations are declared: pH with U, pH alone and U alone.
            AddConfiguration(quantityPH, quantityU);
            AddConfiguration(quantityPH);
            AddConfiguration(quantityU);
        }

        #region CASSY IO specific implementation

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawSensorS(SensorBoxValid);
            g.DrawSymbol(g.SocketS, SymbolStyle.Left, this);
            // The socket is drawn as in use when at least one quantity is selected.
            g.DrawSocket(g.SocketS, Sockets.Bnc, SelectedQuantities.Count > 0);
            return g.SmallBox;
        }

        #region Conversion

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // Each as cast yields null unless invalidInput is of that type, so only matching
            // branches add conversions to list; an input of none of these types adds nothing.
            Box524035 box0 = invalidInput as Box524035;
            Box524067 box1 = invalidInput as Box524067;
            Box524452 box2 = invalidInput as Box524452;
            Box52818 box3 = invalidInput as Box52818;

            // Box524035 contributes only its QuantityPH20, so U gets no conversion from it.
            if (box0 != null)
                list.Convert(box0.QuantityPH20, QuantityPH);
            if (box1 != null)
            {
                list.Convert(box1.QuantityPH, QuantityPH);
                list.Convert(box1.QuantityU, QuantityU);
            }
            if (box2 != null)
            {
                list.Convert(box2.QuantityPH, QuantityPH);
                list.Convert(box2.QuantityU, QuantityU);
            }
            if (box3 != null)
            {
                list.Convert(box3.QuantityPH, QuantityPH);
                list.Convert(box3.QuantityU, QuantityU);
            }
        }

        #endregion Conversion

        #endregion CASSY IO specific implementation

        #region Quantity implementation

        // pH(T) quantity
        private class pH5240672 : CASSYQuantity, IMeasurement, ICalibration
        {
            internal override CalibrationType CalibrationType { get { return CalibrationType.pHFactor; } }

            public pH5240672(CASSYIO input)
                : base(input, Resources.QuantityPHValue, "pH")
            {
                // pH has this single range and, unlike U, does not implement IRange.
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, -3.333, 0, 14, 7, 2, Units.None));
            }

            // conversion of sensor signal in mV to pH 
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Linear map centred on 7: a scaled reading of 0 gives pH 7, and 0.1 gives 7 - 0.1
                // * 5040 / 298.15 ≈ 5.31; negative readings give values above 7.
                return 7.0 - (xValue * Range.BoxScale) * 5040 / 298.15;
            }
        }

        // U quantity
        private class U5240672 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            internal override bool DefaultOpen { get { return false; } }

            public U5240672(CASSYIO input)
                : base(input, Resources.QuantityPotential, "U")
            {
                // Range index 0 uses Box1V and index 1 uses Box0V3.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, -3.333, -3, 3, 1, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, -3.333, -1, 1, 0.5, 3, Units.Volt));
            }
        }
        #endregion Quantity implementation
    }
}
