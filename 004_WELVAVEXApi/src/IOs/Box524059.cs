/*
 * Exposes six quantities of one sensor box: voltage and frequency at an internal and an external
 * socket, a transit time measured between the sockets, and a sound level in dB. The voltage pair
 * is listed in SensorQuantities and the frequency pair in SensorQuantities2. Each of the six is
 * registered as its own single-quantity configuration. The frequency and transit-time quantities
 * drive TimerCASSY: InitRange arms the timer, and SetMeasuredValue reads the result and re-arms
 * it. DrawGraphic and Select map the selected quantity to the socket nearest a click.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;

namespace WELVAVEX.Api.IOs
{
	public class Box524059 : CASSYIO, ISensorQuantities
	{
		/// <summary>
		/// Voltage quantity with five ranges, from ±1000 mV down to ±10 mV. It is offered as a fast
		/// oscilloscope channel.
		/// </summary>
		private class U524059 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, ICalibration
		{
			public override bool IsFastOscilloscopeChannel
			{
				get
				{
					return true;
				}
			}
			public U524059(CASSYIO input, bool intern) : base(input, Resources.QuantityVoltage, "U", intern ? "Int." : "Ext.")
			{
				// The socket flag is 0 for the internal socket, so the range flags are used
				// unchanged. For the external socket it is 4, which is OR-ed into every range
				// below.
				CASSYRanges socketRange = (CASSYRanges)(intern ? 0 : 4);
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box1V | socketRange, 1000.0, -1000.0, 1000.0, 500.0, 0, Units.Milli + Units.Volt, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | socketRange, 1000.0, -300.0, 300.0, 100.0, 1, Units.Milli + Units.Volt, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | socketRange, 1000.0, -100.0, 100.0, 50.0, 1, Units.Milli + Units.Volt, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | socketRange, 1000.0, -30.0, 30.0, 10.0, 2, Units.Milli + Units.Volt, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | socketRange, 1000.0, -10.0, 10.0, 5.0, 2, Units.Milli + Units.Volt, false, 0.0, 0.0));
			}
		}
		/// <summary>
		/// Frequency quantity that reads a counter from TimerCASSY instead of sampling a voltage.
		/// </summary>
		private class f524059 : CASSYQuantity, ITimerPending, IRangeMax, IRange
		{
			private bool timerPending;
			public bool TimerPending
			{
				get
				{
					return this.timerPending;
				}
				set
				{
					this.timerPending = value;
				}
			}
			public double RangeMax
			{
				get
				{
					return base.Range.Max;
				}
				set
				{
					// Zero or negative values are ignored, so the single range keeps a positive
					// maximum.
					if (value > 0.0)
					{
						base.Range.Max = value;
					}
				}
			}
			public f524059(CASSYIO input, bool intern) : base(input, Resources.QuantityFrequency, "f", intern ? "Int." : "Ext.")
			{
				// Here the socket flag 2 or 3 is the only range flag, not an addition to a box
				// range.
				CASSYRanges socketRange = (CASSYRanges)(intern ? 2 : 3);
				base.Ranges.Add(new CASSYRange(socketRange, 1.0, 0.0, 1000.0, 500.0, 0, Units.Hertz, false, 0.0, 0.0));
			}
			/// <summary>
			/// Arms the timer only while the quantity is selected. Null-reference and CASSY
			/// exceptions from either call are swallowed, so this always returns normally.
			/// </summary>
			internal override void InitRange()
			{
				if (base.Selected)
				{
					try
					{
						base.CASSY.GetInput(this.AB, base.Range.Range1);
						TimerCASSY.ResetTimer(this.AB, TimerModes.Counter, true, 1.0, 0, TimerEdges.Off, TimerEdges.Off);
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
				this.ResetTimerCASSY();
			}
			/// <summary>
			/// Only when the timer status is not Ready are the counts taken as the value, the
			/// pending flag cleared and the counter re-armed. With status Ready, nothing changes
			/// and TimerPending keeps its value.
			/// </summary>
			internal override void SetMeasuredValue()
			{
				TimerCounter timerCounter = TimerCASSY.GetTimerCounter(this.AB);
				if (TimerCASSY.TimerStatus != TimerStates.Ready)
				{
					base.MeasuredValue = (double)timerCounter.Counts;
					this.timerPending = false;
					this.InitRange();
				}
			}
		}
		/// <summary>
		/// Transit-time quantity using the timer's recorder mode, with falling edges on both
		/// inputs.
		/// </summary>
		private class dt524059 : CASSYQuantity, ITimerPending
		{
			private bool timerPending;
			public bool TimerPending
			{
				get
				{
					return this.timerPending;
				}
				set
				{
					this.timerPending = value;
				}
			}
			public dt524059(CASSYIO input) : base(input, Resources.QuantityTransitTime, "&Dt", "Ext. &> Int.")
			{
				base.Ranges.Add(new CASSYRange(CASSYRanges.SD0, 1.0, 0.0, 1.0, 0.5, 6, Units.Second, false, 0.0, 0.0));
			}
			/// <summary>
			/// Re-arms the timer after the base setup, then waits 200 ms before returning.
			/// </summary>
			internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
			{
				base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
				this.InitRange();
				Thread.Sleep(200);
			}
			internal override void StopMeasurement()
			{
				this.InitRange();
				Thread.Sleep(200);
			}
			internal override void InitRange()
			{
				if (base.Selected)
				{
					try
					{
						base.CASSY.GetInput(this.AB, base.Range.Range1);
						TimerCASSY.ResetTimer(this.AB, TimerModes.RecorderE, true, 0.0, 1, TimerEdges.Falling, TimerEdges.Falling);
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
				this.ResetTimerCASSY();
			}
			/// <summary>
			/// Asks for one record with second argument 0 (the start) and then one with argument 1
			/// (the stop). With both present, the value is their difference: a start of 0.120 s and
			/// a stop of 0.135 s give 0.015 s.
			/// </summary>
			internal override void SetMeasuredValue()
			{
				TimerRecord[] timerArray = TimerCASSY.GetTimerArray(this.AB, 0, 0, 1);
				if (timerArray.Length == 1)
				{
					double time = timerArray[0].Time;
					timerArray = TimerCASSY.GetTimerArray(this.AB, 1, 0, 1);
					if (timerArray.Length == 1)
					{
						base.MeasuredValue = timerArray[0].Time - time;
						this.timerPending = false;
						// Waits 200 ms before re-arming, as InitOscilloscope and StopMeasurement
						// do.
						Thread.Sleep(200);
						this.InitRange();
						return;
					}
					// Without a stop record, the running time since the start is shown, clamped at
					// zero. TimerPending is not cleared on this path.
					double elapsed = TimerCASSY.GetTimerRecorder(this.AB).Time - time;
					if (elapsed < 0.0)
					{
						elapsed = 0.0;
					}
					base.MeasuredValue = elapsed;
					return;
				}
				else
				{
					// With no start record, a timer that is neither Ready nor EStopped is re-armed
					// and the value becomes NaN. Otherwise the value is left unchanged.
					if (TimerCASSY.TimerStatus != TimerStates.Ready && TimerCASSY.TimerStatus != TimerStates.EStopped)
					{
						this.InitRange();
						base.MeasuredValue = double.NaN;
						return;
					}
					return;
				}
			}
		}
		/// <summary>
		/// Level quantity in dB on the internal socket. It uses logarithmic autoranging, always
		/// measures RMS and reports an RMS factor of 0.
		/// </summary>
		private class L524059 : CASSYQuantity, IAutoRange, IRange, ICalibration
		{
			public override void DoAutoRange()
			{
				this.DoLogAutoRange();
			}
			public override double RmsFactor
			{
				get
				{
					return 0.0;
				}
			}
			public L524059(CASSYIO input) : base(input, Resources.QuantityLevel, "L", "Int.")
			{
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 60.0, 100.0, 10.0, 1, Units.Decibel, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 1.0, 40.0, 80.0, 10.0, 1, Units.Decibel, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 1.0, 20.0, 60.0, 10.0, 1, Units.Decibel, false, 0.0, 0.0));
				this.Measurement = Measurement.Rms;
			}
			/// <summary>
			/// For example, x = 0.04 gives 60 + 20·log10(10) = 80 dB. An input of 0 gives negative
			/// infinity, which is below any range minimum and sets OverRange.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue)
			{
				double level = 60.0 + 20.0 * Math.Log10(xValue / 0.004);
				if (level < base.Range.Min)
				{
					this.OverRange = true;
				}
				return level;
			}
		}
		private CASSYQuantity quantityUInternal;
		private CASSYQuantity quantityUExternal;
		private CASSYQuantity quantityFInternal;
		private CASSYQuantity quantityFExternal;
		private CASSYQuantity quantityDT;
		private CASSYQuantity quantityL;
		/// <summary>
		/// Two separate lists back SensorQuantities and SensorQuantities2. Each getter wraps its
		/// list in a new read-only view.
		/// </summary>
		private SensorQuantities sensorQuantities = new SensorQuantities();
		private SensorQuantities sensorQuantities2 = new SensorQuantities();
		public CASSYQuantity QuantityUInternal
		{
			get
			{
				return this.quantityUInternal;
			}
		}
		public CASSYQuantity QuantityUExternal
		{
			get
			{
				return this.quantityUExternal;
			}
		}
		public CASSYQuantity QuantityFInternal
		{
			get
			{
				return this.quantityFInternal;
			}
		}
		public CASSYQuantity QuantityFExternal
		{
			get
			{
				return this.quantityFExternal;
			}
		}
		public CASSYQuantity QuantityDT
		{
			get
			{
				return this.quantityDT;
			}
		}
		public CASSYQuantity QuantityL
		{
			get
			{
				return this.quantityL;
			}
		}
		public override ReadOnlyCollection<CASSYQuantity> SensorQuantities
		{
			get
			{
				return new ReadOnlyCollection<CASSYQuantity>(this.sensorQuantities);
			}
		}
		public override ReadOnlyCollection<CASSYQuantity> SensorQuantities2
		{
			get
			{
				return new ReadOnlyCollection<CASSYQuantity>(this.sensorQuantities2);
			}
		}
		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return CASSYIO.SensorsPocketCollection;
			}
		}
		/// <summary>
		/// Uses a 0.0001 interval whenever either voltage quantity is selected; otherwise the base
		/// default applies.
		/// </summary>
		internal override double DefaultOscilloscopeInterval
		{
			get
			{
				if (!this.QuantityUInternal.Selected && !this.QuantityUExternal.Selected)
				{
					return base.DefaultOscilloscopeInterval;
				}
				return 0.0001;
			}
		}
		public Box524059(CASSY cassy, int ab) : base(cassy, ab, 524059)
		{
			this.sensorQuantities.Add(this.quantityUInternal = new Box524059.U524059(this, true));
			this.sensorQuantities.Add(this.quantityUExternal = new Box524059.U524059(this, false));
			this.sensorQuantities2.Add(this.quantityFInternal = new Box524059.f524059(this, true));
			this.sensorQuantities2.Add(this.quantityFExternal = new Box524059.f524059(this, false));
			this.quantityDT = new Box524059.dt524059(this);
			this.quantityL = new Box524059.L524059(this);
			// Each quantity becomes its own configuration, so only one of the six is active at a
			// time.
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityUInternal
			});
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityUExternal
			});
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityFInternal
			});
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityFExternal
			});
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityDT
			});
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityL
			});
		}
		/// <summary>
		/// Socket S1 is lit for the external quantities and the transit time, and S2 for the
		/// internal ones, the transit time and the level.
		/// </summary>
		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawSensorS(base.SensorBoxValid);
			g.DrawSymbol(g.SocketS, SymbolStyle.Left, this);
			g.DrawSocket(g.SocketS1, Sockets.Red3mm, this.QuantityUExternal.Selected || this.QuantityFExternal.Selected || this.QuantityDT.Selected);
			g.DrawSocket(g.SocketS2, Sockets.Red3mm, this.QuantityUInternal.Selected || this.QuantityFInternal.Selected || this.QuantityDT.Selected || this.QuantityL.Selected);
			return g.SmallBox;
		}
		/// <summary>
		/// Starts from the first selected quantity, or internal voltage when none is selected. A
		/// click nearer S1 switches internal voltage or frequency to its external counterpart, and
		/// a click nearer S2 does the reverse. For example, with internal frequency selected, a
		/// click closer to S1 selects external frequency. Transit time and level are reselected
		/// unchanged, and the method always returns true.
		/// </summary>
		internal override bool Select(BoxGraphics g, Point pos, bool set)
		{
			CASSYQuantity quantity = (this.SelectedQuantities.Count > 0) ? this.SelectedQuantities[0] : this.QuantityUInternal;
			if (Math.Abs(pos.X - g.SocketS1.X) < Math.Abs(pos.X - g.SocketS2.X))
			{
				if (quantity == this.QuantityUInternal)
				{
					this.Select(this.QuantityUExternal, set);
				}
				else if (quantity == this.QuantityFInternal)
				{
					this.Select(this.QuantityFExternal, set);
				}
				else
				{
					this.Select(quantity, set);
				}
			}
			else if (quantity == this.QuantityUExternal)
			{
				this.Select(this.QuantityUInternal, set);
			}
			else if (quantity == this.QuantityFExternal)
			{
				this.Select(this.QuantityFInternal, set);
			}
			else
			{
				this.Select(quantity, set);
			}
			return true;
		}
	}
}
