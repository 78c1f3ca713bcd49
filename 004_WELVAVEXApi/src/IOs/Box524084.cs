/*
 * Exposes one sensor box as a single electric field quantity in decibels, shifting the standard
 * box conversion down by 65.
 */
using WELVAVEX.Components;
using System.Drawing;
// Box Elektrisches Feld
// 524084
namespace WELVAVEX.Api.IOs {
    public class Box524084 : CASSYIO {
        // MARK: - CASSY-Größen
        private CASSYQuantity quantityE;

        public CASSYQuantity QuantityE
        {
            get { return quantityE; }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            // Compatible units are the pocket collection itself, with no extra types.
            get { return SensorsPocketCollection; }
        }

        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.0005; }
        }

        // MARK: - Konstruktor
        public Box524084(CASSY cassy, int ab) : base(cassy, ab, 524084) {
            quantityE = new E524084(this);

            AddConfiguration(quantityE);
        }

        // MARK: - Öffentliche Methoden
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        // MARK: - Verwaltete Klassen
        private class E524084 : CASSYQuantity, IRange, IMeasurement, ICalibration {
            public E524084(CASSYIO input) : base(input, Properties.Resources.QuantityElectricField, "E") {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 50, -65, -15, 10, 1, WELVAVEX.Api.Units.Decibel));
            }

            /// <summary>
            /// Subtracts 65 from the base conversion, so a base value of 20 gives -45 dB.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue) {
                return base.GetSensorBoxValue(xValue, yValue) - 65;
            }
        }
    }
}
