/*
 * Generator-control mode of the machine-test box. The frequency, voltage and reactive-power
 * setpoints with their Kp, Tn and droop values, the power setpoint, the synchro flag and the motor
 * permission each live in a private field. ReadAttribute and WriteAttributes persist those fields
 * to XML without touching the device. A property setter writes the field and then the device, and
 * InitInputRange switches the device to GeneratorControl and replays every field through those
 * setters. Selecting the speed quantity triggers that replay, and a motor change resets the
 * frequency setpoint to the motor's nominal frequency.
 */
namespace WELVAVEX.Api.IOs
{
	internal class Box7731900GeneratorControl : Box7731900, IMtsGeneratorControl
	{
		#region properties

		/// <summary>
		/// Not cached: it is read from the machine each time and is not persisted to XML.
		/// </summary>
		public bool Kilowatt
		{
			get { return this.Machine.Kilowatt; }
		}

		private double frequency;

		public double FrequencySetpoint
		{
			get { return this.frequency; }
			// The field is assigned before the device setter runs, so the cached value changes
			// even if the device write throws; every setter below follows the same pattern.
			set { this.MachineTestCASSY.GeneratorControlFrequencySetpoint = this.frequency = value; }
		}

		private double freqKp;

		public double FrequencyKp
		{
			get { return this.freqKp; }
			set { this.MachineTestCASSY.GeneratorControlFrequencyKp = this.freqKp = value; }
		}

		private double freqTn;

		public double FrequencyTn
		{
			get { return this.freqTn; }
			set { this.MachineTestCASSY.GeneratorControlFrequencyTn = this.freqTn = value; }
		}

		private double freqDroop;

		public double FrequencyDroop
		{
			get { return this.freqDroop; }
			set { this.MachineTestCASSY.GeneratorControlFrequencyDroop = this.freqDroop = value; }
		}

		private double voltage;

		public double VoltageSetpoint
		{
			get { return this.voltage; }
			set { this.MachineTestCASSY.GeneratorControlVoltageSetpoint = this.voltage = value; }
		}

		private double voltageKp;

		public double VoltageKp
		{
			get { return this.voltageKp; }
			set { this.MachineTestCASSY.GeneratorControlVoltageKp = this.voltageKp = value; }
		}

		private double voltageTn;

		public double VoltageTn
		{
			get { return this.voltageTn; }
			set { this.MachineTestCASSY.GeneratorControlVoltageTn = this.voltageTn = value; }
		}

		private double voltageDroop;

		public double VoltageDroop
		{
			get { return this.voltageDroop; }
			set { this.MachineTestCASSY.GeneratorControlVoltageDroop = this.voltageDroop = value; }
		}

		private double power;

		public double PowerSetpoint
		{
			get { return this.power; }
			set { this.MachineTestCASSY.GeneratorControlPowerSetpoint = this.power = value; }
		}

		private bool switchOnSynchro;

		public bool SwitchOnSynchro
		{
			get { return this.switchOnSynchro; }
			set { this.MachineTestCASSY.GeneratorControlSwitchOnSynchro = this.switchOnSynchro = value; }
		}

		private double reactive;

		public double ReactivePowerSetpoint
		{
			get { return this.reactive; }
			set { this.MachineTestCASSY.GeneratorControlReactivePowerSetpoint = this.reactive = value; }
		}

		private double reactiveKp;

		public double ReactivePowerKp
		{
			get { return this.reactiveKp; }
			set { this.MachineTestCASSY.GeneratorControlReactivePowerKp = this.reactiveKp = value; }
		}

		private double reactiveTn;

		public double ReactivePowerTn
		{
			get { return this.reactiveTn; }
			set { this.MachineTestCASSY.GeneratorControlReactivePowerTn = this.reactiveTn = value; }
		}

		private double reactiveDroop;

		public double ReactivePowerDroop
		{
			get { return this.reactiveDroop; }
			set { this.MachineTestCASSY.GeneratorControlReactivePowerDroop = this.reactiveDroop = value; }
		}

		private bool motorAllowed;

		public bool MotorAllowed
		{
			// True only if the stored flag is set and the machine is not DC; on a DC machine this
			// reads false even when the flag is true.
			get { return this.motorAllowed && MotorCanBeAllowed; }
			// The flag is stored as given, and torque protection is the inverse of the effective
			// permission: flag true on a non-DC machine clears protection, while flag true on a DC
			// machine, or flag false, sets it.
			set { this.MachineTestCASSY.MachineTorqueProtection = !((this.motorAllowed = value) && this.MotorCanBeAllowed); }
		}

