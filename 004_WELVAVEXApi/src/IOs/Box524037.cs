/*
 * Defines a sensor box with a single auto-ranging conductivity quantity C that offers seven
 * ranges. The constructor builds C and registers it as the box's only configuration. DrawGraphic
 * draws the box with two sockets placed symmetrically about the socket centre.
 */
using WELVAVEX.Communication;

namespace WELVAVEX.Api.IOs
{
	public class Box524037 : CASSYIO
	{
		#region fields

		private CASSYQuantity quantityC;

		#endregion
		#region properties

		public CASSYQuantity QuantityC { get { return quantityC; } }

		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{ get { return SensorsPocketMobileCollection; } }

		#endregion
		#region constructors

		public Box524037(CASSY cassy, int ab) : base(cassy, ab, 524037)
		{
			quantityC = new C524037(this);
			AddConfiguration(quantityC);
		}

		#endregion
		#region methods

		internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawBox(g.SmallBox, SensorBoxValid);
			g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
			// The two sockets sit X19mmDiv2 to the left and right of SocketU. Both are marked
			// active when any quantity is selected.
			g.DrawSocket(g.SocketU - g.X19mmDiv2, Sockets.Red4mm, SelectedQuantities.Count > 0);
			g.DrawSocket(g.SocketU + g.X19mmDiv2, Sockets.Red4mm, SelectedQuantities.Count > 0);
			return g.SmallBox;
		}

        #endregion
        #region subclasses

		private class C524037 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
		{
			internal override CalibrationType CalibrationType { get { return CalibrationType.LF1; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public C524037(CASSYIO input) : base(input, Properties.Resources.QuantityConductivity, "C")
			{
				// The ranges pair Box1V or Box0V3 with the SD0, SD1 or SD2 flags. The last two
				// ranges switch to micro-siemens, and the final one carries no SD flag at all.
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 530.5, 0, 200, 50, 1, Units.Milli + Units.SiemensPerCentiMeter));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 530.5, 0, 60, 20, 1, Units.Milli + Units.SiemensPerCentiMeter));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 53.05, 0, 20, 5, 2, Units.Milli + Units.SiemensPerCentiMeter));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 53.05, 0, 6, 2, 2, Units.Milli + Units.SiemensPerCentiMeter));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 5.305, 0, 2, 0.5, 3, Units.Milli + Units.SiemensPerCentiMeter));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 5305, 0, 600, 200, 0, Units.Micro + Units.SiemensPerCentiMeter));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 530.5, 0, 200, 50, 1, Units.Micro + Units.SiemensPerCentiMeter));
			}
			/// <summary>
			/// Negative input is clamped to 0 before the base conversion, so an xValue of -0.02 is
			/// converted as 0 and C never falls below the base result for zero.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue) { return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue); }
		}

		#endregion
    }
}
