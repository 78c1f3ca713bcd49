using System.Drawing;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	public class Box524048 : CASSYIO
	{
		private CASSYQuantity quantityG;
		/// <summary>
		/// Quantity Conductance (stature)
		/// </summary>
		public CASSYQuantity QuantityG { get { return quantityG; } }
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return SensorsPocketMobileCollection; } }
		internal override double DefaultOscilloscopeInterval { get { return 0.5; } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524048"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box524048(CASSY cassy, int ab) : this(cassy, ab, 524048)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Box524048"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		/// <param name="sensorBox">The I/O's device code.</param>
		protected Box524048(CASSY cassy, int ab, int sensorBox) : base(cassy, ab, sensorBox)
		{
			quantityG = new G524048(this);
			AddConfiguration(quantityG);
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultBox);
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			ConvertAllQuantitiesFrom(invalidInput as Box524048, list);
		}

		class G524048 : CASSYQuantity, IRange, IMeasurement, ICalibration
		{
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public G524048(CASSYIO input)
				: base(input, Resources.QuantitySkinConductance, "G")
			{
				// The three ranges overlap; they differ only in displayed span, not in scale.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 1.5, 4.0, 0.5, 2, Units.Micro + Units.Siemens));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 3.0, 5.0, 0.5, 2, Units.Micro + Units.Siemens));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 4.0, 6.0, 0.5, 2, Units.Micro + Units.Siemens));
			}

			protected override double GetSensorBoxValue(double xValue, double yValue)
			{
				// Zero or negative voltage has no conductance and gives NaN rather than a division
				// error.
				if (xValue <= 0)
					return double.NaN;
				// Example: 0.5 V gives 2.108 / 0.5 − 1 = 3.216 µS.
				return 2.108 / xValue - 1;
			}
		}

	}

	public class Box5240481 : Box524048
	{
		/// <summary>
		/// Gets a <see cref="System.Collections.ObjectModel.ReadOnlyCollection{T}">ReadOnlyCollection&lt;<see cref="CASSYTypes"/>&gt;</see> that specifies with which CASSY types this I/O is compatible.
		/// </summary>
		/// <value>The compatible CASSY types.</value>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiB); } }
		/// <summary>
		/// Initializes a new instance of the <see cref="Box5240481"/> class.
		/// </summary>
		/// <param name="cassy">The CASSY instance that will own this I/O.</param>
		/// <param name="ab">The letter of the A/B connector the I/O is connected to.</param>
		public Box5240481(CASSY cassy, int ab) : base(cassy, ab, 5240481)
		{
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorS);
		}
	}
}