		public bool MotorCanBeAllowed
		{
			get { return !this.Machine.DCMachine; }
		}

		#endregion

		#region constructor

		/// <summary>
		/// Only the speed quantity is a local subclass, and it is what links quantity selection to
		/// device initialisation.
		/// </summary>
		public Box7731900GeneratorControl(CASSY cassy)
			: base(cassy, 0x0E)
		{
			this.QuantityMotorSpeed = new NM7731900GeneratorControl(this);
			this.QuantityMotorTorque = new Box7731900.TM7731900(this, false);
			this.QuantityAlpha = new Box7731900.Alpha7731900(this);
			this.QuantityMotorVoltage = new Box7731900.UM7731900(this);
			this.QuantityMotorCurrent = new Box7731900.IM7731900(this);
			this.QuantityPhi = new Box7731900.PhiUI7731900(this);
			this.QuantityGridFrequency = new Box7731900.F7731900(this);
			this.QuantityExcitationVoltage = new Box7731900.UExc77312900(this);
			this.QuantityExcitationCurrent = new Box7731900.IExc77312900(this);
			this.QuantityPowerMech = new Box7731900.PMec7731900(this);
			this.QuantityPowerElec = new Box7731900.PEl7731900(this);
			this.QuantityPowerApparent = new Box7731900.PApparent7731900(this);
			this.QuantityPowerReactive = new Box7731900.PReactive7731900(this);
			this.QuantityExcitationPower = new Box7731900.PExc7731900(this);
			this.QuantityEfficiency = new Box7731900.Eta7731900(this, true);
			this.CreateConfigurations(Box7731900.QuantityMasksWithoutSlip);

			this.frequency = 50; // Default motor frequency for the case openend in GeneratorControl mode with no motor selected in MachineDialog
			this.voltage = 230; // Default voltage
			this.power = 0; // Default power

			// These defaults stay in the fields only; the device receives them when InitInputRange
			// replays them or a setter is used.
			this.freqKp = 0.5;
			this.freqTn = 10;
			this.freqDroop = 0.0;

			this.voltageKp = 0.5;
			this.voltageTn = 50;
			this.voltageDroop = 0.0;

			this.switchOnSynchro = false;

			this.reactive = 0.0;

			this.reactiveKp = 0.1;
			this.reactiveTn = 100;
			this.reactiveDroop = 0.0;

		}

		#endregion

		#region functions

		internal override void OnMotorChanged(MtsMotorType motor, bool initQuantities)
		{
			// Base handling runs first; then the motor's nominal frequency becomes the cached
			// setpoint.
			base.OnMotorChanged(motor, initQuantities);

			this.frequency = motor.NominalFrequency;
			// It is sent to the device only while at least one quantity is selected; otherwise it
			// waits for the next InitInputRange. A CASSYException from the write is ignored, and
			// the field keeps the new value.
			if (this.SelectedQuantities.Count > 0)
			{
				try { this.FrequencySetpoint = this.frequency; }
				catch (CASSYException) { }
			}
		}

		internal override void ReadAttribute(System.Xml.XmlReader xml)
		{
			base.ReadAttribute(xml);
			// Called once per attribute. Unknown names fall through, and only fields are set, so
			// nothing reaches the device until InitInputRange; malformed content throws from the
			// reader's ReadContentAs call.
			switch (xml.Name)
			{
				case "frequency": this.frequency = xml.ReadContentAsDouble(); break;
				case "freqKp": this.freqKp = xml.ReadContentAsDouble(); break;
				case "freqTn": this.freqTn = xml.ReadContentAsDouble(); break;
				case "freqDroop": this.freqDroop = xml.ReadContentAsDouble(); break;

				case "voltage": this.voltage = xml.ReadContentAsDouble(); break;
				case "voltageKp": this.voltageKp = xml.ReadContentAsDouble(); break;
				case "voltageTn": this.voltageTn = xml.ReadContentAsDouble(); break;
				case "voltageDroop": this.voltageDroop = xml.ReadContentAsDouble(); break;

				case "power": this.power = xml.ReadContentAsDouble(); break;
				case "switchsynchro": this.switchOnSynchro = xml.ReadContentAsBoolean(); break;
				case "reactive": this.reactive = xml.ReadContentAsDouble(); break;
				case "reactiveKp": this.reactiveKp = xml.ReadContentAsDouble(); break;
				case "reactiveTn": this.reactiveTn = xml.ReadContentAsDouble(); break;
				case "reactiveDroop": this.reactiveDroop = xml.ReadContentAsDouble(); break;
				case "motorallowed": this.motorAllowed = xml.ReadContentAsBoolean(); break;
			}
		}

