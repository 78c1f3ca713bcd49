using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// CASSY analog force measurement electronic box.
    /// </summary>
    public class Box524068 : CASSYIO
    {
        private CASSYQuantity quantityF;

        /// <summary>
        /// Quantity: force
        /// </summary>
        public CASSYQuantity QuantityF { get { return quantityF; } }

        /// <summary>
        /// Gets the collection of compatible CASSYs.
        /// </summary>
        /// <value>The compatible CASSYs.</value>
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Box524068"/> class.
        /// </summary>
        /// <param name="cassy">The CASSY device to which the measurement box is connected.</param>
        /// <param name="ab">Analyzer-Buffer id.</param>
        public Box524068(CASSY cassy, int ab)
            : base(cassy, ab, 524068)
        {
            quantityF = new F524068(this);
            AddConfiguration(quantityF);
        }

        /// <summary>
        /// Quantity F
        /// </summary>
        private class F524068 : CASSYQuantity, IAutoRange, IRange, IMeasurement, IOrigin, ICalibration, ITare
        {
            /// <summary>
            /// Gets the type of tare.
            /// </summary>
            public Tare Tare { get { return Tare.ToZero; } }

            /// <summary>
            /// Does the tare.
            /// </summary>
            public void DoTare() { DoDacCompensation(47); }

            /// <summary>
            /// Gets a value indicating whether this instance is a fast oscilloscope channel.
            /// </summary>
            /// <value><c>true</c> if this instance is fast oscilloscope channel; otherwise, <c>false</c>.</value>
            public override bool IsFastOscilloscopeChannel { get { return true; } }

            public F524068(CASSYIO input)
                : base(input, Properties.Resources.QuantityForce, "F")
            {                
                // The full scales are 50, 15, 5, 1.5 and 0.5 N. IAutoRange steps through this
                // order, from coarsest to finest.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 100, 0, 50, 25, 1, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 100, 0, 15, 5, 2, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD2, 100, 0, 5, 2.5, 2, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD2, 100, 0, 1.5, 0.5, 3, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | CASSYRanges.SD2, 100, 0, 0.5, 0.25, 3, Units.Newton));
                
                // The default is range 1, 0 to 15 N.
                RangeIndex = 1;
                // The origin is on the left because every range starts at 0 N.
                Origin = Origin.Left;
                Measurement = Measurement.Mean;
            }
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            // Unlike the other boxes, this uses the standard box drawing, with no per-socket
            // selection handling.
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }
    }
}
