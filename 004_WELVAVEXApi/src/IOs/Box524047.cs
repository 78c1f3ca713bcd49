using System;
using System.Drawing;
using System.Globalization;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public class Box524047 : CASSYIO
	{
		private CASSYQuantity quantityP;
		private CASSYQuantity quantityU;
		/// <summary>
		/// Quantity Pulse
		/// </summary>
		public CASSYQuantity QuantityP { get { return quantityP; } }
		/// <summary>
		/// Quantity Voltage
		/// </summary>
		public CASSYQuantity QuantityU { get { return quantityU; } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketMobileCollection; } }
		/// <summary>
		/// A 10 ms interval is used only while the voltage quantity is selected.
		/// </summary>
		internal override double DefaultOscilloscopeInterval { get { return QuantityU.Selected ? 0.01 : base.DefaultOscilloscopeInterval; } }
		internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }
		/// <summary>
		/// Gets the default measurement condition; with the pulse selected, a value is only taken when a new positive pulse arrives.
		/// </summary>
		public override string DefaultMeasurementCondition { get { return QuantityP.Selected ? string.Format(CultureInfo.InvariantCulture, "new {0} and {0}>0", quantityP.Symbol.Replace("_", "")) : base.DefaultMeasurementCondition; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524047"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box524047(CASSY cassy, int ab)
			: this(cassy, ab, 524047)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524047"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		/// <param name="sensorBox">The I/O's device code.</param>
		protected Box524047(CASSY cassy, int ab, int sensorBox) : base(cassy, ab, sensorBox)
		{
			quantityP = new P524047(this);
			quantityU = new U524047(this);
			AddConfiguration(quantityP, quantityU);
			AddConfiguration(quantityP);
			AddConfiguration(quantityU);
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultBox);
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			ConvertAllQuantitiesFrom(invalidInput as Box524047, list);
		}

		class P524047 : CASSYQuantity
		{
			private double lastPuls;
			public P524047(CASSYIO input)
				: base(input, Resources.QuantityPulse, "P")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 40.0, 160.0, 50, 0, Units.PerMinute));
			}

			internal override void InitRange()
			{
				if (Selected)
				{
					try
					{
						// The read only sets the input range on the device; a device error is
						// ignored so range setup still completes.
						CASSY.GetInput(AB, Range.Range1);
					}
					catch (CASSYException) { }
				}
				// The value resets to zero so the measurement condition sees a fresh pulse later.
				MeasuredValue = 0;
			}

			internal override void SetMeasuredValue()
			{
				var value = CASSY.GetPulseInput(AB);
				// An unchanged reading is not stored, so "new" in the condition fires only on a
				// new pulse.
				if (value == lastPuls)
					return;
				// A change outside 80–120 % of the previous reading is not shown but becomes the
				// new reference; e.g. after 60, a 75 (ratio 1.25) is skipped, and a following 78
				// (ratio 1.04) is shown. Zero on either side is always accepted.
				if (lastPuls == 0 || value == 0 || value / lastPuls >= 0.8 && value / lastPuls <= 1.2)
					MeasuredValue = value;
				lastPuls = value;
			}

		}

		class U524047 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
		{
			internal override bool DefaultOpen { get { return false; } }
			/// <summary>
			/// Fast only when this is the sole selected quantity.
			/// </summary>
			public override bool IsFastOscilloscopeChannel { get { return Input.SelectedQuantities.Count == 1; } }
			public U524047(CASSYIO input)
				: base(input, Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, -1.0, 1.0, 0.5, 3, Units.Volt));
			}
		}

	}

	public class Box5240471 : Box524047
	{
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiB); } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box5240471"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box5240471(CASSY cassy, int ab) : base(cassy, ab, 5240471)
		{
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorS);
		}
	}
}
