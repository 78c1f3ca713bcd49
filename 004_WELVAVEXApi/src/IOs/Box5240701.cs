/*
 * Models a sensor box with its own firmware on a CASSY input that measures echo transit times with
 * a pair of timer channels. It reports them either as a distance s scaled with a fixed 343 m/s, or
 * as a transit time Δt in milliseconds, with an optional velocity v derived from s. A shared
 * nested base class arms the timer, writes the selected time limit to the box over I2C, and
 * converts each start/stop pair with the range's BoxScale; its two subclasses mainly supply
 * ranges. The outer class builds the quantities and configurations, switches between the labm and
 * LabX sets, and reports versions and validity through IFirmware, raising ConfigChanged on
 * firmware status changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public class Box5240701 : CASSYIO, IFirmware
	{
		#region Properties
		private CASSYQuantity quantityTime;
		private CASSYQuantity quantityS;
		private CASSYQuantity quantityV;
		/// <summary>
		/// Transit-time quantity; it shares the timer handling with S through sdt5240701.
		/// </summary>
		private CASSYQuantity quantityDT;
		public CASSYQuantity QuantityTime { get { return quantityTime; } }
		public CASSYQuantity QuantityS { get { return quantityS; } }
		public CASSYQuantity QuantityV { get { return quantityV; } }
		public CASSYQuantity QuantityDT { get { return quantityDT; } }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(SensorsPocketCollection, CASSYTypes.UmiP); } }
		internal override double DefaultOscilloscopeInterval { get { return 0.05; } } // s
		internal override double DefaultOscilloscopeTime { get { return 30; } } // s
		internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }

		public bool Valid { get { return SensorBoxValid; } }
		public bool IsOpen { get { return true; } }
		public bool PowerGood { get { return true; } }
		#endregion


		#region Construction
		public Box5240701(CASSY cassy, int ab) : this(cassy, ab, false) { }
		public Box5240701(CASSY cassy, int ab, bool labm) : base(cassy, ab, 5240701)
		{
			quantityTime = new CASSYTimerTime(this, true);
			quantityS = new s5240701(this);
			if (labm) quantityV = new v5240701(quantityS);
			quantityDT = new DT5240701(this);

			// Configurations are (Time,S), with labm also (Time,S,V), and (Time,DT); S and DT
			// never share a configuration, since both drive the same timer channels of this input.
			AddConfiguration(quantityTime, quantityS);
			if (labm) AddConfiguration(quantityTime, quantityS, quantityV);
			AddConfiguration(quantityTime, quantityDT);
		}
		#endregion


		#region Overrides
		/// <summary>
		/// DT is removed and re-added after V is created, so the quantity sequence S, V, DT matches
		/// the labm constructor before the V and DT configurations are added.
		/// </summary>
		public override bool ConvertQuantitiesToLabm()
		{
			RemoveQuantity(quantityDT);

			quantityV = new v5240701(quantityS);
			AddQuantity(quantityDT);

			AddConfiguration(quantityTime, quantityS, quantityV);
			AddConfiguration(quantityTime, quantityDT);
			return true;
		}

		protected override void BeginConvertToLabX()
		{
			RemoveQuantity(quantityV);
		}

		/// <summary>
		/// The field is cleared only after the base conversion, so V's removal in
		/// BeginConvertToLabX still works on the instance.
		/// </summary>
		protected override void EndConvertToLabX()
		{
			base.EndConvertToLabX();
			quantityV = null;
		}

		internal override Rectangle DrawGraphic(BoxGraphics g) { return g.DrawStandardBox(this, Boxes.DefaultSensorS); }

		/// <summary>
		/// Outside a translation, adding the box raises a configuration change on the CASSY.
		/// </summary>
		internal override void OnAddedToCASSYIOs(bool translating)
		{
			if (!translating) CASSY.OnConfigChanged();
		}
		#endregion

		/// <summary>
		/// Only a Box524070 source converts: its time and distance map across, and its temperature
		/// has no counterpart here.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524070 input524070 = invalidInput as Box524070;
			if (input524070 != null)
			{
				list.Convert(input524070.QuantityTime, QuantityTime);
				list.Convert(input524070.QuantityS, QuantityS);
			}
		}

		/// <summary>
		/// Raised by SetFirmwareStatus only after the status or the validity has been updated.
		/// </summary>
		public event EventHandler ConfigChanged;

		#region IFirmware Members
		/// <summary>
		/// Forwards to the CASSY setting; Pid, both types and RomVersion return fixed None or 0
		/// values.
		/// </summary>
		public bool I2CSensorBoxes { get { return CASSY.I2CSensorBoxes; } set { CASSY.I2CSensorBoxes = value; } }
		public Pids Pid { get { return Pids.None; } }
		public CASSYTypes CASSYType { get { return CASSYTypes.None; } }
		public CASSYTypes CASSYClassType { get { return CASSYTypes.None; } }
		public int HardwareVersion { get { return GetHardwareVersion(); } }
		public int FirmwareVersion { get { return GetFirmwareVersion(); } }
		public int RomVersion { get { return 0; } }

		private int GetHardwareVersion()
		{
			// The upper 16 bits of I2C address 257 give the hardware version; a device error
			// yields -1.
			try { return (CASSY.GetI2CData(AB, 257) >> 16) & 0xFFFF; }
			catch (CASSYException) { return -1; }
		}

		private int GetFirmwareVersion()
		{
			// The lower 16 bits, cast to short, give a signed firmware version; for example 0x0102
			// reads as 258.
			try { return (short)(CASSY.GetI2CData(AB, 257) & 0xFFFF); }
			catch (CASSYException) { return -1; }
		}

		public override FirmwareStates FirmwareStatus
		{
			get { return base.FirmwareStatus; }
			set { SetFirmwareStatus(value); }
		}
		/// <summary>
		/// On a real change, the status is stored, validity is recomputed, the CASSY is notified
		/// and ConfigChanged fires. If the status stays Error, validity is recomputed and the event
		/// fires only if it flipped. The handler is copied under these checks and invoked once at
		/// the end.
		/// </summary>
		private void SetFirmwareStatus(FirmwareStates value)
		{
			EventHandler eh = null;
			if (base.FirmwareStatus != value)
			{
				base.FirmwareStatus = value;
				SetSensorBoxValid();
				CASSY.OnConfigChanged();
				eh = ConfigChanged;
			}
			else if (FirmwareStatus == FirmwareStates.Error)
			{
				bool valid = SensorBoxValid;
				SetSensorBoxValid();
				if (valid != SensorBoxValid)
				{
					eh = ConfigChanged;
				}
			}
			if (eh != null)
				eh(this, EventArgs.Empty);
		}
		#endregion


		#region sdt5240701 class
		/// <summary>
		/// Shared base for S and DT: timer channel 0 holds start times and channel 1 stop times,
		/// and each difference t becomes BoxScale·t, so the subclasses differ mainly in their
		/// ranges.
		/// </summary>
		private class sdt5240701 : CASSYTimerQuantity<Box5240701>, IRange, IOrigin, ICalibration, ITare, IMirror, ITriggered
		{
			#region Properties
			public Tare Tare { get { return WELVAVEX.Api.IOs.Tare.ToZero; } }
			public void DoTare() { DoOffsetCompensation(); }
			public Mirror Mirror { get { return WELVAVEX.Api.IOs.Mirror.MirrorS; } }
			public void DoMirror() { Factor *= -1; Offset *= -1; }
			public bool Triggered { get { return GetTriggered(); } }

			public override bool IsSlowOscilloscopeChannel { get { return true; } }
			public override IQuantity DefaultXQuantity { get { return Input.QuantityTime; } }
			public override bool IsEdgeTriggerChannel { get { return false; } }
			#endregion


			#region Fields
			/// <summary>
			/// Longest accepted transit time in seconds, chosen from RangeIndex; it is also written
			/// to the box in milliseconds.
			/// </summary>
			double maxTime;
			#endregion


			#region Construction
			public sdt5240701(Box5240701 input, string name, string symbol) : base(input, name, symbol, 0) { }
			#endregion


			#region Methods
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
			private void InitRange(bool initRange)
			{
				if (Selected)
				{
					try
					{
						// Indices 0 to 3 give 10, 20, 50 and 100 ms; DT defines only indices 0 to
						// 2.
						switch (RangeIndex)
						{
							case 0: maxTime = 0.01; break;
							case 1: maxTime = 0.02; break;
							case 2: maxTime = 0.05; break;
							case 3: maxTime = 0.1; break;
							// Any other index returns at once, leaving maxTime and the timer
							// untouched.
							default: return;
						}
						if (initRange)
						{
							TimerCASSY.StopTimer(false);
							// The timer is stopped before the limit, rounded to whole milliseconds
							// (0.05 s gives 50), is written to I2C address 257.
							CASSY.SetI2CData(AB, 257, (int)Math.Round(1000 * maxTime));
						}
						// The timer is armed with twice the limit, preferring TimerCASSY2 when
						// present.
						if (TimerCASSY2 != null)
							TimerCASSY2.ResetTimer2(AB, TimerModes.RecorderUS, true, 2 * maxTime, int.MaxValue, TimerEdges.Off, TimerEdges.Off);
						else
							TimerCASSY.ResetTimer(AB, TimerModes.RecorderUS, true, 2 * maxTime, 2500, TimerEdges.Off, TimerEdges.Off);
						Input.QuantityTime.MeasuredValue = double.NaN;
					}
					catch (NullReferenceException) { }
					catch (CASSYException) { }
				}
			}
			
			/// <summary>
			/// Only resets the timer; s5240701 additionally hides V.
			/// </summary>
			internal override void ExitRange() { ResetTimerCASSY(); }

			internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
			{
				if (OscilloscopeMode == MeasurementMode.SlowOscilloscope)
				{
					// Re-arms the timer without rewriting the box's limit before the oscilloscope
					// starts.
					InitRange(false);
				}
				base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
			}
			
			internal override void SetMeasuredValue()
			{
				if (OscilloscopeMode == MeasurementMode.LiveValue)
				{
					InitRangeForNewSensorBox();
					TimerRecord[] start = TimerCASSY.GetTimerArray(AB, 0, 0, 1);
					if (start.Length != 0)
					{
						TimerRecord[] stop = TimerCASSY.GetTimerArray(AB, 1, 0, 1);
						if (stop.Length != 0)
						{
							double time = stop[0].Time - start[0].Time;
							// Example: with a BoxScale of 171.5 and t = 0.01 s, S reads 1.715 m;
							// with DT's 1000, the same t reads 10 ms. A difference at or above
							// maxTime gives NaN.
							MeasuredValue = (time < maxTime) ? Range.BoxScale * time : double.NaN;
							StartTimeout();
						}
						// Re-arms after every start record so that the next pulse is caught.
						InitRange(false);
					}
					else
					{
						// Without a start record, a stopped or invalid timer is re-armed, and the
						// value becomes NaN once IsTimeout(0.5) reports expiry.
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
				// Drains all start records and the same count of stop records; no records or a
				// count mismatch return false, so the caller lets the timeout blank the value.
				TimerRecord[] start = GetNextTimerValues(0, -1);
				int last = (start == null) ? -1 : start.Length - 1;
				if (start == null || last < 0) return false;
				TimerRecord[] stop = GetNextTimerValues(1, start.Length);
				if (stop == null || stop.Length != start.Length) return false;

				double time = start[last].Time;
				double t = stop[last].Time - start[last].Time;
				if (t < maxTime)
				{
					Input.QuantityTime.MeasuredValue = time;
					// Only the newest pair is displayed, with Factor and Offset applied.
					MeasuredValue = Range.BoxScale * t * Factor + Offset;
				}
				return TimerCASSY.TimerStatus != TimerStates.Stopped;
			}

			internal override void WaitingForTrigger()
			{
				if (TimerCASSY2 != null)
				{
					try
					{
						TimerRecorder tr = TimerCASSY2.GetTimerRecorder(AB);
						// Once both recorder counts exceed 200 while waiting for the trigger, 50
						// records per channel are read and dropped, keeping the channels in step.
						if (tr.ECounts > 200 && tr.FCounts > 200)
						{
							GetNextTimerValues(0, 50);
							GetNextTimerValues(1, 50);
						}
					}
					catch (CASSYException) { }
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
					// Skips pairs outside the measurement window or at or above maxTime; the time
					// and value lists grow together, keeping their indexes aligned.
					if (IsInMeasurement(time) && t < maxTime)
					{
						Input.QuantityTime.values.Add(time);
						values.Add(Range.BoxScale * t * Factor + Offset);
					}
				}

				// Runs on while records arrive or the timer is not stopped.
				return (start.Length != 0 || TimerCASSY.TimerStatus != TimerStates.Stopped) ? OscilloscopeStates.Run : OscilloscopeStates.Stopped;
			}
			#endregion
		}
		#endregion

		#region s5240701 class
		/// <summary>
		/// Distance quantity that also toggles V's visibility as its range is entered or left.
		/// </summary>
		private class s5240701 : sdt5240701
		{
			public s5240701(Box5240701 input) : base(input, Resources.QuantityPath, "s") // m
			{
				double v = 343; // 0 °C: 331 m/s, 20 °C: 343 m/s
				// v/2 halves the round trip, so the distance comes from a fixed 343 m/s regardless
				// of temperature.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, v / 2, -1, 1, 0.5, 4, Units.Meter20MS));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, v / 2, -2, 2, 0.5, 4, Units.Meter40MS));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, v / 2, -5, 5, 1, 3, Units.Meter100MS));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, v / 2, -10, 10, 5, 3, Units.Meter200MS));
				// Default is ±2 m, which selects a 20 ms limit.
				RangeIndex = 1;
				Origin = WELVAVEX.Api.IOs.Origin.Left;
			}

			/// <summary>
			/// Calls base.InitRange(), which writes the limit and re-arms; re-arms through
			/// InitRange(false) do not touch V.
			/// </summary>
			internal override void InitRange()
			{
				base.InitRange();
				if (Selected)
				{
					if (Input.QuantityV != null) Input.QuantityV.Visible = true;
				}
			}
			internal override void ExitRange()
			{
				base.ExitRange();
				if (Selected)
				{
					if (Input.QuantityV != null) Input.QuantityV.Visible = false;
				}
			}
		}
		#endregion

		#region v5240701 class
		/// <summary>
		/// Velocity derived from S; it stays hidden until S's range is initialised.
		/// </summary>
		private class v5240701 : CASSYDerivationQuantity, IRangeMax, IRange, IOrigin
		{
			#region IRangeMax Members
			public double RangeMax
			{
				get { return Range.Max; }
				set
				{
					// Non-positive values are ignored; otherwise 3 gives −3…3 m/s.
					if (value > 0)
					{
						Range.Min = -value;
						Range.Max = value;
					}
				}
			}
			#endregion

			public v5240701(CASSYQuantity sourceQuantity) : base(sourceQuantity, Resources.QuantityVelocity, "v")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1, 1, 0.5, 2, Units.MeterPerSecond));
				Visible = false;
			}
		}
		#endregion

		#region DT5240701 class
		private class DT5240701 : sdt5240701
		{
			public DT5240701(Box5240701 input) : base(input, Resources.QuantityTransitTime, "&Dt")
			{
				// 1E3 turns seconds into milliseconds, and the three ranges line up with the
				// maxTime values of 10, 20 and 50 ms.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1E3, -10, 10, 5, 3, Units.Milli + Units.Second));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1E3, -20, 20, 5, 3, Units.Milli + Units.Second));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1E3, -50, 50, 10, 2, Units.Milli + Units.Second));
				Origin = WELVAVEX.Api.IOs.Origin.Left;
			}
		}
		#endregion
	}
}
