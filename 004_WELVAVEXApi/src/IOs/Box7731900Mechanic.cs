/*
 * Mechanic mode of the machine-test box, measuring speed, torque and optionally angular
 * acceleration. It uses either a static mode with a measurement count, start and stop speed and
 * step time, or a dynamic mode with start and stop speed and a ramp time. These parameters are
 * cached in fields and saved to and loaded from XML. They reach the device through the setters or
 * through InitInputRange, which first switches the device to the Mechanic function. The speed
 * quantity starts a measurement when the oscilloscope is initialised, and on every measured value
 * it reads the device's mechanic state to set TimerPending and Stopped and to request the next
 * measurement.
 */
using System;
using System.Xml;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	internal class Box7731900Mechanic : Box7731900, IMtsMechanic
	{
		#region properties

		private MtsMechanicMode mode;
		public MtsMechanicMode Mode
		{
			get { return this.mode; }
			// As with every setter here, the field is assigned before the device write, so it
			// keeps the new value if the device throws.
			set { this.MachineTestCASSY.MechanicMode = this.mode = value; }
		}

		private int numMeasurements;
		public int StaticNumMeasurements
		{
			get { return this.numMeasurements; }
			set { this.MachineTestCASSY.MechanicStaticNumMeasurements = this.numMeasurements = value; }
		}

		private double staticRpmStart;
		public double StaticRpmStart
		{
			get { return this.staticRpmStart; }
			set { this.MachineTestCASSY.MechanicStaticRpmStart = this.staticRpmStart = value; }
		}

		private double staticRpmStop;
		public double StaticRpmStop
		{
			get { return this.staticRpmStop; }
			set { this.MachineTestCASSY.MechanicStaticRpmStop = this.staticRpmStop = value; }
		}

		private double stepTime;
		public double StaticStepTime
		{
			get { return this.stepTime; }
			set { this.MachineTestCASSY.MechanicStaticStepTime = this.stepTime = value; }
		}

		private double dynamicRpmStart;
		public double DynamicRpmStart
		{
			get { return this.dynamicRpmStart; }
			set { this.MachineTestCASSY.MechanicDynamicRpmStart = this.dynamicRpmStart = value; }
		}

		private double dynamicRpmStop;
		public double DynamicRpmStop
		{
			get { return this.dynamicRpmStop; }
			set { this.MachineTestCASSY.MechanicDynamicRpmStop = this.dynamicRpmStop = value; }
		}

		private double rampTime;
		public double DynamicRampTime
		{
			get { return this.rampTime; }
			set { this.MachineTestCASSY.MechanicDynamicRampTime = this.rampTime = value; }
		}

		#endregion

		#region constructor

		public Box7731900Mechanic(CASSY cassy)
			: base(cassy, 0x0F)
		{
			this.QuantityMotorSpeed = new NM7731900Mechanic(this);
			this.QuantityMotorTorque = new Box7731900.TM7731900(this, true);
			this.QuantityAlpha = new Alpha7731900Mechanic(this);

			// Two configurations: speed and torque, or the same plus angular acceleration.
			this.AddConfiguration(this.QuantityMotorSpeed, this.QuantityMotorTorque);
			this.AddConfiguration(this.QuantityMotorSpeed, this.QuantityMotorTorque, this.QuantityAlpha);

			// Defaults stay in the fields until InitInputRange or a setter sends them.
			this.mode = MtsMechanicMode.Static;

			this.numMeasurements = 10;
			this.staticRpmStart = 1000.0;
			this.staticRpmStop = 3000.0;
			this.stepTime = 1;

			this.dynamicRpmStart = 1000.0;
			this.dynamicRpmStop = 4000.0;
			this.rampTime = 5;
		}

		#endregion

		#region functions

		internal override void ReadAttribute(System.Xml.XmlReader xml)
		{
			base.ReadAttribute(xml);
			switch (xml.Name)
			{
				// The integer is cast without a range check, so any stored number becomes a mode
				// value.
				case "mode": this.mode = (MtsMechanicMode)xml.ReadContentAsInt(); break;
				case "staticnum": this.numMeasurements = xml.ReadContentAsInt(); break;
				case "staticrpmstart": this.staticRpmStart = xml.ReadContentAsDouble(); break;
				case "staticrpmstop": this.staticRpmStop = xml.ReadContentAsDouble(); break;
				case "staticsteptime": this.stepTime = xml.ReadContentAsDouble(); break;
				case "dynamicrpmstart": this.dynamicRpmStart = xml.ReadContentAsDouble(); break;
				case "dynamicrpmstop": this.dynamicRpmStop = xml.ReadContentAsDouble(); break;
				case "dynamicramptime": this.rampTime = xml.ReadContentAsDouble(); break;
			}
		}

		internal override void WriteAttributes(System.Xml.XmlWriter xml)
		{
			base.WriteAttributes(xml);
			// The mode is written as its integer value, matching the cast in ReadAttribute.
			xml.WriteAttributeString("mode", System.Xml.XmlConvert.ToString((int)this.mode));
			xml.WriteAttributeString("staticnum", System.Xml.XmlConvert.ToString(this.numMeasurements));
			xml.WriteAttributeString("staticrpmstart", System.Xml.XmlConvert.ToString(this.staticRpmStart));
			xml.WriteAttributeString("staticrpmstop", System.Xml.XmlConvert.ToString(this.staticRpmStop));
			xml.WriteAttributeString("staticsteptime", System.Xml.XmlConvert.ToString(this.stepTime));
			xml.WriteAttributeString("dynamicrpmstart", System.Xml.XmlConvert.ToString(this.dynamicRpmStart));
			xml.WriteAttributeString("dynamicrpmstop", System.Xml.XmlConvert.ToString(this.dynamicRpmStop));
			xml.WriteAttributeString("dynamicramptime", System.Xml.XmlConvert.ToString(this.rampTime));
		}

		internal override void InitInputRange()
		{
			base.InitInputRange();

			// A CASSYException stops the remaining writes; values not yet sent stay cached for the
			// next call.
			try
			{
				this.MachineTestCASSY.Function = MtsFunction.Mechanic;

				this.Mode = this.mode;
				this.StaticNumMeasurements = this.numMeasurements;
				this.StaticRpmStart = this.staticRpmStart;
				this.StaticRpmStop = this.staticRpmStop;
				this.StaticStepTime = this.stepTime;
				this.DynamicRpmStart = this.dynamicRpmStart;
				this.DynamicRpmStop = this.dynamicRpmStop;
				this.DynamicRampTime = this.rampTime;
			}
			catch (CASSYException) { }
		}

		#endregion

		#region classes

		/// <summary>
		/// Speed quantity that also drives the measurement sequence. Stopped marks that the last
		/// value of a run has arrived, and TimerPending is true while the device is in a state
		/// other than manual, ramp-to-stop or wait-readout.
		/// </summary>
		private class NM7731900Mechanic : Box7731900.NM7731900<Box7731900Mechanic>, ITimerPending, IStoppable
		{
			#region properties

			public bool Stopped { get; set; }

			public bool TimerPending { get; set; }

			#endregion

			#region constructor

			public NM7731900Mechanic(Box7731900Mechanic input)
				: base(input)
			{ }

			#endregion

			#region functions

			/// <summary>
			/// When selected, it reinitialises the whole box instead of setting up a range.
			/// </summary>
			internal override void InitRange()
			{
				if (this.Selected)
				{
					this.Input.InitInputRange();
				}
			}

			internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
			{
				base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);

				// Stopped is cleared before each start so that a previous run's last-value bit
				// does not end the new one.
				this.Stopped = false;

				try
				{
					// Errors from the start request are ignored.
					this.MachineTestCASSY.MechanicStartMeasurement(true);
				}
				catch (CASSYException) { }
			}

			internal override void SetMeasuredValue()
			{
				base.SetMeasuredValue();

				MtsFunctionState value = this.MachineTestCASSY.MtsValues.MechanicState;
				// The masked bits give the state; the LastValue bit is tested separately on the
				// raw value.
				MtsFunctionState state = value & MtsFunctionState.Mask;

				// Once set, Stopped stays true until the next InitOscilloscope.
				if ((value & MtsFunctionState.LastValue) != 0)
				{
					// only relevant in dynamic mode
					this.Stopped = true;
				}

				switch (state)
				{
					case MtsFunctionState.Manual:
					case MtsFunctionState.RampToStop:
						this.TimerPending = false;
						break;

					// Wait-readout: in static mode every readout is followed by
					// MechanicStartMeasurement(false); in dynamic mode that call is made only
					// after the last value. The call is outside any try, so a CASSYException
					// propagates to the caller.
					case MtsFunctionState.WaitReadout:
						this.TimerPending = false;
						if (this.Input.Mode == MtsMechanicMode.Dynamic)
						{
							if (this.Stopped)
							{
								this.MachineTestCASSY.MechanicStartMeasurement(false);
							}
						}
						else
						{
							this.MachineTestCASSY.MechanicStartMeasurement(false);
						}
						break;

					// Any other state counts as pending.
					default:
						this.TimerPending = true;
						break;
				}
			}

			#endregion
		}

		private class Alpha7731900Mechanic : Box7731900.Alpha7731900
		{
			public Alpha7731900Mechanic(Box7731900 input)
				: base(input)
			{
				// The inherited ranges are replaced by three, and RangeIndex 1 picks the second
				// one added.
				this.Ranges.Clear();
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -700, 700, 500, 1, Units.RadianPerSecond2));
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -70, 70, 50, 1, Units.RadianPerSecond2));
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -7, 7, 5, 1, Units.RadianPerSecond2));
				this.RangeIndex = 1;
			}

			internal override void SetMeasuredValue()
			{
				// The device value is in degrees and is scaled by π/180 to the radian unit of the
				// ranges; for example, 180 becomes π ≈ 3.1416.
				this.MeasuredValue = this.MachineTestCASSY.MtsValues.AngularAcceleration * Math.PI / 180;
			}
		}

		#endregion
	}
}
