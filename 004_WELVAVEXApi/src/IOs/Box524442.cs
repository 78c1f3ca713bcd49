/*
 * Provides a sensor box with four quantities, each in its own configuration: a fast voltage
 * channel U, a timer-based frequency f, and two sound levels LA and L that differ only in
 * weighting. LA and L are the ones listed in SensorQuantities, and L starts hidden. Frequency runs
 * as a cycle: InitRange arms the hardware timer, and SetMeasuredValue polls it. Once enough edges
 * or time have gathered, SetMeasuredValue computes a value and re-arms the timer through
 * InitRange. Levels are averaged in a small ring buffer that InitRange empties.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524442 : CASSYIO
	{
		private CASSYQuantity quantityU;
		private CASSYQuantity quantityF;
		private CASSYQuantity quantityLA;
		private CASSYQuantity quantityL;
		private SensorQuantities sensorQuantities = new SensorQuantities();

		public CASSYQuantity QuantityU
		{
			get
			{
				return quantityU;
			}
		}

		public CASSYQuantity QuantityF
		{
			get
			{
				return quantityF;
			}
		}

		public CASSYQuantity QuantityLA
		{
			get
			{
				return quantityLA;
			}
		}

		public CASSYQuantity QuantityL
		{
			get
			{
				return quantityL;
			}
		}

		public override ReadOnlyCollection<CASSYQuantity> SensorQuantities
		{ get { return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities); } }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.Mobile2); } }

		/// <summary>
		/// While U is selected the default interval drops to 1.0E-4; otherwise the base default
		/// applies.
		/// </summary>
		internal override double DefaultOscilloscopeInterval
		{
			get
			{
				return QuantityU.Selected ? 1.0E-4 : base.DefaultOscilloscopeInterval;
			}
		}

		public Box524442(CASSY cassy, int ab) :
			base(cassy, ab, 524442)
		{
			quantityU = new U524442(this);
			quantityF = new f524442(this);
			sensorQuantities.Add(quantityLA = new L524442(this, true));
			sensorQuantities.Add(quantityL = new L524442(this, false));

			AddConfiguration(new CASSYQuantity[] { quantityU });
			AddConfiguration(new CASSYQuantity[] { quantityF });
			AddConfiguration(new CASSYQuantity[] { quantityLA });
			AddConfiguration(new CASSYQuantity[] { quantityL });
			quantityL.Visible = false;
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorM);
		}

		private class U524442 : CASSYQuantity, IRange, ICalibration
		{
			public override bool IsFastOscilloscopeChannel { get { return true; } }

			public U524442(CASSYIO input) : base(input, Properties.Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD0, 1, -1, 1, 0.5, 3, Units.Volt));
			}
		}

		private class f524442 : CASSYQuantity, ITimerPending, IRangeMax, IRange
		{
			private bool timerPending;

			public bool TimerPending
			{
				get
				{
					return timerPending;
				}
				set
				{
					timerPending = value;
				}
			}

			public double RangeMax
			{
				get
				{
					return Range.Max;
				}
				set
				{
					// Non-positive values are ignored, so Range.Max stays above zero.
					if (value > 0)
					{
						Range.Max = value;
					}
				}
			}

			public f524442(CASSYIO input) : base(input, Properties.Resources.QuantityFrequency, "f")
			{
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD0, 1, 0, 1000, 500, 1, Units.Hertz));
			}

			internal override void InitRange()
			{
				// The timer is armed only while f is selected, and failures of the input call or
				// the timer reset are ignored.
				if (Selected)
				{
					try
					{
						CASSY.GetInput(AB, Range.Range1);
						TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, 1000, TimerEdges.Falling, TimerEdges.Off);
					}
					catch (NullReferenceException)
					{
					}
					catch (CASSYException)
					{
					}
				}
			}

			internal override void ExitRange()
			{
				ResetTimerCASSY();
			}

			internal override void SetMeasuredValue()
			{
				TimerRecorder timerRecorder = TimerCASSY.GetTimerRecorder(AB);
				// ticks counts the intervals between recorded edges, which is one fewer than
				// ECounts.
				int ticks = timerRecorder.ECounts - 1;

				// A value is computed once the timer has stopped, 100 intervals have gathered or
				// more than 0.2 s has passed. Otherwise the previous value stands until a later
				// poll.
				if (TimerCASSY.TimerStatus != TimerStates.Run || ticks >= 100 || timerRecorder.Time > 0.2)
				{
					if (ticks > 5)
					{
						TimerRecord[] first = TimerCASSY.GetTimerArray(AB, 0, 0, 1);
						TimerRecord[] last = TimerCASSY.GetTimerArray(AB, 0, ticks, 1);
						if (first.Length != 0 && last.Length != 0)
						{
							// Frequency is intervals divided by the time from the first to the
							// last recorded edge: 101 edges spanning 0.1 s give 100 / 0.1 = 1000
							// Hz. Five or fewer intervals, or an empty record read, give NaN.
							MeasuredValue = (ticks) / (last[0].Time - first[0].Time);
						} else {
							MeasuredValue = Double.NaN;
						}
					}
					else
					{
						MeasuredValue = Double.NaN;
					}
					timerPending = false;

					// Re-arming here restarts the count, so each value covers only the edges since
					// the previous result.
					InitRange();
				}
			}
		}

		private class L524442 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
		{
			private RingBuffer buffer;

			public override void DoAutoRange()
			{
				DoLogAutoRange();
			}

			public override bool IsFastOscilloscopeChannel { get { return false; } }

			public L524442(CASSYIO input, bool dBA) :
				base(input, Properties.Resources.QuantityLevel, "L", dBA ? Units.DecibelA :  Units.Decibel)
			{
				// The buffer holds up to five recent readings so SetMeasuredValue can report their
				// mean. InitRange clears it so readings taken on different ranges never mix.
				buffer = new RingBuffer(5);
				// The dB(A) variant leaves SD1 clear and the unweighted one sets it, on top of SD2,
				// the bit that picks the range.
				CASSYRanges dBAOrdBC = dBA ? CASSYRanges.None : CASSYRanges.SD1;

				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | dBAOrdBC, 1, 60, 120, 20, 1, Units.Decibel));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD2 | dBAOrdBC, 1, 35, 100, 20, 1, Units.Decibel));
				ReadCalibration();
				AutoRange = true;
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}

			internal override void InitRange()
			{
				buffer.Clear();
			}

			internal override void SetMeasuredValue()
			{
				// Each call adds one reading: the mean input for the current range, minus
				// dacOffset and the range's BoxOffset, converted by GetSensorBoxValue.
				// Measurement.Last reports only that reading; otherwise the buffer mean is
				// reported.
				buffer.Add(GetSensorBoxValue(CASSY.GetMinMaxMeanInput(AB, Range.Range1).Mean - dacOffset - Range.BoxOffset, 0));
				MeasuredValue = Measurement == Measurement.Last ? buffer.LastValue : buffer.MeanValue;
			}
		}
	}
}
