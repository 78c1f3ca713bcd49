/*
 * Models a waveform box for Power-type CASSYs. Its output drives either voltage or current, its
 * input side measures the opposite quantity, and a phase quantity is optional. The constructor
 * registers which output, input and phase combinations may be selected together. Selecting phase
 * forces RMS, and leaving RMS drops phase again. Output quantities reset the function generator in
 * InitRange under a flag that their SelectedChanged handler keeps current.
 */
using System;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	public class Box524011 : CASSYWaveformIO
	{
		/// <summary>
		/// Only a Box524016AnalogOut source is taken over, and only its voltage output, which goes
		/// to this box's voltage output.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524016AnalogOut b524016analogout = invalidInput as Box524016AnalogOut;
			if (b524016analogout != null)
			{
				list.Convert(b524016analogout.QuantityUX, QuantityOutputU);
			}
		}

		protected override void OnQuantitySelected(CASSYQuantity quantity)
		{
			// Phase needs RMS, so selecting it switches the measurement. OnMeasurementChanged
			// unselects phase again once the measurement moves away from RMS.
			if (quantity == QuantityPhi) {
				Measurement = Measurement.Rms;
			}
			base.OnQuantitySelected (quantity);
		}

		protected override void OnMeasurementChanged()
		{
			base.OnMeasurementChanged();
			if (Measurement != Measurement.Rms) {
				Unselect(QuantityPhi);
			}
		}
		private CASSYQuantity quantityOutputU;
		private CASSYQuantity quantityInputU;
		private CASSYQuantity quantityOutputI;
		private CASSYQuantity quantityInputI;
		private CASSYQuantity quantityPhi;
		public CASSYQuantity QuantityOutputU
		{
			get { return quantityOutputU; }
		}
		public CASSYQuantity QuantityInputU
		{
			get { return quantityInputU; }
		}
		public CASSYQuantity QuantityOutputI
		{
			get { return quantityOutputI; }
		}
		public CASSYQuantity QuantityInputI
		{
			get { return quantityInputI; }
		}
		public CASSYQuantity QuantityPhi
		{
			get { return quantityPhi; }
		}

		public override string SensorBoxName
		{
			get { return ""; }
		}
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get { return GetCASSYTypesCollection(CASSYTypes.Power); }
		}
		internal override double DefaultOscilloscopeInterval
		{
			get { return 0.0001; }
		}
		internal override double DefaultOscilloscopeTime
		{
			get { return 0.1; }
		}

		public Box524011(CASSY cassy)
			: base(cassy, 0)
		{
			quantityOutputU = new OutputU524011(this);
			quantityOutputI = new OutputI524011(this);
			quantityInputU = new InputU524011(this);
			quantityInputI = new InputI524011(this);
			// The phase quantity is built against the voltage output, even for the configurations
			// that use the current output.
			quantityPhi = new CASSYPhiQuantity(this, quantityOutputU);
			// Voltage output pairs with current input, and current output with voltage input. Each
			// output appears alone, as a pair, or as a pair with phase. No configuration combines
			// both outputs or both inputs.
			AddConfiguration(quantityOutputU);
			AddConfiguration(quantityOutputI);
			AddConfiguration(quantityOutputU, quantityInputI);
			AddConfiguration(quantityOutputI, quantityInputU);
			AddConfiguration(quantityOutputU, quantityInputI, quantityPhi);
			AddConfiguration(quantityOutputI, quantityInputU, quantityPhi);
		}

		protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
		{
			// Channel 0 is the output, 1 the input and 2 the phase. On channels 0 and 1, quantity
			// index 0 means voltage and anything else current. Other channels give null.
			switch (channelIndex)
			{
				case 0: return (quantityIndex == 0) ? QuantityOutputU : QuantityOutputI;
				case 1: return (quantityIndex == 0) ? QuantityInputU : QuantityInputI;
				case 2: return QuantityPhi;
				default: return null;
			}
		}

		private abstract class Output524011 : CASSYWaveformQuantity
		{
			/// <summary>
			/// Starts true, and after every SelectedChanged it holds the negation of Selected.
			/// </summary>
			bool justSelected = true;
			public Output524011(CASSYWaveformIO input, string name, string symbol, string comment)
				: base(input, name, symbol, comment)
			{
				SelectedChanged += delegate(object s, EventArgs e)
				{
					justSelected = !Selected;
				};
			}
			internal override void InitRange()
			{
				// The generator is reset to Waveforms.Invalid with zero parameters only while
				// Selected and justSelected are both true. Any exception is swallowed, including
				// the null reference raised when CASSY is not an IFunctionGenerator, so
				// base.InitRange always runs.
				if (Selected && justSelected)
				{
					try
					{
						(CASSY as IFunctionGenerator).InitFunctionGenerator(Waveforms.Invalid, 0, 0, 0, 0);
					}
					catch
					{ }
				}
				base.InitRange();
			}
		}

		private class OutputU524011 : Output524011
		{
			public override bool VoltageControl
			{
				get { return true; }
			}
			public OutputU524011(CASSYWaveformIO input) 
				: base(input, Resources.QuantityVoltage, "U", "Out")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -10, 10, 5.0, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -3, 3, 1.0, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -1, 1, 0.5, 3, Units.Volt));
			}
		}

		private class OutputI524011 : Output524011
		{
			public override bool VoltageControl
			{
				get { return false; }
			}
			public OutputI524011(CASSYWaveformIO input)
				: base(input, Resources.QuantityCurrent, "I", "Out")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -1, 1, 0.5, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -0.1, 0.1, 0.05, 4, Units.Ampere));
			}
		}

		private abstract class Input524011 : CASSYQuantity, IRange, IAutoRange, IRmsMeasurement, IMeasurement, IOrigin
		{
			/// <summary>
			/// Both inputs report side B regardless of the box, and neither can serve as an analog
			/// trigger channel.
			/// </summary>
			public override int AB
			{
				get { return 1; }
			}
			public override bool MeasurementOriginOfInput
			{
				get { return true; }
			}
			public override bool IsFastOscilloscopeChannel
			{
				get { return true; }
			}
			public override bool IsAnalogTriggerChannel
			{
				get { return false; }
			}
			protected Input524011(CASSYIO input, string name, string symbol) : base(input, name, symbol)
			{ }
		}

		private class InputU524011 : Input524011
		{
			public InputU524011(CASSYIO input) 
				: base(input, Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1.0, -10, 10, 5.0, 2, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1.0, -3, 3, 1.0, 3, Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1.0, -1, 1, 0.5, 3, Units.Volt));
			}
		}

		private class InputI524011 : Input524011
		{
			public InputI524011(CASSYIO input) 
				: base(input, Resources.QuantityCurrent, "I")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.I1A, 1.0, -1, 1, 0.5, 3, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A3, 1.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
				Ranges.Add(new CASSYRange(CASSYRanges.I0A1, 1.0, -0.1, 0.1, 0.05, 4, Units.Ampere));
			}
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			// Only the voltage and ground sockets are drawn. Both are highlighted while any
			// quantity is selected, whether output, input or phase.
			g.DrawSymbol(g.SocketU, SymbolStyle.Left, SelectedQuantities.Count > 0 ? this : null);
			g.DrawSocket(g.SocketU, Sockets.Red4mm, SelectedQuantities.Count > 0);
			g.DrawSocket(g.SocketGnd, Sockets.Blue4mm, SelectedQuantities.Count > 0);
			return g.FullRect;
		}
	}
}
