/*
 * Models a three-axis acceleration sensor box: one quantity for each axis, plus a magnitude
 * quantity |a| computed from the three. Every quantity's InitRange copies its range index to all
 * quantities of the box, which keeps their four-entry range lists aligned. With more than one
 * quantity selected in Normal mode, the first selected axis reads all three channels in one call
 * and writes the value of each selected axis. ConvertFrom maps settings from a Box5240424, old
 * saved indexes resolve through GetCASSYQuantityFromOldIndexes, and a measurement change clears
 * PendingQuantity.
 */
using System;
using System.Text;
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public class Box5240422 : CASSYIO
	{
        private CASSYQuantity quantityAX;
        private CASSYQuantity quantityAY;
        private CASSYQuantity quantityAZ;
        private CASSYQuantity quantityA;


		public CASSYQuantity QuantityAX
		{
			get { return quantityAX; }
		}


		public CASSYQuantity QuantityAY
		{
			get { return quantityAY; }
		}


		public CASSYQuantity QuantityAZ
		{
			get { return quantityAZ; }
		}


		public CASSYQuantity QuantityA
		{
			get { return quantityA; }
		}
        

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(CASSYIO.SensorsPocketMobileCollection, CASSYTypes.UmiP); }
        }


        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.05; }
        }


        internal override Measurement DefaultMeasurement
        {
            get { return Measurement.Normal; }
        }


        public Box5240422(CASSY cassy, int ab)
            : base(cassy, ab, 5240422)
		{
            quantityAX = new axyz5240422(this, 0);
            quantityAY = new axyz5240422(this, 1);
            quantityAZ = new axyz5240422(this, 2);
            quantityA = new a5240422(this);

            // The combined configuration of all four comes first, then one single-axis
            // configuration each in x, y, z order; the magnitude quantity appears only in the
            // combined one.
            AddConfiguration(quantityAX, quantityAY, quantityAZ, quantityA);
            AddConfiguration(quantityAX);
            AddConfiguration(quantityAY);
            AddConfiguration(quantityAZ);
		}


        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            // Old quantity index 0 picks by channel index from the order x, y, z, |a|, so channel
            // 3 gives QuantityA. Indexes 1 to 3 give one axis each whatever the channel, and any
            // other index gives null. A channel index outside 0 to 3 throws from the array access.
            switch (quantityIndex)
            {
                case 0: return new CASSYQuantity[] { QuantityAX, QuantityAY, QuantityAZ, QuantityA}[channelIndex];
                case 1: return QuantityAX;
                case 2: return QuantityAY;
                case 3: return QuantityAZ;
                default: return null;
            }
        }


        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }


        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box5240424 in424 = invalidInput as Box5240424;

            if (in424 != null)
            {
                list.Convert(in424.QuantityAX, QuantityAX);
                list.Convert(in424.QuantityAY, QuantityAY);
                list.Convert(in424.QuantityAZ, QuantityAZ);
                list.Convert(in424.QuantityA, QuantityA);

                // Shifts and clamps the copied magnitude index into 0 to 3: 0 and 1 stay, 2
                // becomes 1, 4 becomes 3, and 5 becomes 4 and then 3. The axis indexes are copied
                // unchanged.
                if (QuantityA.RangeIndex > 1)
                {
                    QuantityA.RangeIndex--;
                }
                if (QuantityA.RangeIndex > 3)
                {
                    QuantityA.RangeIndex = 3;
                }
            }
        }


        protected override void OnMeasurementChanged()
        {
            base.OnMeasurementChanged();
            PendingQuantity = null;
        }


        /// <summary>
        /// Magnitude quantity whose value is computed from the three axes in SetMeasuredValue; it
        /// has no IOrigin, and its four range entries line up with the axes' positions.
        /// </summary>
        private class a5240422 : CASSYQuantity<Box5240422>, IRange, IMeasurement, ICalibration, ITare
        {
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            /// <summary>
            /// Taring the magnitude tares each axis in turn, and each axis runs
            /// DoOffsetCompensation, so the magnitude holds no offset of its own.
            /// </summary>
            public void DoTare()
            {
                ((ITare)Input.QuantityAX).DoTare();
                ((ITare)Input.QuantityAY).DoTare();
                ((ITare)Input.QuantityAZ).DoTare();
            }


            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }


            public a5240422(Box5240422 input)
                : base(input, Properties.Resources.QuantityAcceleration, "|a|")
            {
                // Positions 0 and 1 use Units.Gram and 2 and 3 metres per second squared, the same
                // unit order as every axis list, so InitRange can share one index across all four;
                // all use CASSYRanges.Unchanged.
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 10, 0, 10, 5, 2, Units.Gram));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 10, 0, 3, 1, 3, Units.Gram));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 98.1, 0, 100, 50, 1, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 98.1, 0, 30, 10, 2, Units.MeterPerSecond2));
            }


            /// <summary>
            /// Copies this quantity's index onto every quantity the box enumerates, including
            /// itself, so a range change on one quantity moves all four together.
            /// </summary>
            internal override void InitRange()
            {
                foreach (CASSYQuantity quantity in Input)
                {
                    quantity.RangeIndex = RangeIndex;
                }
            }


            internal override void SetMeasuredValue()
            {
                // The result is over range if any axis is. The magnitude is the square root of the
                // summed squares, so axis values 3, 4 and 0 give 5.
                OverRange = Input.QuantityAX.OverRange || Input.QuantityAY.OverRange || Input.QuantityAZ.OverRange;
                MeasuredValue = Math.Sqrt(Input.QuantityAX.Value * Input.QuantityAX.Value + Input.QuantityAY.Value * Input.QuantityAY.Value + Input.QuantityAZ.Value * Input.QuantityAZ.Value);
            }
        }


        private class axyz5240422 : CASSYQuantity<Box5240422>, IRange, IMeasurement, IOrigin, ICalibration, ITare, IMirror
        {
            internal override bool DefaultOpen
            {
                get { return false; }
            }


            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            public void DoTare()
            {
                DoOffsetCompensation();
            }


            public Mirror Mirror
            {
                get { return Mirror.MirrorA; }
            }


            public void DoMirror()
            {
                // Both signs flip together, and a second call restores the original Factor and
                // Offset.
                Factor *= -1;
                Offset *= -1;
            }


            public override bool MeasurementOriginOfInput
            {
                get { return true;}
            }


            public override bool IsFastOscilloscopeChannel
            {
                // True only when this box has exactly one selected quantity; with any other count,
                // SetMeasuredValue reads the axes together instead.
                get { return Input.SelectedQuantities.Count == 1; }
            }


            public axyz5240422(Box5240422 input, int channel)
                : base(input, Properties.Resources.QuantityAcceleration, "a_" + (char)('x' + channel) + "_")
            {
                switch (channel)
                {
                    // Channels 0 and 2 pass negative values as the second argument and channel 1
                    // positive ones. Channel 0 carries only box flags, while channels 1 and 2 add
                    // SD1 and SD2.
                    case 0:
                        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, -10, -10, 10, 5, 2, Units.Gram));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, -10, -3, 3, 1, 3, Units.Gram));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, -98.1, -100, 100, 50, 1, Units.MeterPerSecond2));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, -98.1, -30, 30, 10, 2, Units.MeterPerSecond2));
                        break;
                    case 1:
                        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10, -10, 10, 5, 2, Units.Gram));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 10, -3, 3, 1, 3, Units.Gram));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 98.1, -100, 100, 50, 1, Units.MeterPerSecond2));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 98.1, -30, 30, 10, 2, Units.MeterPerSecond2));
                        break;
                    case 2:
                        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, -10, -10, 10, 5, 2, Units.Gram));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, -10, -3, 3, 1, 3, Units.Gram));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, -98.1, -100, 100, 50, 1, Units.MeterPerSecond2));
                        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, -98.1, -30, 30, 10, 2, Units.MeterPerSecond2));
                        break;
                }
            }


            internal override void InitRange()
            {
                foreach (CASSYQuantity quantity in Input)
                {
                    quantity.RangeIndex = RangeIndex;
                }
            }


            internal override void SetMeasuredValue()
            {
                // The combined read runs only in Normal mode when the number of selected
                // quantities is not one; every other case falls through to the base class.
                if (Measurement == Measurement.Normal && !IsFastOscilloscopeChannel)
                {
                    // Only the first selected quantity reads the hardware; later selected axes
                    // skip this block and keep the values written here for them.
                    if (Input.SelectedQuantities[0] == this)
                    {
                        try
                        {
                            // One read returns all three channels using this axis's Range1. Each
                            // axis then converts its own value with its own Range1 and BoxScale,
                            // and these agree because InitRange keeps all range indexes equal.
                            TripleValues t = CASSY.GetAccelerationInputs(AB, Range.Range1);

                            if (Input.QuantityAX.Selected)
                            {
                                Input.QuantityAX.MeasuredValue = CASSY.ADToVA(t.Value1, Input.QuantityAX.Range.Range1) * Input.QuantityAX.Range.BoxScale;
                            }
                            if (Input.QuantityAY.Selected)
                            {
                                Input.QuantityAY.MeasuredValue = CASSY.ADToVA(t.Value2, Input.QuantityAY.Range.Range1) * Input.QuantityAY.Range.BoxScale;
                            }		
                            if (Input.QuantityAZ.Selected)
                            {	
                                Input.QuantityAZ.MeasuredValue = CASSY.ADToVA(t.Value3, Input.QuantityAZ.Range.Range1) * Input.QuantityAZ.Range.BoxScale;
                            }
                        }
                        catch (CASSYException)
                        {
                            // On a CASSYException all three axes become NaN, selected or not, so
                            // none keeps a stale value after a failed read.
                            Input.QuantityAX.MeasuredValue = double.NaN;
                            Input.QuantityAY.MeasuredValue = double.NaN;
                            Input.QuantityAZ.MeasuredValue = double.NaN;
                        }
                    }
                }
                else
                {
                    base.SetMeasuredValue(); 
                }
            }
        }
	}
}
