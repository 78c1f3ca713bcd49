/*
 * Models a box with three ECG lead voltages and one EMG voltage, plus an internal single-channel
 * box that pairs a voltage with a quantity taken from Box5240491. In normal measurement with
 * several leads selected, the first selected lead reads all three values in one call and writes
 * them into every selected lead. All other cases fall back to the base per-quantity reading.
 * ConvertFrom takes over only those Box5240491 quantities that are still on range 0.
 */
using System;
using System.Drawing;
using System.Text;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public class Box524049 : CASSYIO
	{
		private CASSYQuantity quantityU1;
		private CASSYQuantity quantityU2;
		private CASSYQuantity quantityU3;
		private CASSYQuantity quantityU;
		/// <summary>
		/// Quantity Voltage 1
		/// </summary>
		public CASSYQuantity QuantityU1 { get { return quantityU1; } }
		/// <summary>
		/// Quantity Voltage 2
		/// </summary>
		public CASSYQuantity QuantityU2 { get { return quantityU2; } }
		/// <summary>
		/// Quantity Voltage 3
		/// </summary>
		public CASSYQuantity QuantityU3 { get { return quantityU3; } }
		/// <summary>
		/// Quantity Voltage 0
		/// </summary>
		public CASSYQuantity QuantityU { get { return quantityU; } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketCollection; } }
		internal override double DefaultOscilloscopeInterval { get { return 0.01; } }
		internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524049"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box524049(CASSY cassy, int ab) : base(cassy, ab, 524049)
		{
			quantityU1 = new ECG524049(this, 0);
			quantityU2 = new ECG524049(this, 1);
			quantityU3 = new ECG524049(this, 2);
			quantityU = new EMG524049(this);
			// Allowed selections are all three leads together, the EMG alone, or any single lead;
			// the EMG is never combined with the leads.
			AddConfiguration(quantityU1, quantityU2, quantityU3);
			AddConfiguration(quantityU);
			AddConfiguration(quantityU1);
			AddConfiguration(quantityU2);
			AddConfiguration(quantityU3);
		}

		/// <summary>
		/// Typed to Box524049 so that Input gives direct access to the sibling leads.
		/// </summary>
		class ECG524049 : CASSYQuantity<Box524049>, IRange, IMeasurement, IOrigin, ICalibration
		{
			/// <summary>
			/// The lead counts as a fast oscilloscope channel only while it is the box's sole
			/// selected quantity.
			/// </summary>
			public override bool IsFastOscilloscopeChannel { get { return Input.SelectedQuantities.Count == 1; } }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public ECG524049(Box524049 input, int channel)
				: base(input, Resources.QuantityEcgDerivation, "U" + (channel + 1).ToString(System.Globalization.CultureInfo.InvariantCulture))
			{
				// Each lead gets one range with a different span: −5…1 mV, −3…3 mV and −1…5 mV. A
				// channel outside 0 to 2 gets no range.
				switch (channel)
				{
					case 0:
						Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, -5.0, 1.0, 1, 3, Units.Milli + Units.Volt));
						break;
					case 1:
						Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 1.0, -3.0, 3.0, 1, 3, Units.Milli + Units.Volt));
						break;
					case 2:
						Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1.0, -1.0, 5.0, 1, 3, Units.Milli + Units.Volt));
						break;
				}
			}

			internal override void SetMeasuredValue()
			{
				// The shared read is used only for a normal measurement with more than one
				// selected quantity.
				if (Measurement == Measurement.Normal && Input.SelectedQuantities.Count > 1)
				{
					// Other selected leads do nothing in this branch; their values are written
					// here when the first selected quantity runs.
					if (Input.SelectedQuantities[0] == this)
					{
						try
						{
							var tripleValues = CASSY.GetEcgInputs(AB);
							// Each raw value is converted with that lead's own Range1 and box
							// scale; unselected leads are not written.
							if (Input.QuantityU1.Selected)
								Input.QuantityU1.MeasuredValue = CASSY.ADToVA(tripleValues.Value1, Input.QuantityU1.Range.Range1) * Input.QuantityU1.Range.BoxScale;
							if (Input.QuantityU2.Selected)
								Input.QuantityU2.MeasuredValue = CASSY.ADToVA(tripleValues.Value2, Input.QuantityU2.Range.Range1) * Input.QuantityU2.Range.BoxScale;
							if (Input.QuantityU3.Selected)
								Input.QuantityU3.MeasuredValue = CASSY.ADToVA(tripleValues.Value3, Input.QuantityU3.Range.Range1) * Input.QuantityU3.Range.BoxScale;
						}
						catch (CASSYException)
						{
							// A failed read sets all three leads to NaN, including unselected
							// ones.
							Input.QuantityU1.MeasuredValue = double.NaN;
							Input.QuantityU2.MeasuredValue = double.NaN;
							Input.QuantityU3.MeasuredValue = double.NaN;
						}
					}
				}
				else
				{
					base.SetMeasuredValue();
				}
			}
		}

		/// <summary>
		/// Single EMG channel with a box scale of 10 and a span of ±10 mV.
		/// </summary>
		class EMG524049 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
		{
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public EMG524049(CASSYIO input) : base(input, Resources.QuantityEmg, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, 10.0, -10.0, 10.0, 5, 2, Units.Milli + Units.Volt));
			}
		}

		/// <summary>
		/// Legacy index 0 selects a lead by channelIndex, which must be 0 to 2; index 1 is the EMG,
		/// and any other index returns null.
		/// </summary>
		protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
		{
			switch (quantityIndex)
			{
				case 0: return new[] { QuantityU1, QuantityU2, QuantityU3 }[channelIndex];
				case 1: return QuantityU;
				default: return null;
			}
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawBox(g.BigBox, SensorBoxValid);
			Point leftSocket = g.SocketU;
			// The middle socket sits at the box's horizontal centre, and the right socket mirrors
			// the left one about it. With Left 0, Right 100 and a left socket at X 20, the middle
			// is at 50 and the right at 80.
			Point middleSocket = new Point((g.BigBox.Left + g.BigBox.Right) / 2, leftSocket.Y);
			Point rightSocket = new Point(g.BigBox.Left + g.BigBox.Right - leftSocket.X, leftSocket.Y);
			g.DrawSymbol(middleSocket, SymbolStyle.Top, this);
			g.DrawSocket(rightSocket, Sockets.Red4mm, SelectedQuantities.Count > 0);
			g.DrawSocket(middleSocket, Sockets.Red4mm, SelectedQuantities.Count > 0);
			g.DrawSocket(leftSocket, Sockets.Red4mm, SelectedQuantities.Count > 0);
			return g.BigBox;
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			// Only a Box5240491 is taken over, and only quantities still on range index 0 are
			// converted; the rest keep their defaults.
			Box5240491 old5240491 = invalidInput as Box5240491;
			if (old5240491 != null)
			{
				if (old5240491.QuantityU.RangeIndex == 0)
					list.Convert(old5240491.QuantityU, QuantityU);
				if (old5240491.QuantityU1.RangeIndex == 0)
					list.Convert(old5240491.QuantityU1, QuantityU1);
			}
		}

		protected override void OnMeasurementChanged()
		{
			base.OnMeasurementChanged();
			// Clears any pending quantity after the measurement mode changes.
			PendingQuantity = null;
		}
	}

	/// <summary>
	/// Internal box with device code 5240491, whose voltage and L5240491 quantity are registered as
	/// one combined configuration.
	/// </summary>
	internal class Box5240491Ecg : CASSYIO
	{
		private CASSYQuantity quantityU;
		private CASSYQuantity quantityL;
		/// <summary>
		/// Quantity Voltage
		/// </summary>
		public CASSYQuantity QuantityU { get { return quantityU; } }
		/// <summary>
		/// Quantity Impedance
		/// </summary>
		public CASSYQuantity QuantityL { get { return quantityL; } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketCollection; } }
		internal override double DefaultOscilloscopeInterval { get { return 0.01; } }
		internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box5240491Ecg"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box5240491Ecg(CASSY cassy, int ab) : base(cassy, ab, 5240491)
		{
			quantityU = new ECG5240491(this);
			quantityL = new Box5240491.L5240491(this);
			AddConfiguration(quantityU, quantityL);
		}

		/// <summary>
		/// Returns the base result, but the finally block sets SensorBoxValid to false whether the
		/// base returns or throws, so this box never stays valid.
		/// </summary>
		internal override int SetSensorBoxValid()
		{
			try
			{
				return base.SetSensorBoxValid();
			}
			finally
			{
				SensorBoxValid = false;
			}
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorS);
		}

		class ECG5240491 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
		{
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public ECG5240491(CASSYIO input) : base(input, Resources.QuantityVoltage, "U")
			{
				// Five ranges, from ±10 mV down to ±0.1 mV, each with a smaller box voltage range
				// and the same scale of 10.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 10.0, -10.0, 10.0, 5, 2, Units.Milli + Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 10.0, -3.0, 3.0, 1, 3, Units.Milli + Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 10.0, -1.0, 1.0, 0.5, 3, Units.Milli + Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 10.0, -0.3, 0.3, 0.1, 4, Units.Milli + Units.Volt));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 10.0, -0.1, 0.1, 0.05, 4, Units.Milli + Units.Volt));
			}
		}
	}
}
