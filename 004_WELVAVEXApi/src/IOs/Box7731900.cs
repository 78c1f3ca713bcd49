using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Xml;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Base of the inputs of the machine test unit (motor test, generator test, load simulation,
	/// generator control, mechanic, pendulum). The quantities take their values from the value block
	/// of the unit, and all inputs of one unit share one machine description.
	/// </summary>
	internal abstract partial class Box7731900 : CASSYIO, IMtsIO
	{
		#region masks

		// One bit per quantity, in the order of Quantities.
		internal const int MechanicalLayer = 0x0203;	// speed, torque, mechanical power
		internal const int AlphaLayer = 0x0004;			// angular acceleration
		internal const int ElectricalLayer = 0x9C78;	// U, I, phi, f, P_el, S, Q, efficiency
		internal const int DCLayer = 0x8418;			// the part of ElectricalLayer a DC machine has: U, I, P_el, efficiency
		internal const int ExcitationLayer = 0x2180;	// U_E, I_E, P_E
		internal const int SlipLayer = 0x4000;

		internal static readonly int[] QuantityMasks = Masks(AlphaLayer, DCLayer, ElectricalLayer, ExcitationLayer, SlipLayer);
		internal static readonly int[] QuantityMasksWithoutSlip = Masks(AlphaLayer, DCLayer, ElectricalLayer, ExcitationLayer);
		internal static readonly int[] QuantityMasksWithoutAlphaAndSlip = Masks(DCLayer, ElectricalLayer, ExcitationLayer);
		internal static readonly int[] QuantityMaskWithoutAlpha = Masks(DCLayer, ElectricalLayer, ExcitationLayer, SlipLayer);

		#endregion

		#region properties

		public CASSYQuantity QuantityMotorSpeed { get; protected set; }
		public CASSYQuantity QuantityMotorTorque { get; protected set; }
		public CASSYQuantity QuantityAlpha { get; protected set; }
		public CASSYQuantity QuantityMotorVoltage { get; protected set; }
		public CASSYQuantity QuantityMotorCurrent { get; protected set; }
		public CASSYQuantity QuantityPhi { get; protected set; }
		public CASSYQuantity QuantityGridFrequency { get; protected set; }
		public CASSYQuantity QuantityExcitationVoltage { get; protected set; }
		public CASSYQuantity QuantityExcitationCurrent { get; protected set; }
		public CASSYQuantity QuantityPowerMech { get; protected set; }
		public CASSYQuantity QuantityPowerElec { get; protected set; }
		public CASSYQuantity QuantityPowerApparent { get; protected set; }
		public CASSYQuantity QuantityPowerReactive { get; protected set; }
		public CASSYQuantity QuantityExcitationPower { get; protected set; }
		public CASSYQuantity QuantitySlip { get; protected set; }
		public CASSYQuantity QuantityEfficiency { get; protected set; }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get { return GetCASSYTypesCollection(CASSYTypes.MachineTest); }
		}

		public MachineTestCASSY MachineTestCASSY
		{
			get { return CASSY as MachineTestCASSY; }
		}

		public IMtsMachine Machine
		{
			get { return SharedMachine; }
		}

		/// <summary>
		/// Derived from the status of the last value block; states without a fault give None.
		/// </summary>
		public MtsError MtsError
		{
			get
			{
				switch (MachineTestCASSY.MtsValues.Status)
				{
					case MtsStatus.WaitingClearance:
					case MtsStatus.NoDigin3: return MtsError.NoClearance;
					case MtsStatus.IErr: return MtsError.IErr;
					case MtsStatus.NoCover: return MtsError.NoCover;
					case MtsStatus.TempDut: return MtsError.OverTemperatureDut;
					case MtsStatus.TMov: return MtsError.OverTemperatureDy;
					case MtsStatus.TRov: return MtsError.OverTemperatureR;
					case MtsStatus.TorqueProtection: return MtsError.TorqueProtection;
					default: return MtsError.None;
				}
			}
		}

		/// <summary>
		/// One machine per unit, so a motor chosen on one input applies to all inputs of the unit.
		/// </summary>
		private MtsMachine SharedMachine
		{
			get { return machines.GetValue(CASSY, cassy => new MtsMachine(this)); }
		}

		/// <summary>
		/// The 16 quantities in the bit order of the masks; quantities an input lacks are null.
		/// </summary>
		private CASSYQuantity[] Quantities
		{
			get
			{
				return new[] { QuantityMotorSpeed, QuantityMotorTorque, QuantityAlpha, QuantityMotorVoltage, QuantityMotorCurrent,
					QuantityPhi, QuantityGridFrequency, QuantityExcitationVoltage, QuantityExcitationCurrent, QuantityPowerMech,
					QuantityPowerElec, QuantityPowerApparent, QuantityPowerReactive, QuantityExcitationPower, QuantitySlip, QuantityEfficiency };
			}
		}

		/// <summary>
		/// The inputs in any CASSYIOs, whether or not their unit belongs to a CASSYs.
		/// </summary>
		internal static ReadOnlyCollection<Box7731900> Inputs
		{
			get { return inputs.AsReadOnly(); }
		}

		private static readonly List<Box7731900> inputs = new List<Box7731900>();

		private static readonly ConditionalWeakTable<CASSY, MtsMachine> machines = new ConditionalWeakTable<CASSY, MtsMachine>();

		#endregion

		#region constructor

		protected Box7731900(CASSY cassy, int ab)
			: base(cassy, ab, 0)
		{
		}

		#endregion

		#region functions

		/// <summary>
		/// Sends the settings of the input to the unit; the inputs send their function and values.
		/// </summary>
		internal virtual void InitInputRange()
		{
		}

		/// <summary>
		/// Shows the quantities the motor has (its layer mask) and hides and unselects the others. A
		/// motor chosen anew (initQuantities) also sets the ranges of its table row and the filter
		/// and delta of the machine voltage; a motor restored from a file keeps the saved ranges.
		/// </summary>
		internal virtual void OnMotorChanged(MtsMotorType motor, bool initQuantities)
		{
			TM7731900 torque = QuantityMotorTorque as TM7731900;
			int[] ranges = { motor.RangeRpm, (torque != null && torque.Mechanic) ? -1 : motor.RangeTorque, -1, motor.RangeVoltage, motor.RangeCurrent,
				-1, -1, motor.RangeExcitationVoltage, motor.RangeExcitationCurrent, motor.RangePowerMech,
				motor.RangePowerElec, motor.RangePowerApparent, motor.RangePowerReactive, motor.RangeExcitationPower, -1, -1 };
			CASSYQuantity[] quantities = Quantities;
			for (int i = 0; i < quantities.Length; i++)
			{
				CASSYQuantity quantity = quantities[i];
				if (quantity == null)
					continue;
				quantity.Visible = (motor.LayerMask & (1 << i)) != 0;
				if (!quantity.Visible)
					quantity.Selected = false;
				if (initQuantities && ranges[i] >= 0 && ranges[i] < quantity.Ranges.Count)
					quantity.RangeIndex = ranges[i];
			}
			if (initQuantities)
			{
				try
				{
					MachineTestCASSY.MachineVoltageFilter = motor.Filter;
					// A delta winding shifts the line voltage by 30 degrees against the phase current.
					MachineTestCASSY.MachineVoltageDelta = motor.Delta ? 30 : 0;
				}
				catch (CASSYException) { }
			}
		}

		/// <summary>
		/// Each mask gives one configuration: the quantities whose bits are set, leaving out those
		/// the input lacks.
		/// </summary>
		protected void CreateConfigurations(int[] masks)
		{
			CASSYQuantity[] quantities = Quantities;
			foreach (int mask in masks)
			{
				List<CASSYQuantity> configuration = new List<CASSYQuantity>();
				for (int i = 0; i < quantities.Length; i++)
				{
					if ((mask & (1 << i)) != 0 && quantities[i] != null)
						configuration.Add(quantities[i]);
				}
				AddConfiguration(configuration.ToArray());
			}
		}

		/// <summary>
		/// Every configuration holds the mechanical quantities, together with each combination of the
		/// given layers; the DC layer lies within the electrical one, so combinations repeat.
		/// </summary>
		private static int[] Masks(params int[] layers)
		{
			List<int> masks = new List<int>();
			for (int n = 0; n < 1 << layers.Length; n++)
			{
				int mask = MechanicalLayer;
				for (int i = 0; i < layers.Length; i++)
				{
					if ((n & (1 << i)) != 0)
						mask |= layers[i];
				}
				if (!masks.Contains(mask))
					masks.Add(mask);
			}
			return masks.ToArray();
		}

		/// <summary>
		/// The machine is stored with the attributes of every input, "machine" first.
		/// </summary>
		internal override void ReadAttribute(XmlReader xml)
		{
			SharedMachine.ReadAttribute(xml);
		}

		internal override void WriteAttributes(XmlWriter xml)
		{
			SharedMachine.WriteAttributes(xml);
		}

		internal override void OnAddedToCASSYIOs(bool translating)
		{
			inputs.Add(this);
		}

		internal override void OnRemovedFromCASSYIOs(bool translating)
		{
			inputs.Remove(this);
		}

		/// <summary>
		/// Runs after every scan: selects the motor stored in the unit once it answers, and passes a
		/// motor restored from a file to all inputs.
		/// </summary>
		internal override void OnTranslateComplete()
		{
			SharedMachine.Init();
		}

		private static void AddRanges(CASSYQuantity quantity, string unit, int dec, bool signed, params double[] maxima)
		{
			// From the widest to the narrowest range, as auto-ranging expects.
			foreach (double max in maxima)
				quantity.Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, signed ? -max : 0, max, max / 2, dec, unit));
		}

		private static double MechanicalPower(MtsValues values)
		{
			// P = 2 pi n M / 60, with n in 1/min.
			return values.Rpm * values.Torque * Math.PI / 30;
		}

		private double ApparentPower(MtsValues values)
		{
			// Line values of a three-phase machine give S = sqrt(3) U I.
			return values.Voltage * values.Current * (Machine.Phases == 3 ? Math.Sqrt(3) : 1);
		}

		#endregion

		#region quantities

		/// <summary>
		/// Quantity of a machine test input that takes its value from the value block of the unit.
		/// </summary>
		internal abstract class MtsBaseQuantity : CASSYQuantity<Box7731900>
		{
			protected MtsBaseQuantity(Box7731900 input, string name, string symbol)
				: base(input, name, symbol)
			{
			}

			internal MachineTestCASSY MachineTestCASSY
			{
				get { return Input.MachineTestCASSY; }
			}

			internal override void SetMeasuredValue()
			{
				MeasuredValue = GetValue(MachineTestCASSY.MtsValues);
			}

			protected virtual double GetValue(MtsValues values)
			{
				return double.NaN;
			}
		}

		/// <summary>
		/// Speed. It belongs to every configuration of an input, so it reads the value block of the
		/// unit, from which the other quantities of the input then take their values.
		/// </summary>
		internal class NM7731900<T> : CASSYQuantity<T> where T : Box7731900
		{
			public NM7731900(T input)
				: base(input, Resources.QuantitySpeed, "n")
			{
				AddRanges(this, Units.PerMinute, 0, true, 6000, 3000, 1500);
			}

			internal MachineTestCASSY MachineTestCASSY
			{
				get { return Input.MachineTestCASSY; }
			}

			internal override void SetMeasuredValue()
			{
				try
				{
					MachineTestCASSY.ReadMtsValues();
					MeasuredValue = MachineTestCASSY.MtsValues.Rpm;
				}
				catch (CASSYException)
				{
					MeasuredValue = double.NaN;
				}
			}
		}

		internal class NM7731900 : NM7731900<Box7731900>
		{
			public NM7731900(Box7731900 input)
				: base(input)
			{
			}
		}

		/// <summary>
		/// Torque. In the mechanic function it keeps its ranges when the motor changes.
		/// </summary>
		internal class TM7731900 : MtsBaseQuantity
		{
			internal readonly bool Mechanic;

			public TM7731900(Box7731900 input, bool mechanic)
				: base(input, Resources.QuantityTorque, "M")
			{
				Mechanic = mechanic;
				AddRanges(this, Units.Newton + Units.Meter, 2, true, 30, 10, 3, 1);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.Torque;
			}
		}

		internal class Alpha7731900 : MtsBaseQuantity
		{
			public Alpha7731900(Box7731900 input)
				: base(input, Resources.QuantityAngularAcceleration, "&a")
			{
				AddRanges(this, Units.RadianPerSecond2, 0, true, 1000);
			}

			protected override double GetValue(MtsValues values)
			{
				// The unit reports degrees per second squared.
				return values.AngularAcceleration * Math.PI / 180;
			}
		}

		internal class UM7731900 : MtsBaseQuantity
		{
			public UM7731900(Box7731900 input)
				: base(input, Resources.QuantityMachineVoltage, "U")
			{
				AddRanges(this, Units.Volt, 1, false, 1000, 300, 100, 30);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.Voltage;
			}
		}

		internal class IM7731900 : MtsBaseQuantity
		{
			public IM7731900(Box7731900 input)
				: base(input, Resources.QuantityMachineCurrent, "I")
			{
				AddRanges(this, Units.Ampere, 2, false, 30, 10, 3, 1);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.Current;
			}
		}

		internal class PhiUI7731900 : MtsBaseQuantity
		{
			public PhiUI7731900(Box7731900 input)
				: base(input, Resources.QuantityPhaseShift, "&j")
			{
				AddRanges(this, Units.Degree, 1, true, 180);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.Phi;
			}
		}

		internal class F7731900 : MtsBaseQuantity
		{
			public F7731900(Box7731900 input)
				: base(input, Resources.QuantityGridFrequency, "f")
			{
				AddRanges(this, Units.Hertz, 2, false, 100);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.Frequency;
			}
		}

		internal class UExc77312900 : MtsBaseQuantity
		{
			public UExc77312900(Box7731900 input)
				: base(input, Resources.QuantityExcitationVoltage, "U_E")
			{
				AddRanges(this, Units.Volt, 1, false, 300, 100, 30);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.ExcVoltage;
			}
		}

		internal class IExc77312900 : MtsBaseQuantity
		{
			public IExc77312900(Box7731900 input)
				: base(input, Resources.QuantityExcitationCurrent, "I_E")
			{
				AddRanges(this, Units.Ampere, 3, false, 3, 1, 0.3);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.ExcCurrent;
			}
		}

		internal class PMec7731900 : MtsBaseQuantity
		{
			public PMec7731900(Box7731900 input)
				: base(input, Resources.QuantityMechanicalPower, "P_mech")
			{
				AddRanges(this, Units.Watt, 0, true, 10000, 3000, 1000, 300);
			}

			protected override double GetValue(MtsValues values)
			{
				return MechanicalPower(values);
			}
		}

		internal class PEl7731900 : MtsBaseQuantity
		{
			public PEl7731900(Box7731900 input)
				: base(input, Resources.QuantityElectricalPower, "P_el")
			{
				AddRanges(this, Units.Watt, 0, true, 10000, 3000, 1000, 300);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.Power;
			}
		}

		internal class PApparent7731900 : MtsBaseQuantity
		{
			public PApparent7731900(Box7731900 input)
				: base(input, Resources.QuantityApparentPower, "S")
			{
				AddRanges(this, Units.Volt + Units.Ampere, 0, false, 10000, 3000, 1000, 300);
			}

			protected override double GetValue(MtsValues values)
			{
				return Input.ApparentPower(values);
			}
		}

		internal class PReactive7731900 : MtsBaseQuantity
		{
			public PReactive7731900(Box7731900 input)
				: base(input, Resources.QuantityReactivePower, "Q")
			{
				AddRanges(this, Units.Volt + Units.Ampere + "r", 0, true, 10000, 3000, 1000, 300);
			}

			protected override double GetValue(MtsValues values)
			{
				// Q = S sin(phi), phi in degrees.
				return Input.ApparentPower(values) * Math.Sin(values.Phi * Math.PI / 180);
			}
		}

		internal class PExc7731900 : MtsBaseQuantity
		{
			public PExc7731900(Box7731900 input)
				: base(input, Resources.QuantityExcitationPower, "P_E")
			{
				AddRanges(this, Units.Watt, 0, false, 1000, 300, 100);
			}

			protected override double GetValue(MtsValues values)
			{
				return values.ExcPower;
			}
		}

		internal class Slip7731900 : MtsBaseQuantity
		{
			public Slip7731900(Box7731900 input)
				: base(input, Resources.QuantitySlip, "s")
			{
				AddRanges(this, Units.Percent, 1, true, 100, 10);
			}

			protected override double GetValue(MtsValues values)
			{
				// Synchronous speed n_s = 60 f / p in 1/min; slip = (n_s - n) / n_s.
				double synchronous = 60 * values.Frequency / Input.Machine.PolePairs;
				if (Input.Machine.PolePairs <= 0 || synchronous == 0)
					return double.NaN;
				return 100 * (synchronous - values.Rpm) / synchronous;
			}
		}

		/// <summary>
		/// Efficiency, output over input power. A motor turns electrical into mechanical power, a
		/// generator the reverse; the excitation power counts as input.
		/// </summary>
		internal class Eta7731900 : MtsBaseQuantity
		{
			private readonly bool generator;

			public Eta7731900(Box7731900 input, bool generator)
				: base(input, Resources.QuantityEfficiency, "&h")
			{
				this.generator = generator;
				AddRanges(this, Units.Percent, 1, false, 100);
			}

			protected override double GetValue(MtsValues values)
			{
				double mechanical = Math.Abs(MechanicalPower(values));
				double electrical = Math.Abs(values.Power);
				double input = (generator ? mechanical : electrical) + values.ExcPower;
				if (input == 0)
					return double.NaN;
				return 100 * (generator ? electrical : mechanical) / input;
			}
		}

		#endregion
	}
}
