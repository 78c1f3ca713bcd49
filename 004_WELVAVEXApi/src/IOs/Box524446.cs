/*
 * Provides a relay box whose binary quantity R switches the relay through the port's SCL line.
 * Each SetMeasuredValue writes the current state, and oscilloscope start and measurement stop both
 * refresh it. ExitRange drives the line high. Nothing is sent to a CASSY that does not implement
 * IScl.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public class Box524446 : CASSYIO
	{
		private CASSYQuantity quantityR;

		public CASSYQuantity QuantityR
		{
			get
			{
				return quantityR;
			}
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.Mobile2); } }

		public Box524446(CASSY cassy, int ab) :
			base(cassy, ab, 524446)
		{
			quantityR = new R524446(this);

			AddConfiguration(new CASSYQuantity[] { quantityR });
		}

		private class R524446 : CASSYThresholdQuantity, IToggle
		{
			public override bool Binary { get { return true; } }

			public R524446(CASSYIO input) : base(input, Properties.Resources.QuantityRelay, "R")
			{
				Ranges.Add(new CASSYRange (CASSYRanges.Unchanged, 1, 0, 1, 0.5, 0, Units.None));
			}

			internal override void ExitRange()
			{
				try
				{
					IScl io = CASSY as IScl;
					if (io != null) io.SetScl(AB, true);
				}
				catch (CASSYException)
				{
				}
			}

			internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
			{
				SetMeasuredValue();
				base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
			}

			internal override void StopMeasurement()
			{
				SetMeasuredValue();
			}

			internal override void SetMeasuredValue()
			{
				base.SetMeasuredValue();

				try
				{
					IScl io = CASSY as IScl;
					// SCL goes high for 0 and low for any other value, so the state ExitRange
					// leaves matches R = 0.
					if (io != null) io.SetScl(AB, MeasuredValue == 0);
				}
				catch (CASSYException)
				{
				}
			}
		}
	}
}
