using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box5240621 : CASSYIO
    {
        private CASSYQuantity quantityU;
        public CASSYQuantity QuantityU
        {
            get { return quantityU; }
        }
        private CASSYQuantity quantityI;
        public CASSYQuantity QuantityI
        {
            get { return quantityI; }
        }
        private CASSYQuantity quantityCosPhi;
        public CASSYQuantity QuantityCosPhi { get { return quantityCosPhi; } }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileUmisCollection; }
        }
        
        /// <summary>
        /// A single selected quantity follows the base rule. Once two or more are selected, only
        /// Pocket and Pocket2 count as compatible, which matches the unit types where the combined
        /// configurations are fully built.
        /// </summary>
        internal override bool IsCompatibleTo(CASSY compCASSY)
        {
            if (SelectedQuantities.Count <= 1) return base.IsCompatibleTo(compCASSY);
            return compCASSY.CASSYClassType == CASSYTypes.Pocket ||
                   compCASSY.CASSYClassType == CASSYTypes.Pocket2;
        }

        public Box5240621(CASSY cassy, int ab) : base(cassy, ab, 5240621)
        {
            quantityU = new U5240621(this);
            quantityI = new I5240621(this);
            AddConfiguration(quantityU);
            AddConfiguration(quantityI);
            AddConfiguration(quantityU, quantityI);
            // This test must match the compatibility and oscilloscope checks below. Code that
            // reads QuantityCosPhi on other unit types gets null.
            if (CASSY.CASSYClassType == CASSYTypes.Pocket ||
                CASSY.CASSYClassType == CASSYTypes.Pocket2)
            {
                quantityCosPhi = new CASSYCosPhiQuantity(this, true);
                AddConfiguration(quantityU, quantityI, quantityCosPhi);
            }
        }

        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            switch (inputIndex)
            {
                case 0: return (channelIndex == 0) ? QuantityU : QuantityI;
                case 1: return (channelIndex == 0) ? QuantityI : QuantityCosPhi;
                default: return null;
            }
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            // Mobile and Mobile2 units get their own sensor outline; every other unit type, Pocket
            // included, is drawn as Sensor3.
            g.DrawSensorS(SensorBoxValid, (CASSY.CASSYClassType == CASSYTypes.Mobile) ? CASSYTypes.Mobile :
                        (CASSY.CASSYClassType == CASSYTypes.Mobile2) ? CASSYTypes.Mobile2 : CASSYTypes.Sensor3);
            g.DrawSymbol(g.UipText, SymbolStyle.Left, this);
            // Each quantity has a red and a blue 4 mm socket, highlighted whenever that quantity
            // is selected.
            g.DrawSocket(g.UipSocketU, Sockets.Red4mm, QuantityU.Selected);
            g.DrawSocket(g.UipSocketGndU, Sockets.Blue4mm, QuantityU.Selected);
            g.DrawSocket(g.UipSocketI, Sockets.Red4mm, QuantityI.Selected);
            g.DrawSocket(g.UipSocketGndI, Sockets.Blue4mm, QuantityI.Selected);
            return g.SmallBox;
        }

        internal override bool Select(BoxGraphics g, Point pos, bool set)
        {
            if (Math.Abs(pos.X - g.UipSocketU.X) <= Math.Abs(pos.X - g.UipSocketI.X))
                Select(QuantityU, set);
            else Select(QuantityI, set);
            return true;
        }

        /// <summary>
        /// Each cast is null unless invalidInput is that box type, so only the matching branch does
        /// work. Range shifts follow list.Convert because they act on the index the conversion
        /// leaves behind.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            var u524005 = invalidInput as Box524005;
            var u524010 = invalidInput as Box524010;
            var u524013 = invalidInput as Box524013;
            var u524062 = invalidInput as Box524062;
            var u524438 = invalidInput as Box524438;
            var u52811 = invalidInput as Box52811;
            var u52812 = invalidInput as Box52812;
            if (u524005 != null)
            {
                if (u524005.AB == 0)
                    list.Convert(u524005.QuantityUA, QuantityU);
                if (u524005.AB == 1)
                {
                    list.Convert(u524005.QuantityIB, QuantityI);
                    list.Convert(u524005.QuantityCosPhiB, QuantityCosPhi);
                }
            }
            if (u524010 != null)
            {
                // A voltage range below 100 counts as one this box can hold. The flag also decides
                // whether cos φ is carried over in the AB branch below.
                var mobileU = u524010.QuantityU.Range.Max < 100;
                // An already selected U is kept instead of being overwritten by this box's
                // voltage. When U is converted, it moves down one entry.
                if (mobileU && !QuantityU.Selected)
                {
                    list.Convert(u524010.QuantityU, QuantityU);
                    QuantityU.RangeIndex -= 1;
                }
                // Input AB 0 passes on its current. Otherwise cos φ is converted, but only when
                // the voltage qualified.
                if (u524010.AB == 0) list.Convert(u524010.QuantityIA, QuantityI);
                else if (mobileU) list.Convert(u524010.QuantityCosPhiB, QuantityCosPhi);
            }
            if (u524013 != null)
            {
                var mobileU = u524013.QuantityU.Range.Max < 100;
                if (mobileU && !QuantityU.Selected)
                {
                    list.Convert(u524013.QuantityU, QuantityU);
                    // This source's voltage sits two entries lower in U5240621's list than in its
                    // own list.
                    QuantityU.RangeIndex -= 2;
                }
                if (u524013.AB == 0)
                {
                    // A current range with a maximum below 0.1 is not taken over, since I5240621
                    // lists nothing smaller than the ±0.1 pair.
                    if (u524013.QuantityIA.Range.Max >= 0.1)
                        list.Convert(u524013.QuantityIA, QuantityI);
                }
                else if (mobileU) list.Convert(u524013.QuantityCosPhiB, QuantityCosPhi);
            }
            // Both voltage lists start at ±30, so U needs no shift. I5240621 has an extra leading
            // ±3 current entry, so the +1 keeps the same pair. For example, index 0 (±1) in
            // Box524062 becomes index 1 (±1) here.
            if (u524062 != null)
            {
                list.Convert(u524062.QuantityU, QuantityU);
                list.Convert(u524062.QuantityI, QuantityI);
                QuantityI.RangeIndex += 1;
            }
            if (u524438 != null)
            {
                list.Convert(u524438.QuantityU, QuantityU);
            }
            if (u52811 != null)
            {
                list.Convert(u52811.QuantityU, QuantityU);
            }
            if (u52812 != null)
            {
                list.Convert(u52812.QuantityI, QuantityI);
            }
        }

        protected override void OnQuantitySelected(CASSYQuantity quantity)
        {
            // Measurement is switched before the base handler runs, so cos φ is never handled as
            // selected under a non-RMS measurement.
            if (quantity == QuantityCosPhi) Measurement = Measurement.Rms;
            base.OnQuantitySelected(quantity);
        }

        protected override void OnMeasurementChanged()
        {
            base.OnMeasurementChanged();
            // This undoes a cos φ selection whenever the measurement changes to anything other
            // than RMS. Together with OnQuantitySelected, it keeps cos φ tied to RMS.
            if (Measurement != Measurement.Rms) Unselect(QuantityCosPhi);
        }

        private class U5240621 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration, ITare
        {
            public Tare Tare { get { return Tare.ToZero; } }

            public void DoTare() { DoOffsetCompensation(); }

            public override string Symbol
            {
                get
                {
                    return (CASSY.CASSYClassType != CASSYTypes.Sensor2) ?
                        base.Symbol : (base.Symbol + '\'');
                }
            }
            
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            
            public override bool IsFastOscilloscopeChannel
            {
                get
                {
                    // Either quantity counts as a fast oscilloscope channel when fewer than two
                    // quantities are selected. On Pocket and Pocket2 it counts as one regardless
                    // of how many are selected.
                    return Input.SelectedQuantities.Count < 2 ||
                        CASSY.CASSYClassType == CASSYTypes.Pocket ||
                        CASSY.CASSYClassType == CASSYTypes.Pocket2;
                }
            }
            
            public U5240621(CASSYIO input)
                : base(input, Resources.QuantityVoltage, "U")
            {
                // The six voltage ranges are indexed 0 to 5. RangeIndex 1 below starts the voltage
                // on the second one, the ±10 pair.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 33.33,
                                   -30, +30, 10, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 33.33,
                                   -10, +10, 5, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 33.33,
                                   -3, +3, 1, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 33.33,
                                   -1, +1, 0.5, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 33.33,
                                   -0.3, +0.3, 0.1, 4, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V003, 33.33,
                                   -0.1, +0.1, 0.05, 4, Units.Volt));
                RangeIndex = 1;
            }
        }

        private class I5240621 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration, ITare
        {
            public Tare Tare { get { return Tare.ToZero; } }
            
            public void DoTare() { DoOffsetCompensation(); }
            
            /// <summary>
            /// On Pocket and Pocket2 the current always reports AB 1, whatever slot the box
            /// occupies. Other unit types use the base value.
            /// </summary>
            public override int AB
            {
                get
                {
                    return (CASSY.CASSYClassType == CASSYTypes.Pocket ||
                            CASSY.CASSYClassType == CASSYTypes.Pocket2) ? 1 : base.AB;
                }
            }
            
            public override string Symbol
            {
                get
                {
                    return (CASSY.CASSYClassType != CASSYTypes.Sensor2) ?
                        base.Symbol : (base.Symbol + '\'');
                }
            }
            
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            
            public override bool IsFastOscilloscopeChannel
            {
                get
                {
                    return Input.SelectedQuantities.Count < 2 ||
                        CASSY.CASSYClassType == CASSYTypes.Pocket ||
                        CASSY.CASSYClassType == CASSYTypes.Pocket2;
                }
            }
            
            public I5240621(CASSYIO input)
                : base(input, Resources.QuantityCurrent, "I")
            {
                // Every current range ORs in CASSYRanges.SD0 on top of the box range code. None of
                // the voltage ranges does this.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 3.333,
                                   -3, +3, 1, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 3.333,
                                   -1, +1, 0.5, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD0, 3.333,
                                   -0.3, +0.3, 0.1, 4, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD0, 3.333,
                                   -0.1, +0.1, 0.05, 4, Units.Ampere));
                RangeIndex = 1;
            }
        }
    }
}
