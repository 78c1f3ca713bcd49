/*
 * Models an ultrasonic distance sensor box on a CASSY input. The s quantity arms a pair of timer
 * channels and turns each start/stop time difference into a distance, using a speed of sound
 * corrected by the box's own temperature reading T. An optional velocity v is derived from s. The
 * outer class builds the quantities and the configurations they may appear in, and switches
 * between the labm and LabX quantity sets by adding or dropping v. The nested s class owns the
 * timer: InitRange arms it, SetMeasuredValue and SetOscilloscopeValues drain it, and ExitRange
 * releases it.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public class Box524070 : CASSYIO
	{

		#region Fields
		private CASSYQuantity quantityTime;
		private CASSYQuantity quantityS;
		/// <summary>
		/// Null unless the box was built with labm or converted by ConvertQuantitiesToLabm, and set
		/// back to null after a LabX conversion, so every use checks it first.
		/// </summary>
		private CASSYQuantity quantityV;
		private CASSYQuantity quantityT;
		#endregion


		public CASSYQuantity QuantityTime { get { return quantityTime; } }
		public CASSYQuantity QuantityS { get { return quantityS; } }
		public CASSYQuantity QuantityV { get { return quantityV; } }
		public CASSYQuantity QuantityT { get { return quantityT; } }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(SensorsPocketCollection, CASSYTypes.UmiP); } }
		internal override double DefaultOscilloscopeInterval { get { return 0.05; } } // s
		internal override double DefaultOscilloscopeTime { get { return 30; } } // s
		internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }


		#region Construction
		public Box524070(CASSY cassy, int ab) : this(cassy, ab, false) { }
		public Box524070(CASSY cassy, int ab, bool labm) : base(cassy, ab, 524070)
		{
			quantityTime = new CASSYTimerTime(this, true);
			quantityS = new s524070(this);
			if (labm) quantityV = new v524070(quantityS);
			quantityT = new T524070(this);

			// With labm the configurations are (Time,S,T), (Time,S,V,T), (Time,S) and (Time,S,V);
			// without it only the first and third are added.
			AddConfiguration(quantityTime, quantityS, quantityT);
			if (labm) AddConfiguration(quantityTime, quantityS, quantityV, quantityT);
			AddConfiguration(quantityTime, quantityS);
			if (labm) AddConfiguration(quantityTime, quantityS, quantityV);
		}
		#endregion


		#region Overrides
		/// <summary>
		/// Removes S and T and adds them back with V created in between, so the quantity sequence
		/// S, V, T and the four configurations match what the labm constructor builds.
		/// </summary>
		public override bool ConvertQuantitiesToLabm()
		{
			RemoveQuantity(quantityS);
			RemoveQuantity(quantityT);

			AddQuantity(quantityS);
			quantityV = new v524070(quantityS);
			AddQuantity(quantityT);

			AddConfiguration(quantityTime, quantityS, quantityT);
			AddConfiguration(quantityTime, quantityS, quantityV, quantityT);
			AddConfiguration(quantityTime, quantityS);
			AddConfiguration(quantityTime, quantityS, quantityV);
			return true;
		}

		/// <summary>
		/// V is removed before the base conversion runs; the field itself is cleared only
		/// afterwards, in EndConvertToLabX.
		/// </summary>
		protected override void BeginConvertToLabX()
		{
			RemoveQuantity(quantityV);
		}

		protected override void EndConvertToLabX()
		{
			base.EndConvertToLabX();
			quantityV = null;
		}

		/// <summary>
		/// Quantity index 0 maps to S and 1 to T; any other index yields null, so time and V are
		/// never returned here.
		/// </summary>
		protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
		{
			switch (quantityIndex)
			{
				case 0: return QuantityS;
				case 1: return QuantityT;
				default: return null;
			}
		}

		internal override Rectangle DrawGraphic(BoxGraphics g) { return g.DrawStandardBox(this, Boxes.DefaultSensorS); }
		#endregion


		/// <summary>
		/// Only a Box5240701 source converts: its time and distance map onto this box's, and its
		/// other quantities have no counterpart here.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box5240701 input5240701 = invalidInput as Box5240701;
			if (input5240701 != null)
			{
				list.Convert(input5240701.QuantityTime, QuantityTime);
				list.Convert(input5240701.QuantityS, QuantityS);
			}
		}


		#region s524070 class
		/// <summary>
		/// Distance channel: timer channel 0 records start times and channel 1 stop times on this
		/// input, and each pair becomes a distance in metres.
		/// </summary>
		private class s524070 : CASSYTimerQuantity<Box524070>, IRange, IUltrasonic, IOrigin, ICalibration, ITare, IMirror, ITriggered
		{
			#region Properties
			/// <summary>
			/// Changing this flag re-arms the timer, whose run flag is passed as the inverse of
			/// this value; InitOscilloscope then starts the timer explicitly for a slow
			/// oscilloscope.
			/// </summary>
			private bool duringOscilloscopeOnly;
			public bool DuringOscilloscopeOnly
			{
				get { return duringOscilloscopeOnly; }
				set { SetDuringOscilloscopeOnly(value); }
			}

			/// <summary>
			/// Changing this re-arms the input, adding Range4 to the input's range selection when
			/// set.
			/// </summary>
			private bool smallBeam;
			public bool SmallBeam
			{
				get { return smallBeam; }
				set { SetSmallBeam(value); }
			}

			public Tare Tare { get { return WELVAVEX.Api.IOs.Tare.ToZero; } }
			public void DoTare() { DoOffsetCompensation(); }
			public Mirror Mirror { get { return WELVAVEX.Api.IOs.Mirror.MirrorS; } }
			/// <summary>
			/// Negating both factor and offset mirrors the calibrated value Factor·x + Offset about
			/// zero.
			/// </summary>
			public void DoMirror() { Factor *= -1; Offset *= -1; }

			public bool Triggered { get { return GetTriggered(); } }
		
			public override bool IsSlowOscilloscopeChannel { get { return true; } }
			public override IQuantity DefaultXQuantity { get { return Input.QuantityTime; } }
			public override bool IsEdgeTriggerChannel { get { return false; } }
			#endregion


			#region Fields
			/// <summary>
			/// Longest accepted echo time in seconds, half the current range's BoxScale; longer
			/// start/stop differences are discarded, and the timer is armed with twice this value.
			/// </summary>
			double maxTime;
			#endregion


			public s524070(Box524070 input) : base(input, Resources.QuantityPath, "s", 0) // m
			{
				// 331 m/s (0°C)
				// 343 m/s (20°C)
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 0.02, -1, 1, 0.5, 3, Units.Meter20MS));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 0.04, -2, 2, 0.5, 3, Units.Meter40MS));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 0.1, -5, 5, 1, 2, Units.Meter100MS));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 0.2, -10, 10, 5, 2, Units.Meter200MS));
				// Default is the third range, ±5 m.
				RangeIndex = 2;
				Origin = WELVAVEX.Api.IOs.Origin.Left;
			}


			#region Methods
			private void SetDuringOscilloscopeOnly(bool value)
			{
				if (duringOscilloscopeOnly != value)
				{
					duringOscilloscopeOnly = value;
					InitRange();
				}
			}

			private void SetSmallBeam(bool value)
			{
				if (smallBeam != value)
				{
					smallBeam = value;
					InitRange();
				}
			}

			/// <summary>
			/// Reads timer input 0; a missing timer (null reference) or a device error counts as
			/// not triggered.
			/// </summary>
			private bool GetTriggered()
			{
				try { return TimerCASSY.GetTimerInput(AB, 0); }
				catch (NullReferenceException) { }
				catch (CASSYException) { }
				return false;
			}
			#endregion


			#region Internal methods
			internal override void InitRange() { InitRange(true); }
			/// <summary>
			/// Runs only for the selected quantity. initBeam true also reprograms the input's range
			/// and beam setting, while the measurement paths pass false just to re-arm the timer
			/// between echoes.
			/// </summary>
			private void InitRange(bool initBeam)
			{
				if (Selected)
				{
					try
					{
						// Example: if BoxScale is 0.1, maxTime is 0.05 s and the timer is reset
						// with 0.1 s.
						maxTime = Range.BoxScale / 2;
						if (initBeam) CASSY.GetInput(AB, Range.Range1 | (SmallBeam ? CASSYRanges.Range4 : CASSYRanges.Unchanged));
						// The newer timer interface TimerCASSY2 is preferred whenever it is
						// present.
						if (TimerCASSY2 != null)
							TimerCASSY2.ResetTimer2(AB, TimerModes.RecorderUS, !DuringOscilloscopeOnly, 2 * maxTime, int.MaxValue, TimerEdges.Off, TimerEdges.Off);
						else
							TimerCASSY.ResetTimer(AB, TimerModes.RecorderUS, !DuringOscilloscopeOnly, 2 * maxTime, 2500, TimerEdges.Off, TimerEdges.Off);
						// Clears the last time stamp so that a stale time is not shown after
						// re-arming.
						Input.QuantityTime.MeasuredValue = double.NaN;
					}
					catch (NullReferenceException) { }
					catch (CASSYException) { }
					// V is shown even when arming failed, because the exceptions above are
					// swallowed.
					if (Input.QuantityV != null) Input.QuantityV.Visible = true;
				}
			}
			
			/// <summary>
			/// The timer is reset even when this quantity is not selected; if it is selected, V is
			/// hidden and the input returns to Range1 without the small-beam flag.
			/// </summary>
			internal override void ExitRange()
			{
				ResetTimerCASSY();
				if (Selected)
				{
					if (Input.QuantityV != null) Input.QuantityV.Visible = false;
					try { CASSY.GetInput(AB, Range.Range1); }
					catch (CASSYException) { }
				}
			}

			internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
			{
				if (OscilloscopeMode == MeasurementMode.SlowOscilloscope)
				{
					InitRange(false);
					// The reset in InitRange(false) passed !DuringOscilloscopeOnly as the run
					// flag, so in this mode the timer is started here.
					if (DuringOscilloscopeOnly)
						try { TimerCASSY.StartTimer(false); }
						catch (NullReferenceException) { }
						catch (CASSYException) { }
				}
				base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
			}
			
			internal override void SetMeasuredValue()
			{
				if (OscilloscopeMode == MeasurementMode.LiveValue)
				{
					TimerRecord[] start = TimerCASSY.GetTimerArray(AB, 0, 0, 1);
					if (start.Length != 0)
					{
						TimerRecord[] stop = TimerCASSY.GetTimerArray(AB, 1, 0, 1);
						if (stop.Length != 0)
						{
							double time = stop[0].Time - start[0].Time;
							// The speed of sound is 331 + 0.6·T m/s, with T in °C and 25 °C used
							// when T is invalid; halving accounts for the path there and back.
							// Example: T = 20 and an echo of 0.01 s give 343·0.01/2 = 1.715 m,
							// while an echo at or above maxTime gives NaN.
							MeasuredValue = (time < maxTime) ? (331 + 0.6 * (Input.QuantityT.ValueValid ? Input.QuantityT.Value : 25)) * time / 2 : double.NaN;
							StartTimeout();
						}
						// Re-arms after any start record, with or without a stop, so that the next
						// ping is measured.
						InitRange(false);
					}
					else
					{
						// With no start record, a stopped or invalid timer is re-armed, and the
						// value turns NaN once IsTimeout(0.5) reports expiry since the last
						// StartTimeout.
						if (TimerCASSY.TimerStatus == TimerStates.Invalid || TimerCASSY.TimerStatus == TimerStates.Stopped) InitRange(false);
						if (IsTimeout(0.5)) MeasuredValue = double.NaN;
					}
				}
				else if (OscilloscopeMode == MeasurementMode.SlowOscilloscope)
				{
					if (SetMeasuredValues()) StartTimeout();
					else if (IsTimeout(0.5)) MeasuredValue = double.NaN;
				}
			}

			private bool SetMeasuredValues()
			{
				// Fetches all pending start records and the same number of stop records; no
				// records or unequal counts return false, so the caller lets the timeout blank the
				// value.
				TimerRecord[] start = GetNextTimerValues(0, -1);
				int last = (start == null) ? -1 : start.Length - 1;
				if (start == null || last < 0) return false;
				TimerRecord[] stop = GetNextTimerValues(1, start.Length);
				if (stop == null || stop.Length != start.Length) return false;

				// Only the newest pair is displayed, calibrated with Factor and Offset.
				double time = start[last].Time;
				double t = stop[last].Time - start[last].Time;
				if (t < maxTime)
				{
					Input.QuantityTime.MeasuredValue = time;
					MeasuredValue = ((331 + 0.6 * (Input.QuantityT.ValueValid ? Input.QuantityT.Value : 25)) * t / 2 * Factor) + Offset;
				}
				// Reports whether the timer is still running, which decides whether
				// SetMeasuredValue restarts the timeout.
				return TimerCASSY.TimerStatus != TimerStates.Stopped;
			}

			/// <summary>
			/// With the newer timer, once both recorder counts exceed 200 before a trigger, 50
			/// records of each channel are fetched and dropped, keeping start and stop in step.
			/// </summary>
			internal override void WaitingForTrigger()
			{
				if (TimerCASSY2 != null)
				{
					try
					{
						TimerRecorder tr = TimerCASSY2.GetTimerRecorder(AB);
						if (tr.ECounts > 200 && tr.FCounts > 200)
						{
							GetNextTimerValues(0, 50);
							GetNextTimerValues(1, 50);
						}
					}
					catch(CASSYException){}
				}
			}
			
			internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
			{
				TimerRecord[] start = GetNextTimerValues(0, -1);
				if (start == null) return OscilloscopeStates.Stopped;
				TimerRecord[] stop = GetNextTimerValues(1, start.Length);
				if (stop == null || stop.Length != start.Length) return OscilloscopeStates.Stopped;

				for (int i = 0; i < start.Length; i++)
				{
					double time = GetTriggeredTime(start[i].Time, triggeringOscilloscope);
					double t = stop[i].Time - start[i].Time;
					// Pairs outside the measurement window, or with an echo at or above maxTime,
					// are skipped; time and s are appended together so their lists stay
					// index-aligned.
					if (IsInMeasurement(time) && t < maxTime)
					{
						Input.QuantityTime.values.Add(time);
						values.Add((((331 + 0.6 * (Input.QuantityT.ValueValid ? Input.QuantityT.Value : 25)) * t / 2) * Factor) + Offset);
					}
				}

				// Keeps the oscilloscope running while records arrive or the timer has not
				// stopped.
				return (start.Length != 0 || TimerCASSY.TimerStatus != TimerStates.Stopped) ? OscilloscopeStates.Run : OscilloscopeStates.Stopped;
			}
			#endregion
		}
		#endregion

		#region v524070 class
		/// <summary>
		/// Velocity derived from S; it stays hidden until S's InitRange shows it.
		/// </summary>
		private class v524070 : CASSYDerivationQuantity, IRangeMax, IRange, IOrigin
		{
			public double RangeMax
			{
				get { return Range.Max; }
				set
				{
					// Non-positive values are ignored; otherwise the range becomes symmetric, so 2
					// gives −2…2 m/s.
					if (value > 0)
					{
						Range.Min = -value;
						Range.Max = value;
					}
				}
			}

			public v524070(CASSYQuantity sourceQuantity) : base(sourceQuantity, Resources.QuantityVelocity, "v")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1, 1, 0.5, 2, Units.MeterPerSecond));
				Visible = false;
			}
		}
		#endregion

		#region T524070 class
		/// <summary>
		/// Temperature used by S for the speed of sound; it is not opened by default and cannot
		/// serve as an oscilloscope channel or an analog trigger.
		/// </summary>
		private class T524070 : CASSYQuantity, IRange, IMeasurement, ICalibration
		{
			internal override bool DefaultOpen { get { return false; } }
			public override bool IsSlowOscilloscopeChannel { get { return false; } }
			public override bool IsFastOscilloscopeChannel { get { return false; } }
			public override bool IsAnalogTriggerChannel { get { return false; } }

			public T524070(CASSYIO input) : base(input, Resources.QuantityTemperature, "&J")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 50, 10, 1, Units.DegreeCelsius));
			}

			protected override double GetSensorBoxValue(double xValue, double yValue) { return Thermistor5K.ToTemperature524044(xValue / 2000); }
		}
		#endregion
	}
}
