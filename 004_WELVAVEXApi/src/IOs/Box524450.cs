using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524450 : CASSYIO
	{
		private CASSYQuantity quantityU;
		private CASSYQuantity quantityI;
		private CASSYQuantity quantityI0;

		public CASSYQuantity QuantityU
		{
			get
			{
				return quantityU;
			}
		}

		public CASSYQuantity QuantityI
		{
			get
			{
				return quantityI;
			}
		}

		public CASSYQuantity QuantityI0
		{
			get
			{
				return quantityI0;
			}
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.Mobile2); } }

		internal override bool DefaultManualMeasurement
		{
			get
			{
				return true;
			}
		}

		public Box524450(CASSY cassy, int ab) :
			base(cassy, ab, 524450)
		{
			quantityU = new U524450(this);
			quantityI = new I524450(this);
			quantityI0 = new I0_524450(this);
		
			AddConfiguration(new CASSYQuantity[] { quantityU }, new DefaultAxes(DefaultAxisMode.Index, quantityU));
			AddConfiguration(new CASSYQuantity[] { quantityI }, new DefaultAxes(DefaultAxisMode.Index, quantityI));
			AddConfiguration(new CASSYQuantity[] { quantityI0 }, new DefaultAxes(DefaultAxisMode.Index, quantityI0));
			AddConfiguration(new CASSYQuantity[] { quantityU, quantityI });
			AddConfiguration(new CASSYQuantity[] { quantityU, quantityI0 });
			AddConfiguration(new CASSYQuantity[] { quantityI, quantityI0 });
			AddConfiguration(new CASSYQuantity[] { quantityU, quantityI, quantityI0 });
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorM);
		}

		private class U524450 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare
		{
			public Tare Tare
			{
				get { return Tare.ToZero; }
			}

			public void DoTare()
			{
				DoOffsetCompensation();
			}

			public override bool MeasurementOriginOfInput { get { return true; } }

			/// <summary>
			/// Fast oscilloscope sampling is offered only while at most one quantity of this box is
			/// selected.
			/// </summary>
			public override bool IsFastOscilloscopeChannel { get { return Input.SelectedQuantities.Count < 2; } }

			public U524450(CASSYIO input) : base(input, Properties.Resources.QuantityVoltage, "U")
			{
				// SD2 selects the ±30 and ±10 V ranges; the ±3 and ±1 V ones go without it.
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD2, 20, -30.0, 30.0, 10, 1, Units.Volt));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD2, 20, -10.0, 10.0, 5, 1, Units.Volt));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset, 2, -3.0, 3.0, 1, 2, Units.Volt));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset, 2, -1.0, 1.0, 0.5, 2, Units.Volt));
				ReadCalibration();
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}

			internal override void SetMeasuredValue()
			{
				base.SetMeasuredValue();
				SetSoftwareUnderRange();
			}
		}

		private class I524450 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare
		{
			public Tare Tare
			{
				get { return Tare.ToZero; }
			}

			public void DoTare()
			{
				DoOffsetCompensation();
			}

			public override bool MeasurementOriginOfInput { get { return true; } }

			public override bool IsFastOscilloscopeChannel { get { return Input.SelectedQuantities.Count < 2; } }

			public I524450(CASSYIO input) : base(input, Properties.Resources.QuantityCurrent, "I")
			{
				// The ranges pair up on their bits: SD20 for ±2000 and ±750 mA, and SD0 for ±200
				// and ±75 mA. Within a pair only the span differs.
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD20, 1241, -2000.0, 2000.0, 1000, 0, Units.Milli + Units.Ampere));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD20, 1241, -750.0, 750.0, 250, 0, Units.Milli + Units.Ampere));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD0, 124.1, -200.0, 200.0, 100, 1, Units.Milli + Units.Ampere));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65Pca9536SD1Offset | CASSYRanges.SD0, 124.1, -75.0, 75.0, 25, 1, Units.Milli + Units.Ampere));
				ReadCalibration();
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}

			internal override void SetMeasuredValue()
			{
				base.SetMeasuredValue();
				SetSoftwareUnderRange();
			}
		}

		private class I0_524450 : CASSYQuantity, IEditValue, IDragValue
		{
			/// <summary>
			/// Holds the last DAC code sent. The -1 set by InitRange matches no valid code, so the
			/// first SetMeasuredValue after a range start always sends.
			/// </summary>
			private int dacValue;

			public bool AllowDrop { get { return false; } }

			public I0_524450(CASSYIO input) :
				base(input, Properties.Resources.QuantityCurrent, "I_0_")
			{
				Ranges.Add(new CASSYRange (CASSYRanges.Unchanged, 1, 0, 300, 100, 0, Units.Milli + Units.Ampere));
				ReadCalibration();
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}

			internal override void InitRange()
			{
				dacValue = -1;
				MeasuredValue = 0;
			}

			internal override void ExitRange()
			{
				try
				{
					// 4095 is the code SetMeasuredValue sends for a zero setpoint, so leaving the
					// range leaves the same state as I0 = 0.
					CASSY.SendSerialSensorData(AB, SerialMode.Mcp4725VolatileWithPca9536Bit3, 4095);
				}
				catch (CASSYException)
				{
				}
			}

			internal override void SetMeasuredValue()
			{
				InitRangeForNewSensorBox();

				// The setpoint is clamped into 0..300 mA before conversion; for example, 400
				// becomes 300.
				MeasuredValue = Math.Min(Math.Max(MeasuredValue, Range.Min), Range.Max);
				int dac = (int)Math.Round(Range.BoxOffset + MeasuredValue * Range.BoxScale);
				// A setpoint of zero always sends 4095, whatever the offset. A positive setpoint
				// sends the rounded code BoxOffset + value × BoxScale, clamped to 0..4095.
				dac = MeasuredValue > 0 ? Math.Min(4095, Math.Max(0, dac)) : 4095;
				// Unchanged codes are skipped, so polling does not write each time. A failed send
				// has still updated dacValue, so it is not retried until the code changes.
				if(dacValue != dac)
				{
					dacValue = dac;
					try
					{
						CASSY.SendSerialSensorData (AB, SerialMode.Mcp4725VolatileWithPca9536Bit3, dac);
					}
					catch (CASSYException)
					{
					}
				}

				try
				{
					// Overrange is reported only for a positive setpoint while timer input 0 reads
					// false. A failed read keeps the previous flag.
					OverRange = MeasuredValue > 0 && !TimerCASSY.GetTimerInput(AB, 0);
				}
				catch (CASSYException)
				{
				}
			}
		}
	}
}
