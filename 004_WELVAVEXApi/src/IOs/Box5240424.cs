/*
 * Exposes a three-axis acceleration sensor box as measurement quantities: one per axis, a
 * magnitude derived from them and, when built with labm set or after ConvertQuantitiesToLabm, a
 * velocity and a path quantity integrated from each axis. The axis and magnitude quantities always
 * share one range index. Whichever quantity is first in the box's selected quantities sets the
 * hardware rate and full scale and reads all three axes in one call, handing each selected axis
 * its value. InitOscilloscope stores the interval on the box before calling InitRange, because the
 * data rate is chosen from it. Range changes also toggle whether the velocity and path quantities
 * are visible, tying them to an axis selected in m/s².
 */
using System;
using System.Drawing;

using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box5240424 : CASSYIO
    {
        #region Local variables
        /// <summary>
        /// Written by InitOscilloscope of an axis quantity and read by InitRange of the first
        /// selected axis to choose the hardware data rate.
        /// </summary>
        private double	           oscilloscopeInterval;
        private CASSYQuantity	   quantityAX;
        private CASSYQuantity	   quantityAY;
        private CASSYQuantity	   quantityAZ;
        private CASSYQuantity	   quantityA;
        /// <summary>
        /// The velocity and path fields stay null unless the box was built with labm set or
        /// converted by ConvertQuantitiesToLabm, and EndConvertToLabX sets them back to null. This
        /// is why the axis quantities test them for null before changing their visibility.
        /// </summary>
        private CASSYQuantity	   quantityVX;
        private CASSYQuantity	   quantityVY;
        private CASSYQuantity	   quantityVZ;
        private CASSYQuantity	   quantitySX;
        private CASSYQuantity	   quantitySY;
        private CASSYQuantity	   quantitySZ;
        #endregion

        #region Types
        /// <summary>
        /// Full-scale setting passed to InitAccelerationInputs. Its numbering starts at 1, and
        /// InitRange maps range indices onto it.
        /// </summary>
        public enum DataRange
        {
            Range2g = 1,
            Range4g,
            Range8g
        }

        /// <summary>
        /// Sample rate passed to InitAccelerationInputs. InitRange only ever picks 10 Hz, 10 Hz
        /// fast read, 50 Hz or 100 Hz.
        /// </summary>
        public enum DataRate
        {
            Rate5Hz = 0,
            Rate10HzFastRead,
            Rate10Hz,
            Rate50Hz,
            Rate100Hz,
            Rate200Hz,
            Rate400Hz,
            Rate800Hz,
        }
        #endregion

        #region Accessors
        public CASSYQuantity QuantityAX { get { return quantityAX; } }
        public CASSYQuantity QuantityAY { get { return quantityAY; } }
        public CASSYQuantity QuantityAZ { get { return quantityAZ; } }
        public CASSYQuantity QuantityA { get { return quantityA; } }
        public CASSYQuantity QuantityVX { get { return quantityVX; } }
        public CASSYQuantity QuantityVY { get { return quantityVY; } }
        public CASSYQuantity QuantityVZ { get { return quantityVZ; } }
        public CASSYQuantity QuantitySX { get { return quantitySX; } }
        public CASSYQuantity QuantitySY { get { return quantitySY; } }
        public CASSYQuantity QuantitySZ { get { return quantitySZ; } }
        private double OscilloscopeInterval { get { return oscilloscopeInterval; } set { oscilloscopeInterval = value; } }
        #endregion

        #region Invariance
        /// <summary>
        /// Built from the pocket and mobile sensor collection together with UmiP.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.GetCASSYTypesCollection(CASSYIO.SensorsPocketMobileCollection, new CASSYTypes[] { CASSYTypes.UmiP }); } }

		/// <summary>
		/// A 0.05 s default meets the "&lt;= 0.05" test in InitRange, so it gives the 50 Hz rate
		/// unless the mode is regulated.
		/// </summary>
		internal override double DefaultOscilloscopeInterval { get { return 0.05; } }

        internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }
        #endregion

        #region Constructor
        /// <summary>
        /// One acceleration axis. Its channel, 0 to 2, sets the x, y or z symbol and decides which
        /// velocity and path quantities this axis shows or hides. It is not open by default.
        /// </summary>
        private class axyz5240424 : CASSYQuantity<Box5240424>, IRange, IOrigin, ICalibration, ITare, IMirror
		{
            private int channel;
            internal override bool DefaultOpen { get { return false; } }
            
            #region Constructor
            /// <summary>
            /// The symbol is built by adding channel to 'x', so channel 1 gives "a_y_" and channel
            /// 2 gives "a_z_".
            /// </summary>
            public axyz5240424(Box5240424 input, int channel)
                : base(input, Resources.QuantityAcceleration, "a_" + (Char)('x' + channel) + "_")
            {
                this.channel = channel;
                // There are nine ranges. Indices 0 to 2 are ±8, ±4 and ±2 g, and indices 3 to 8
                // are in m/s² from ±80 down to ±2. Keep this order: InitRange maps these indices
                // onto the hardware full scale, and a5240424 lists its ranges under the same
                // indices.
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.000244140625, -8, 8, 5, 2, Units.Gram));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.0001220703125, -4, 4, 1, 3, Units.Gram));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.00006103515625, -2, 2, 0.5, 3, Units.Gram));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.0023950195312500000, -80, 80, 50, 1, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.0011975097656250000, -40, 40, 10, 2, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.00059875488281250000, -20, 20, 5, 2, Units.MeterPerSecond2));
                // Indices 5 to 8 share the same second argument and differ only in limits and
                // grid. All four use the 2 g hardware setting in InitRange.
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.00059875488281250000, -8, 8, 5, 2, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.00059875488281250000, -4, 4, 1, 2, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 0.00059875488281250000, -2, 2, 0.5, 2, Units.MeterPerSecond2));
            }
            #endregion

            #region Invariance
            public Tare Tare { get { return Tare.ToZero; } }
            /// <summary>
            /// Zeroes this axis by offset compensation. The magnitude quantity's tare calls this on
            /// each of the three axes.
            /// </summary>
            public void DoTare()
            {
                DoOffsetCompensation();
            }
            public Mirror Mirror { get { return Mirror.MirrorA; } }
            /// <summary>
            /// Mirrors the axis by changing the sign of Factor and Offset together.
            /// </summary>
            public void DoMirror()
            {
                Factor *= -1;
                Offset *= -1;
            }
            public override bool MeasurementOriginOfInput { get { return true; } }
            #endregion

            #region VMT
            /// <summary>
            /// Gives all four acceleration quantities one range index. If this quantity is first in
            /// the selection, it then sets up the hardware once. Last, it updates which velocity
            /// and path quantities are visible.
            /// </summary>
            internal override void InitRange()
            {
                // The axes and the magnitude must stay on one index because a single
                // InitAccelerationInputs call sets one full scale for the whole box.
                Input.QuantityAX.RangeIndex = RangeIndex;
                Input.QuantityAY.RangeIndex = RangeIndex;
                Input.QuantityAZ.RangeIndex = RangeIndex;
                Input.QuantityA.RangeIndex = RangeIndex;
                // Only the quantity at position 0 of the box's selected quantities configures the
                // hardware, so three selected axes do not configure it three times.
                if (Selected && Input.SelectedQuantities[0] == this)
                {
                    try
                    {
                        DataRate rate;
                        // Regulated mode always uses 10 Hz. Otherwise shorter intervals get faster
                        // rates: for example, 0.02 s is above 0.01 but at most 0.05, so it gives
                        // 50 Hz, and 0.5 s gives 10 Hz.
                        if (OscilloscopeMode == MeasurementMode.Regulated)
                            rate = DataRate.Rate10Hz;
                        else
                        {
                            if (Input.OscilloscopeInterval <= 0.01)
                                rate = DataRate.Rate100Hz;
                            else if (Input.OscilloscopeInterval <= 0.05)
                                rate = DataRate.Rate50Hz;
                            else if (Input.OscilloscopeInterval <= 0.1)
                                rate = DataRate.Rate10HzFastRead;
                            else
                                rate = DataRate.Rate10Hz;
                        }
                        DataRange range;
                        // Indices 0 and 3 map to 8 g, and 1 and 4 to 4 g. Every other index falls
                        // to 2 g, for example 6 (±8 m/s²).
                        switch (RangeIndex)
                        {
                            case 0:
                            case 3:
                                range = DataRange.Range8g;
                                break;
                            case 1:
                            case 4:
                                range = DataRange.Range4g;
                                break;
                            default:
                                range = DataRange.Range2g;
                                break;
                        }
                        // A CASSYException from the hardware is swallowed here, so the visibility
                        // update below still runs.
                        CASSY.InitAccelerationInputs(AB, rate, range);
                    }
                    catch (CASSYException)
                    {
                    }
                }
                // A velocity is offered only when exactly one axis is selected and this quantity
                // is in m/s². Then only the velocity of this channel becomes visible. In every
                // other case all path quantities are hidden as well, and vxyz5240424.InitRange
                // shows the path for a selected velocity.
                if (Selected)
				{
                    Boolean displayVBoxes = ((Input.QuantityAX.Selected ? 1 : 0) + (Input.QuantityAY.Selected ? 1 : 0) + (Input.QuantityAZ.Selected ? 1 : 0)) == 1 && Unit == Units.MeterPerSecond2;
                    if (Input.QuantityVX != null)
                        Input.QuantityVX.Visible = displayVBoxes && channel == 0;
                    if (Input.QuantityVY != null)
                        Input.QuantityVY.Visible = displayVBoxes && channel == 1;
                    if (Input.QuantityVZ != null)
                        Input.QuantityVZ.Visible = displayVBoxes && channel == 2;
                    if (!displayVBoxes)
                    {
                        if (Input.QuantitySX != null)
                            Input.QuantitySX.Visible = false;
                        if (Input.QuantitySY != null)
                            Input.QuantitySY.Visible = false;
                        if (Input.QuantitySZ != null)
                            Input.QuantitySZ.Visible = false;
                    }
                }
			}

			/// <summary>
			/// Runs when this axis leaves its range. It hides the velocity of its own channel and,
			/// where one other axis remains selected in m/s², shows that axis's velocity instead.
			/// </summary>
			internal override void ExitRange()
            {
				if (Selected)
				{
                    switch (channel)
                    {
                        case 0:
                            if (Input.QuantityVX != null)
                                Input.QuantityVX.Visible = false; break;
                        case 1:
                            if (Input.QuantityVY != null)
                                Input.QuantityVY.Visible = false; break;
                        case 2:
                            if (Input.QuantityVZ != null)
                                Input.QuantityVZ.Visible = false; break;
                    }
                    // The count includes this axis, so a count of 2 means exactly one other axis
                    // stays selected.
                    Int32 selectionCount = (Input.QuantityAX.Selected ? 1 : 0) + (Input.QuantityAY.Selected ? 1 : 0) + (Input.QuantityAZ.Selected ? 1 : 0);
                    // Searches z, then y, then x for a selected axis that is not this one.
                    axyz5240424 otherQuantity = (Input.QuantityAZ != this && Input.QuantityAZ.Selected ? Input.QuantityAZ : Input.QuantityAY != this && Input.QuantityAY.Selected ? Input.QuantityAY : Input.QuantityAX != this && Input.QuantityAX.Selected ? Input.QuantityAX : null) as axyz5240424;
					if (selectionCount == 2 && otherQuantity != null && otherQuantity.Unit == Units.MeterPerSecond2)
					{
						switch (otherQuantity.channel)
						{
							case 0:
								if (Input.QuantityVX != null)
									Input.QuantityVX.Visible = true;
						        break;
							case 1:
								if (Input.QuantityVY != null)
									Input.QuantityVY.Visible = true;
						        break;
						    case 2:
								if (Input.QuantityVZ != null)
									Input.QuantityVZ.Visible = true;
						        break;
						}
					}
				}
			}
			#endregion

			#region Overrides
            /// <summary>
            /// The interval is stored first so that InitRange picks the rate from the new value.
            /// Only then does the base set up the oscilloscope.
            /// </summary>
            internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
            {
                Input.OscilloscopeInterval = timeInterval;
                InitRange();
                base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
			}

            /// <summary>
            /// After a measurement, the hardware is set up again through InitRange.
            /// </summary>
            internal override void StopMeasurement()
            {
                InitRange();
            }

            /// <summary>
            /// Only the first selected quantity reads the box. One GetAccelerationInputs call
            /// returns all three axes, and each selected axis gets its raw value times its range's
            /// BoxScale.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                if (Input.SelectedQuantities[0] == this)
                {
                    try
                    {
                        TripleValues data = this.CASSY.GetAccelerationInputs(this.AB);
                        if (Input.QuantityAX.Selected)
                            Input.QuantityAX.MeasuredValue = data.Value1 * Input.QuantityAX.Range.BoxScale;
                        if (Input.QuantityAY.Selected)
                            Input.QuantityAY.MeasuredValue = data.Value2 * Input.QuantityAY.Range.BoxScale;
                        if (Input.QuantityAZ.Selected)
                            Input.QuantityAZ.MeasuredValue = data.Value3 * Input.QuantityAZ.Range.BoxScale;
                    }
                    catch (CASSYException)
                    {
                        // On a read failure the hardware is set up again and all three axes get
                        // NaN, whether they are selected or not.
                        InitRange();
                        Input.QuantityAX.MeasuredValue = Double.NaN;
                        Input.QuantityAY.MeasuredValue = Double.NaN;
                        Input.QuantityAZ.MeasuredValue = Double.NaN;
                    }
                }
            }
			#endregion
		}

		/// <summary>
		/// Velocity integrated from one acceleration axis. It stays hidden until InitRange of that
		/// axis makes it visible.
		/// </summary>
		private class vxyz5240424 : CASSYIntegrationQuantity<Box5240424>, IRange, IOrigin
		{
			private int channel;

			#region Constructor

			/// <summary>
			/// The constructors pass the axis quantity of the same channel as sourceQuantity.
			/// </summary>
			public vxyz5240424(CASSYQuantity sourceQuantity, int channel)
				: base(sourceQuantity as CASSYQuantity<Box5240424>, Resources.QuantityVelocity, "v_" + (Char)('x' + channel) + "_")
            {
				this.channel = channel;
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 10, 5, 1, Units.MeterPerSecond));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -3, 3, 1, 2, Units.MeterPerSecond));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1, 1, 0.5, 2, Units.MeterPerSecond));
                // Starts on the third range, ±1 m/s.
                RangeIndex = 2;
                Visible = false;
			}

			#endregion

			#region VMT

			/// <summary>
			/// After the base step, a selected velocity shows the path quantity of the same
			/// channel, and ExitRange hides it again.
			/// </summary>
			internal override void InitRange()
            {
                base.InitRange();
				if (Selected)
				{
					switch (channel)
					{
						case 0:
							Input.QuantitySX.Visible = true; break;
						case 1:
							Input.QuantitySY.Visible = true; break;
						case 2:
							Input.QuantitySZ.Visible = true; break;
					}
				}
			}

			internal override void ExitRange()
            {
                base.ExitRange();
				if (Selected)
				{
					switch (channel)
					{
						case 0:
							Input.QuantitySX.Visible = false; break;
						case 1:
							Input.QuantitySY.Visible = false; break;
						case 2:
							Input.QuantitySZ.Visible = false; break;
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Path integrated from a velocity. Its source is always the vxyz5240424 of the same
		/// channel, and it starts hidden on the ±1 m range.
		/// </summary>
		private class sxyz5240424 : CASSYIntegrationQuantity, IRange, IOrigin
		{
			private int channel;

			#region Constructor

			public sxyz5240424(CASSYQuantity sourceQuantity, int channel)
                : base(sourceQuantity, Resources.QuantityPath, "s_" + (Char)('x' + channel) + "_")
            {
				this.channel = channel;
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 10, 5, 1, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -3, 3, 1, 2, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1, 1, 0.5, 2, Units.Meter));
                RangeIndex = 2;
                Visible = false;
			}

			#endregion
		}



		/// <summary>
		/// Magnitude of the three axis readings. Its nine ranges follow the axis ranges index by
		/// index with zero as the lower limit, so a shared index means the same scale and unit.
		/// </summary>
		private class a5240424 : CASSYQuantity<Box5240424>, IRange, ITare {
			#region Constructor
			public a5240424(Box5240424 input)
				: base(input, Resources.QuantityAcceleration, "|a|")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 8, 5, 2, Units.Gram));//0
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 4, 1, 3, Units.Gram));//1
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 2, 0.5, 3, Units.Gram));//2
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 80, 50, 1, Units.MeterPerSecond2));//3
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 40, 10, 2, Units.MeterPerSecond2));//4
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 20, 5, 2, Units.MeterPerSecond2));//5
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 8, 5, 2, Units.MeterPerSecond2));//6
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 4, 1, 2, Units.MeterPerSecond2));//7
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 2, 0.5, 2, Units.MeterPerSecond2));//8
			}
			#endregion

			#region Invariance
			public Tare Tare { get { return Tare.ToZero; } }
			/// <summary>
			/// Tares the magnitude indirectly, through offset compensation on each axis.
			/// </summary>
			public void DoTare()
            {
				(Input.QuantityAX as ITare).DoTare();
				(Input.QuantityAY as ITare).DoTare();
				(Input.QuantityAZ as ITare).DoTare();
			}
			public override bool MeasurementOriginOfInput { get { return true; } }
			#endregion

			#region VMT
			/// <summary>
			/// The same range sync as the axis quantities, but without setting up the hardware.
			/// </summary>
			internal override void InitRange()
            {
				Input.QuantityAX.RangeIndex = RangeIndex;
				Input.QuantityAY.RangeIndex = RangeIndex;
				Input.QuantityAZ.RangeIndex = RangeIndex;
				Input.QuantityA.RangeIndex = RangeIndex;
			}

            internal override void SetMeasuredValue()
            {
                // The magnitude is over range as soon as any one axis is.
                OverRange = Input.QuantityAX.OverRange || Input.QuantityAY.OverRange || Input.QuantityAZ.OverRange;
                // The Euclidean norm of the three axis values: for example, 3, 4 and 0 give 5.
                MeasuredValue = Math.Sqrt(Input.QuantityAX.Value * Input.QuantityAX.Value + Input.QuantityAY.Value * Input.QuantityAY.Value + Input.QuantityAZ.Value * Input.QuantityAZ.Value);
            }
            #endregion
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the box without velocity and path quantities.
        /// </summary>
        public Box5240424(CASSY cassy, Int32 ab) : this(cassy, ab, false)
        {
        }

        /// <summary>
        /// Creates the axes in x, y, z order, each followed by its velocity and path when labm is
        /// set, then the magnitude. It then registers the quantity sets passed to AddConfiguration,
        /// adding the integration sets only with labm.
        /// </summary>
        public Box5240424(CASSY cassy, Int32 ab, Boolean labm) : base(cassy, ab, 5240424)
        {
            quantityAX = new axyz5240424(this, 0);
            if (labm)
            {
                quantityVX = new vxyz5240424(quantityAX, 0);
                quantitySX = new sxyz5240424(quantityVX, 0);
            }
            quantityAY = new axyz5240424(this, 1);
            if (labm)
            {
                quantityVY = new vxyz5240424(quantityAY, 1);
                quantitySY = new sxyz5240424(quantityVY, 1);
            }
            quantityAZ = new axyz5240424(this, 2);
            if (labm)
            {
                quantityVZ = new vxyz5240424(quantityAZ, 2);
                quantitySZ = new sxyz5240424(quantityVZ, 2);
            }
            quantityA = new a5240424(this);
			AddConfiguration(quantityAX, quantityAY, quantityAZ, quantityA);
            AddConfiguration(quantityAX);
            AddConfiguration(quantityAY);
            AddConfiguration(quantityAZ);
            AddConfiguration(quantityAX, quantityAY);
            AddConfiguration(quantityAX, quantityAZ);
            AddConfiguration(quantityAY, quantityAZ);
            AddConfiguration(quantityAX, quantityAY, quantityAZ);
            // Each velocity is paired only with its own axis, and each path with that axis and its
            // velocity; channels are never mixed.
            if (labm)
            {
                AddConfiguration(quantityAX, quantityVX);
                AddConfiguration(quantityAY, quantityVY);
                AddConfiguration(quantityAZ, quantityVZ);
                AddConfiguration(quantityAX, quantityVX, quantitySX);
                AddConfiguration(quantityAY, quantityVY, quantitySY);
                AddConfiguration(quantityAZ, quantityVZ, quantitySZ);
            }
		}

        #endregion

        #region Overrides
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        /// <summary>
        /// Removes the four acceleration quantities and adds them back. Each axis is followed by
        /// the velocity and path objects created for it, matching the order of the labm
        /// constructor. It then repeats the constructor's configurations with the integration sets
        /// and always returns true.
        /// </summary>
        public override Boolean ConvertQuantitiesToLabm()
        {
            // empty existing quantities
            RemoveQuantity(quantityAX);
            RemoveQuantity(quantityAY);
            RemoveQuantity(quantityAZ);
            RemoveQuantity(quantityA);
            // create new quantities
            AddQuantity(quantityAX);
            quantityVX = new vxyz5240424(quantityAX, 0);
            quantitySX = new sxyz5240424(quantityVX, 0);
            AddQuantity(quantityAY);
            quantityVY = new vxyz5240424(quantityAY, 1);
            quantitySY = new sxyz5240424(quantityVY, 1);
            AddQuantity(quantityAZ);
            quantityVZ = new vxyz5240424(quantityAZ, 2);
            quantitySZ = new sxyz5240424(quantityVZ, 2);
            AddQuantity(quantityA);

            // add new configurations
            AddConfiguration(quantityAX, quantityAY, quantityAZ, quantityA);
            AddConfiguration(quantityAX);
            AddConfiguration(quantityAY);
            AddConfiguration(quantityAZ);
            AddConfiguration(quantityAX, quantityAY);
            AddConfiguration(quantityAX, quantityAZ);
            AddConfiguration(quantityAY, quantityAZ);
            AddConfiguration(quantityAX, quantityAY, quantityAZ);
            AddConfiguration(quantityAX, quantityVX);
            AddConfiguration(quantityAY, quantityVY);
            AddConfiguration(quantityAZ, quantityVZ);
            AddConfiguration(quantityAX, quantityVX, quantitySX);
            AddConfiguration(quantityAY, quantityVY, quantitySY);
            AddConfiguration(quantityAZ, quantityVZ, quantitySZ);
            return true;
		}

		/// <summary>
		/// Takes the six integration quantities out of the box. The fields keep their objects until
		/// EndConvertToLabX clears them after the base step.
		/// </summary>
		protected override void BeginConvertToLabX()
		{
			// remove integration quantities
			RemoveQuantity(quantityVX);
			RemoveQuantity(quantityVY);
			RemoveQuantity(quantityVZ);
			RemoveQuantity(quantitySX);
			RemoveQuantity(quantitySY);
			RemoveQuantity(quantitySZ);
		}

		protected override void EndConvertToLabX()
		{
			base.EndConvertToLabX();
			// With these fields null, the axis quantities skip every velocity and path visibility
			// change.
			quantityVX = quantityVY = quantityVZ = quantitySX = quantitySY = quantitySZ = null;
		}
        #endregion

        #region Drag & drop
        /// <summary>
        /// Carries settings over only from a Box5240422. Any other input type leaves this box
        /// unchanged.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box5240422 oldBox = invalidInput as Box5240422;
            if (oldBox != null)
            {
                list.Convert(oldBox.QuantityAX, QuantityAX);
                list.Convert(oldBox.QuantityAY, QuantityAY);
                list.Convert(oldBox.QuantityAZ, QuantityAZ);
                list.Convert(oldBox.QuantityA, QuantityA);

                // A magnitude index above 1 moves up by one: for example, 2 becomes 3, while 0 and
                // 1 stay as they are.
                if (QuantityA.RangeIndex > 1)
                    QuantityA.RangeIndex++;
                // All four quantities are set to Normal measurement, the box's default.
                QuantityAX.Measurement = Measurement.Normal;
                QuantityAY.Measurement = Measurement.Normal;
                QuantityAZ.Measurement = Measurement.Normal;
                QuantityA.Measurement = Measurement.Normal;
            }
        }
        #endregion
    }
}
