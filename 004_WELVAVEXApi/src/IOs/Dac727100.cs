using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// One of the analog outputs U to X (AB 5 to 8) of the power analyser with DAC. Output xy = AB - 5
	/// gives a signal of input xy (A to D), alone or with input xy ^ 1, or the voltage of its formula.
	/// </summary>
	public class Dac727100 : CASSYIO
	{
		public CASSYQuantity QuantityU { get; private set; }

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return GetCASSYTypesCollection(CASSYTypes.PowerAnalyser);
			}
		}

		public Dac727100(CASSY cassy, int ab)
			: base(cassy, ab, 0)
		{
			QuantityU = new UDac727100(this);
			AddConfiguration(QuantityU);
		}

		internal class UDac727100 : CASSYFormulaQuantity, IDacMode, IPersistent
		{
			/// <summary>
			/// DacOutputGain to the DacGain code the unit takes.
			/// </summary>
			private static readonly DacGain[] gains = { DacGain.Gain1, DacGain.Gain10, DacGain.Gain100 };

			private DacInput dacInput = DacInput.None;
			private DacOutputGain dacOutputGain = DacOutputGain.Gain1;

			public UDac727100(CASSYIO output)
				: base(output, Properties.Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyserDac10V, 1.0, -10.0, 10.0, 5.0, 3, Units.Volt));
				Parser.Formula = "0";
				Parser.Value = 0.0;
			}

			public override string Symbol
			{
				get { return "U_" + "UVWX"[Xy]; }
			}

			public CASSYQuantity U { get { return Signal(Xy, true); } }
			public CASSYQuantity I { get { return Signal(Xy, false); } }
			public CASSYQuantity P { get { return Box727100.GetInput(CASSY, Xy)?.QuantityP; } }
			public CASSYQuantity U2 { get { return Signal(Xy ^ 1, true); } }
			public CASSYQuantity I2 { get { return Signal(Xy ^ 1, false); } }

			public DacInput DacInput { get { return dacInput; } }
			public DacOutputGain DacOutputGain { get { return dacOutputGain; } }

			/// <summary>
			/// Volts per unit of the signal at gain 1: 32000 counts of its range give 10 V.
			/// </summary>
			public double Gain1
			{
				get
				{
					switch (dacInput)
					{
						case DacInput.U:
						case DacInput.UplusU:
						case DacInput.UminusU:
							return 10 / FullScale(U);
						case DacInput.I:
						case DacInput.IplusI:
						case DacInput.IminusI:
							return 10 / FullScale(I);
						case DacInput.P:
							return 10 / (FullScale(U) * FullScale(I));
						case DacInput.UU:
							return 10 / (FullScale(U) * FullScale(U2));
						case DacInput.II:
							return 10 / (FullScale(I) * FullScale(I2));
						default:
							return 1;
					}
				}
			}

			private int Xy
			{
				get { return Input.AB - 5; }
			}

			public void SetDacMode(DacInput dacInput, DacOutputGain dacOutputGain)
			{
				this.dacInput = dacInput;
				this.dacOutputGain = dacOutputGain;
				CASSY.OnConfigChanged();
				if (Selected)
					SendDacMode(dacInput, gains[(int)dacOutputGain]);
			}

			internal override void InitRange()
			{
				base.InitRange();
				if (Selected)
					SendDacMode(dacInput, gains[(int)dacOutputGain]);
			}

			internal override void ExitRange()
			{
				// An output no longer used is switched off, as after connecting.
				if (Selected)
					SendDacMode(DacInput.None, DacGain.Off);
				base.ExitRange();
			}

			/// <summary>
			/// Without an input signal the output gives the value of its formula, within ±10 V.
			/// </summary>
			internal override void SetMeasuredValue()
			{
				double value = dacInput == DacInput.None ? Parser.Value : double.NaN;
				if (!double.IsNaN(value))
				{
					try
					{
						(CASSY as IDacModes).SetDacVoltage(Xy, Math.Min(Math.Max(value, -10.0), 10.0));
					}
					catch (CASSYException)
					{
					}
				}
				MeasuredValue = value;
			}

			public new void ReadAttribute(XmlReader xml)
			{
				base.ReadAttribute(xml);
				switch (xml.Name)
				{
					case "dacinput":
						dacInput = (DacInput)xml.ReadContentAsInt();
						break;
					case "dacgain":
						dacOutputGain = (DacOutputGain)xml.ReadContentAsInt();
						break;
				}
			}

			public new void WriteAttributes(XmlWriter xml)
			{
				base.WriteAttributes(xml);
				xml.WriteAttributeString("dacinput", XmlConvert.ToString((int)dacInput));
				xml.WriteAttributeString("dacgain", XmlConvert.ToString((int)dacOutputGain));
			}

			private CASSYQuantity Signal(int xy, bool voltage)
			{
				Box727100 input = Box727100.GetInput(CASSY, xy);
				if (input == null)
					return null;
				return voltage ? input.QuantityU : input.QuantityI;
			}

			private double FullScale(CASSYQuantity signal)
			{
				return CASSY.ADToVA(32000, signal.Range.Range1);
			}

			private void SendDacMode(DacInput input, DacGain gain)
			{
				try
				{
					(CASSY as IDacModes).SetDacMode(Xy, input, gain);
				}
				catch (CASSYException)
				{
				}
			}
		}
	}
}
