/*
 * Describes a sensor box with a single force quantity in millinewtons. It has five ranges and
 * starts on the ±100 mN range. Taring zeroes the reading through DAC compensation. The box is
 * offered for the pocket and mobile CASSY types plus UmiP, and it takes over quantity settings
 * from a Box524041.
 */
using WELVAVEX.Api.Properties;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524060 : CASSYIO
	{
		private class F524060 : CASSYQuantity, IAutoRange, IRange, IMeasurement, IOrigin, ICalibration, ITare
		{
			public Tare Tare
			{
				get
				{
					return Tare.ToZero;
				}
			}
			/// <summary>
			/// Passes 24.0 to the DAC compensation; the Tare property always reports ToZero.
			/// </summary>
			public void DoTare()
			{
				base.DoDacCompensation(24.0);
			}
			public override bool IsFastOscilloscopeChannel
			{
				get
				{
					return true;
				}
			}
			public F524060(CASSYIO input) : base(input, Resources.QuantityForce, "F")
			{
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 2000.0, -1000.0, 1000.0, 500.0, 0, Units.Milli + Units.Newton, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 2000.0, -300.0, 300.0, 100.0, 1, Units.Milli + Units.Newton, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD2, 2000.0, -100.0, 100.0, 50.0, 1, Units.Milli + Units.Newton, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD2, 2000.0, -30.0, 30.0, 10.0, 2, Units.Milli + Units.Newton, false, 0.0, 0.0));
				base.Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | CASSYRanges.SD2, 2000.0, -10.0, 10.0, 5.0, 2, Units.Milli + Units.Newton, false, 0.0, 0.0));
				// Index 2 is the third range added above, ±100 mN.
				base.RangeIndex = 2;
			}
		}
		private CASSYQuantity quantityF;
		public CASSYQuantity QuantityF
		{
			get
			{
				return this.quantityF;
			}
		}
		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return CASSYIO.GetCASSYTypesCollection(CASSYIO.SensorsPocketMobileCollection, new CASSYTypes[]
				{
					CASSYTypes.UmiP
				});
			}
		}
		public Box524060(CASSY cassy, int ab) : base(cassy, ab, 524060)
		{
			this.quantityF = new Box524060.F524060(this);
			base.AddConfiguration(new CASSYQuantity[]
			{
				this.quantityF
			});
		}
		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorS);
		}
		/// <summary>
		/// The input is cast with "as", so only a Box524041 arrives as itself; any other input
		/// arrives as null.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, CASSYIO.ConversionList list)
		{
			base.ConvertAllQuantitiesFrom(invalidInput as Box524041, list);
		}
	}
}
