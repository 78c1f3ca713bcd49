/*
 * Pendulum-machine box for a machine-test device, offering pendulum voltage, current and slip
 * frequency, two temperatures, and the device's analog and digital inputs. Each quantity's
 * SetMeasuredValue copies one live reading from the device, and the raw temperature readings are
 * converted with fitted formulas. Three configurations add quantities in two steps, and the box
 * persists no attributes. The current quantity also carries the pendulum drive parameters, which
 * read and write the device directly with no local copy.
 */
using System;
using System.Collections.ObjectModel;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	internal class Box7731900Pendulum : Box7731900
	{
		#region properties

		/// <summary>
		/// The quantity fields are used only to build the configurations in the constructor.
		/// </summary>
		private CASSYQuantity quantityVoltage;

		private CASSYQuantity quantityCurrent;

		private CASSYQuantity quantitySlipFrequency;

		private CASSYQuantity quantityTempIgbt;

		private CASSYQuantity quantityTempPcb;

		private CASSYQuantity quantityAnalogIn;

		private CASSYQuantity quantityDigitalIn;

		/// <summary>
		/// Restricts the box to the MachineTest device type.
		/// </summary>
		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return CASSYIO.GetCASSYTypesCollection(new CASSYTypes[] { CASSYTypes.MachineTest });
			}
		}

		#endregion

		#region construction

		/// <summary>
		/// All quantities are created before the configurations that list them.
		/// </summary>
		public Box7731900Pendulum(CASSY cassy)
			: base(cassy, 0x10)
		{
			this.quantityVoltage = new UP7731900(this);
			this.quantityCurrent = new IP7731900(this);
			this.quantitySlipFrequency = new SlipP7731900(this);
			this.quantityTempIgbt = new TIgbt7731900(this);
			this.quantityTempPcb = new TPcb7731900(this);

			this.quantityAnalogIn = new UIn7731900(this);
			this.quantityDigitalIn = new DigIn7731900(this);

			// Each configuration extends the one before it: first three quantities, then the two
			// temperatures, then the analog and digital inputs.
			this.AddConfiguration(this.quantityVoltage, this.quantityCurrent, this.quantitySlipFrequency);
			this.AddConfiguration(this.quantityVoltage, this.quantityCurrent, this.quantitySlipFrequency, this.quantityTempIgbt, this.quantityTempPcb);
			this.AddConfiguration(this.quantityVoltage, this.quantityCurrent, this.quantitySlipFrequency, this.quantityTempIgbt, this.quantityTempPcb, this.quantityAnalogIn, this.quantityDigitalIn);
		}

		#endregion

		#region functions

		/// <summary>
		/// Empty and not calling the base, so the base class's translate-complete handling does not
		/// run for this box.
		/// </summary>
		internal override void OnTranslateComplete()
		{ }

		/// <summary>
		/// Empty and not calling the base, so no attribute, including the base class's own, is read
		/// for this box.
		/// </summary>
		internal override void ReadAttribute(System.Xml.XmlReader xml)
		{ }

		/// <summary>
		/// Likewise nothing is written, which keeps saving and loading symmetric.
		/// </summary>
		internal override void WriteAttributes(System.Xml.XmlWriter xml)
		{ }

		#endregion

		#region classes

		#region UP

		protected class UP7731900 : Box7731900.MtsBaseQuantity
		{
			#region properties

			public override string Symbol
			{
				// Same text as the symbol passed to the base constructor.
				get { return "U_P"; }
			}

			#endregion

			#region constructor

			public UP7731900(Box7731900 input)
				: base(input, Resources.QuantityPendulumVoltage, "U_P")
			{
				// A single range, in percent.
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0, 500, 100, 1, Units.Percent));
			}

			#endregion

			/// <summary>
			/// Copies the device's pendulum voltage reading unchanged.
			/// </summary>
			internal override void SetMeasuredValue()
			{
				this.MeasuredValue = this.MachineTestCASSY.PendulumVoltage;
			}
		}

		#endregion

		#region IP

		/// <summary>
		/// Every parameter property here goes straight to the device with no field behind it, so a
		/// read returns the device's current value, and nothing is saved with the box.
		/// </summary>
		protected class IP7731900 : Box7731900.MtsBaseQuantity, IMtsPendulumCurrent
		{
			#region properties

			public override string Symbol
			{
				get { return "I_P"; }
			}

			/// <summary>
			/// Live pendulum current; SetMeasuredValue reads the measured value through this
			/// property.
			/// </summary>
			public double MachineCurrent
			{
				get
				{
					return this.MachineTestCASSY.PendulumCurrent;
				}
			}

			public double CurrentNominal
			{
				get { return this.MachineTestCASSY.PendulumCurrentNominal; }
				set { this.MachineTestCASSY.PendulumCurrentNominal = value; }
			}

			public double CurrentLimit
			{
				get { return this.MachineTestCASSY.PendulumCurrentLimit; }
				set { this.MachineTestCASSY.PendulumCurrentLimit = value; }
			}

			public double MagnetisingCurrent
			{
				get { return this.MachineTestCASSY.PendulumMagnetisingCurrent; }
				set { this.MachineTestCASSY.PendulumMagnetisingCurrent = value; }
			}

			public int NumberPolePairs
			{
				get { return this.MachineTestCASSY.PendulumPolePairs; }
				set { this.MachineTestCASSY.PendulumPolePairs = value; }
			}

			public double StatorResistance
			{
				get { return this.MachineTestCASSY.PendulumStatorResistance; }
				set { this.MachineTestCASSY.PendulumStatorResistance = value; }
			}

			public double LoadCompensationFactor
			{
				get { return this.MachineTestCASSY.PendulumLoadCompensationFactor; }
				set { this.MachineTestCASSY.PendulumLoadCompensationFactor = value; }
			}

			public double SlipFrequencyMax
			{
				get { return this.MachineTestCASSY.PendulumSlipFrequencyMax; }
				set { this.MachineTestCASSY.PendulumSlipFrequencyMax = value; }
			}

			public double SlipFrequencyMin
			{
				get { return this.MachineTestCASSY.PendulumSlipFrequencyMin; }
				set { this.MachineTestCASSY.PendulumSlipFrequencyMin = value; }
			}

			public double RpmK_p
			{
				get { return this.MachineTestCASSY.PendulumRpmK_p; }
				set { this.MachineTestCASSY.PendulumRpmK_p = value; }
			}

			public double RpmT_N
			{
				get { return this.MachineTestCASSY.PendulumRpmT_N; }
				set { this.MachineTestCASSY.PendulumRpmT_N = value; }
			}

			public double OvercurrentK_p
			{
				get { return this.MachineTestCASSY.PendulumOvercurrentK_p; }
				set { this.MachineTestCASSY.PendulumOvercurrentK_p = value; }
			}

			public double OvercurrentT_N
			{
				get { return this.MachineTestCASSY.PendulumOvercurrentT_N; }
				set { this.MachineTestCASSY.PendulumOvercurrentT_N = value; }
			}

			public double TorqueK_p
			{
				get { return this.MachineTestCASSY.PendulumTorqueK_p; }
				set { this.MachineTestCASSY.PendulumTorqueK_p = value; }
			}

			public double TorqueT_N
			{
				get { return this.MachineTestCASSY.PendulumTorqueT_N; }
				set { this.MachineTestCASSY.PendulumTorqueT_N = value; }
			}

			public double FactorUf
			{
				get { return this.MachineTestCASSY.PendulumFactorUf; }
				set { this.MachineTestCASSY.PendulumFactorUf = value; }
			}

			public double VoltageStart
			{
				get { return this.MachineTestCASSY.PendulumVoltageStart; }
				set { this.MachineTestCASSY.PendulumVoltageStart = value; }
			}

			public double VoltageNominal
			{
				get { return this.MachineTestCASSY.PendulumVoltageNominal; }
				set { this.MachineTestCASSY.PendulumVoltageNominal = value; }
			}

			public double TorqueCorrectionPositive
			{
				get { return this.MachineTestCASSY.PendulumTorqueCorrectionPositive; }
				set { this.MachineTestCASSY.PendulumTorqueCorrectionPositive = value; }
			}

			public double TorqueCorrectionNegative
			{
				get { return this.MachineTestCASSY.PendulumTorqueCorrectionNegative; }
				set { this.MachineTestCASSY.PendulumTorqueCorrectionNegative = value; }
			}

			#endregion

			#region constructor

			/// <summary>
			/// Unlike the other quantities, this one requires the pendulum box as its input.
			/// </summary>
			public IP7731900(Box7731900Pendulum input)
				: base(input, Resources.QuantityPendulumCurrent, "I_P")
			{
				// A single range, in ampere.
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0, 10, 5, 2, Units.Ampere));
			}

			#endregion

			#region functions

			internal override void SetMeasuredValue()
			{
				this.MeasuredValue = this.MachineCurrent;
			}

			#endregion
		}

		#endregion

		#region SlipP

		protected class SlipP7731900 : Box7731900.MtsBaseQuantity
		{
			#region properties

			public override string Symbol
			{
				get { return "f_s"; }
			}

			#endregion

			#region constructor

			public SlipP7731900(Box7731900 input)
				: base(input, Resources.QuantitySlipFrequency, "f_s")
			{
				// A single range, in per-second units.
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, -100, 100, 50, 2, Units.PerSecond));
			}

			#endregion

			#region functions

			internal override void SetMeasuredValue()
			{
				// Copies the device's slip frequency reading unchanged.
				this.MeasuredValue = this.MachineTestCASSY.PendulumSlipFrequency;
			}

			#endregion
		}

		#endregion

		#region TIgbt

		/// <summary>
		/// No Symbol override here, unlike the voltage, current and slip quantities.
		/// </summary>
		protected class TIgbt7731900 : Box7731900.MtsBaseQuantity
		{
			#region constructor

			public TIgbt7731900(Box7731900 input)
				: base(input, Resources.QuantityTemperature, "&J_IGBT")
			{
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 100, 50, 1, Units.DegreeCelsius));
			}

			#endregion

			#region functions

			internal override void SetMeasuredValue()
			{
				// Linear conversion of the raw reading: 1000 gives 1000 × 0.0495 − 24.7 = 24.8 °C.
				this.MeasuredValue = this.MachineTestCASSY.TempIgbt * 0.0495 - 24.7; // quick and dirty approximation
			}

			#endregion
		}

		#endregion

		#region TPcb

		protected class TPcb7731900 : Box7731900.MtsBaseQuantity
		{
			#region constructor

			public TPcb7731900(Box7731900 input)
				: base(input, Resources.QuantityTemperature, "&J_PCB")
			{
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 100, 50, 1, Units.DegreeCelsius));
			}

			#endregion

			#region functions

			internal override void SetMeasuredValue()
			{
				// quick and dirty approximation 
				double value = this.MachineTestCASSY.TempPcb;
				// Fifth-degree polynomial in the raw reading: 0 gives −50.95 °C, and 1000 gives
				// 2.241 − 21.3 + 76.72 − 128.9 + 123.2 − 50.95 ≈ 1.01 °C.
				this.MeasuredValue = 2.241e-15 * Math.Pow(value, 5) - 2.13e-11 * Math.Pow(value, 4)
					+ 7.672e-8 * Math.Pow(value, 3) - 1.289e-4 * Math.Pow(value, 2)
					+ 1.232e-1 * value - 5.095e1;
			}

			#endregion
		}

		#endregion

		#region UIn

		protected class UIn7731900 : Box7731900.MtsBaseQuantity
		{
			#region constructor

			public UIn7731900(Box7731900 input)
				: base(input, Resources.QuantityVoltage, "U_In")
			{
				// A single range, in volts.
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 10, 5, 2, Units.Volt));
			}

			#endregion

			#region functions

			internal override void SetMeasuredValue()
			{
				// Copies the device's analog input reading unchanged.
				this.MeasuredValue = this.MachineTestCASSY.AnalogIn;
			}

			#endregion
		}

		#endregion

		#region Device digital input quantity

		protected class DigIn7731900 : Box7731900.MtsBaseQuantity
		{
			public DigIn7731900(Box7731900 input)
				: base(input, Resources.QuantityLevel, "D_In")
			{
				// A single range with no unit, since the value is always 0 or 1.
				this.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1, 1, 0, Units.None));
			}

			internal override void SetMeasuredValue()
			{
				// The device's boolean input becomes 1 when true and 0 when false.
				this.MeasuredValue = this.MachineTestCASSY.DigitalIn ? 1 : 0;
			}
		}

		#endregion

		#endregion
	}
}
