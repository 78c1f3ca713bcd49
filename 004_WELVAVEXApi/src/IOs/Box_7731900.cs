/*
 * Defines two IOs for the machine-test device: one derived from Relay727100 that switches the
 * device into power-analyser mode, and one carrying a single formula quantity whose value is
 * clamped, scaled and written to the device's Dac register. Both expose ConcurrentIOs, the other
 * Box7731900 IOs on the same device that have selected quantities.
 */
namespace WELVAVEX.Api.IOs
{
	internal class Relay7731900 : Relay727100, IConcurrentIOs
	{
		public System.Collections.ObjectModel.ReadOnlyCollection<CASSYIO> ConcurrentIOs
		{
			get
			{
				return GetConcurrentIOs();
			}
		}

		public Relay7731900(CASSY cassy)
			: base(cassy)
		{
		}

		/// <summary>
		/// After base initialisation, switches the device to power-analyser mode. On a device that
		/// is not a MachineTestCASSY the cast yields null; the exception is caught and
		/// initialisation still completes.
		/// </summary>
		protected override void InitInputRange()
		{
			base.InitInputRange();
			try
			{
				(CASSY as MachineTestCASSY).Function = MtsFunction.PowerAnalyser;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps the IOs of the device collection that are Box7731900 but not Box7731900Pendulum,
		/// sit on the same device and have at least one selected quantity. This IO itself is left
		/// out, and with no device collection the list is empty.
		/// </summary>
		private System.Collections.ObjectModel.ReadOnlyCollection<CASSYIO> GetConcurrentIOs()
		{
			System.Collections.Generic.List<CASSYIO> cassios = new System.Collections.Generic.List<CASSYIO>();
			if (CASSY.CASSYs != null)
			{
				foreach (CASSYIO cassio in CASSY.CASSYs.CASSYIOs)
				{
					if (cassio != this && cassio.CASSY == CASSY && cassio.SelectedQuantities.Count > 0 && cassio is Box7731900 && !(cassio is Box7731900Pendulum))
					{
						cassios.Add(cassio);
					}
				}
			}
			return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYIO>(cassios);
		}
	}

	internal class Dac7731900 : CASSYIO, IConcurrentIOs
	{
		public CASSYQuantity QuantityU { get; private set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<CASSYIO> ConcurrentIOs
		{
			get
			{
				return GetConcurrentIOs();
			}
		}

		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return GetCASSYTypesCollection(CASSYTypes.MachineTest);
			}
		}

		public Dac7731900(CASSY cassy) : base(cassy, 9, 0)
		{
			QuantityU = new U7731900(this);
			AddConfiguration(QuantityU);
		}

		/// <summary>
		/// Same scan as the relay's, but also drops Box7731900LoadSimulation and Box7731900Mechanic
		/// IOs.
		/// </summary>
		private System.Collections.ObjectModel.ReadOnlyCollection<CASSYIO> GetConcurrentIOs()
		{
			System.Collections.Generic.List<CASSYIO> cassios = new System.Collections.Generic.List<CASSYIO>();
			if (CASSY.CASSYs != null)
			{
				foreach (CASSYIO cassio in CASSY.CASSYs.CASSYIOs)
				{
					if (cassio != this && cassio.CASSY == CASSY && cassio.SelectedQuantities.Count > 0 && cassio is Box7731900 && !(cassio is Box7731900Pendulum) && !(cassio is Box7731900.Box7731900LoadSimulation) && !(cassio is Box7731900Mechanic))
					{
						cassios.Add(cassio);
					}
				}
			}
			return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYIO>(cassios);
		}

		internal class U7731900 : CASSYFormulaQuantity
		{
			public override string Symbol
			{
				get
				{
					return "U_Y";
				}
			}

			public U7731900(CASSYIO input) : base(input, Properties.Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyserDac10V, 1.0, -10.0, 10.0, 5.0, 3, Units.Volt));
				// Formula "0" keeps the output at 0 V until another formula is set.
				Parser.Formula = "0";
				Parser.Value = 0.0;
			}

			/// <summary>
			/// A device already in load-simulation or mechanic mode keeps that mode; any other
			/// device is switched to power-analyser mode.
			/// </summary>
			internal override void InitRange()
			{
				base.InitRange();
				try
				{
					MachineTestCASSY mtsCASSY = CASSY as MachineTestCASSY;
					if (mtsCASSY != null && mtsCASSY.Function != MtsFunction.LoadSimulation && mtsCASSY.Function != MtsFunction.Mechanic)
					{
						mtsCASSY.Function = MtsFunction.PowerAnalyser;
					}
				}
				catch
				{
				}
			}

			/// <summary>
			/// The register is zeroed only when this quantity was selected, and before the base
			/// exit runs.
			/// </summary>
			internal override void ExitRange()
			{
				if (Selected)
				{
					try
					{
						(CASSY as MachineTestCASSY).Dac = 0;
					}
					catch
					{
					}
				}
				base.ExitRange();
			}

			/// <summary>
			/// Clamps to −10.24…10.23 and scales so −10.24 maps to −32767. For example, 5.0 gives
			/// 5/10.24×32767 ≈ 15999.5, rounded to 16000, and 10.23 gives 32735. A NaN value skips
			/// the device write but is still stored as the measured value.
			/// </summary>
			internal override void SetMeasuredValue()
			{
				double value = Parser.Value;
				if (!double.IsNaN(value))
				{
					value = System.Math.Min(System.Math.Max(value, -10.24), 10.23);
					(CASSY as MachineTestCASSY).Dac = (int)System.Math.Round(value / 10.24 * 32767.0);
				}
				MeasuredValue = value;
			}
		}
	}
}