		internal override void WriteAttributes(System.Xml.XmlWriter xml)
		{
			base.WriteAttributes(xml);
			// XmlConvert writes culture-invariant text that ReadContentAsDouble and
			// ReadContentAsBoolean parse back; each attribute name must match a case in
			// ReadAttribute.
			xml.WriteAttributeString("frequency", System.Xml.XmlConvert.ToString(this.frequency));
			xml.WriteAttributeString("freqKp", System.Xml.XmlConvert.ToString(this.freqKp));
			xml.WriteAttributeString("freqTn", System.Xml.XmlConvert.ToString(this.freqTn));
			xml.WriteAttributeString("freqDroop", System.Xml.XmlConvert.ToString(this.freqDroop));

			xml.WriteAttributeString("voltage", System.Xml.XmlConvert.ToString(this.voltage));
			xml.WriteAttributeString("voltageKp", System.Xml.XmlConvert.ToString(this.voltageKp));
			xml.WriteAttributeString("voltageTn", System.Xml.XmlConvert.ToString(this.voltageTn));
			xml.WriteAttributeString("voltageDroop", System.Xml.XmlConvert.ToString(this.voltageDroop));

			xml.WriteAttributeString("power", System.Xml.XmlConvert.ToString(this.power));
			xml.WriteAttributeString("switchsynchro", System.Xml.XmlConvert.ToString(this.switchOnSynchro));
			xml.WriteAttributeString("reactive", System.Xml.XmlConvert.ToString(this.reactive));
			xml.WriteAttributeString("reactiveKp", System.Xml.XmlConvert.ToString(this.reactiveKp));
			xml.WriteAttributeString("reactiveTn", System.Xml.XmlConvert.ToString(this.reactiveTn));
			xml.WriteAttributeString("reactiveDroop", System.Xml.XmlConvert.ToString(this.reactiveDroop));
			xml.WriteAttributeString("motorallowed", System.Xml.XmlConvert.ToString(this.motorAllowed));
		}

		internal override void InitInputRange()
		{
			base.InitInputRange();

			// A CASSYException stops the replay at the failing write; later values are not sent
			// but stay cached.
			try
			{
				// The function is switched before any parameter is written, so the replayed values
				// follow the mode change.
				this.MachineTestCASSY.Function = MtsFunction.GeneratorControl;

				this.FrequencySetpoint = this.frequency;
				this.FrequencyKp = this.freqKp;
				this.FrequencyTn = this.freqTn;
				this.FrequencyDroop = this.freqDroop;

				this.VoltageSetpoint = this.voltage;
				this.VoltageKp = this.voltageKp;
				this.VoltageTn = this.voltageTn;
				this.VoltageDroop = this.voltageDroop;

				this.PowerSetpoint = this.power;
				this.SwitchOnSynchro = this.switchOnSynchro;
				this.ReactivePowerSetpoint = this.reactive;
				this.ReactivePowerKp = this.reactiveKp;
				this.ReactivePowerTn = this.reactiveTn;
				this.ReactivePowerDroop = this.reactiveDroop;
				// Written last, this also sets the device's torque protection from the flag and
				// the machine type.
				this.MotorAllowed = this.motorAllowed;
			}
			catch (CASSYException) { }
		}

		#endregion

		#region classes

		/// <summary>
		/// Speed quantity whose InitRange does no range setup of its own. When selected, it
		/// reinitialises the whole box, which sends the mode and all generator-control values to
		/// the device.
		/// </summary>
		private class NM7731900GeneratorControl : Box7731900.NM7731900
		{
			public NM7731900GeneratorControl(Box7731900 input)
				: base(input)
			{ }

			internal override void InitRange()
			{
				if (this.Selected)
				{
					this.Input.InitInputRange();
				}
			}
		}

		#endregion
	}
}
