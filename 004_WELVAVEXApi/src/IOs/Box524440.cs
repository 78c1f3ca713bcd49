/*
 * Extends Box524033 with an editable voltage U that drives the sensor's set voltage. Editing U
 * calls SetMeasuredValue, which clamps the value and passes it to SetGMVoltage. SetGMVoltage
 * stores it through the base class and then sends it as a DAC code over the serial sensor link. U
 * is paired with N and with R in two configurations. ConvertFrom carries N and R over from a
 * Box524033 or Box524034 setup.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524440 : Box524033
	{
		private CASSYQuantity quantityU;

		public CASSYQuantity QuantityU
		{
			get
			{
				return quantityU;
			}
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{
			get
			{
				return CASSYIO.GetCASSYTypesCollection(new CASSYTypes[] { CASSYTypes.Mobile2 });
			}
		}

		public Box524440(CASSY cassy, int ab) :
			base(cassy, ab, 524440)
		{
			quantityU = new U524440(this);

			AddConfiguration(new CASSYQuantity[] { QuantityN, quantityU }, new DefaultAxes(quantityU, QuantityN));
			AddConfiguration(new CASSYQuantity[] { QuantityR, quantityU }, new DefaultAxes(quantityU, QuantityR));
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorM);
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524033 box = invalidInput as Box524033;
			Box524034 box1 = invalidInput as Box524034;

			if (box != null)
			{ // Boxsensor 524 033
				list.Convert(box.QuantityN, QuantityN);
				list.Convert(box.QuantityR, QuantityR);
			}
			if (box1 != null)
			{ // Boxsensor 524 034
				list.Convert(box1.QuantityN, QuantityN);
				list.Convert(box1.QuantityR, QuantityR);
			}
		}

		/// <summary>
		/// The code comes from GMVoltage as stored by the base call, rounded and clamped to
		/// 0..4095. For example, 500 V gives 500 / 0.179 ≈ 2793.3, which is sent as 2793. A failed
		/// send is swallowed, and the base value stays set.
		/// </summary>
		protected override void SetGMVoltage(double value)
		{
			base.SetGMVoltage(value);
			try
			{
				int mcpData = (int)Math.Round(GMVoltage / 0.179);
				CASSY.SendSerialSensorData(AB, SerialMode.Mcp4725Volatile, Math.Min(4095, Math.Max(0, mcpData)));
			}
			catch (CASSYException)
			{
			}
		}

		private class U524440 : CASSYQuantity<Box524440>, IEditValue, IDragValue
		{
			public bool AllowDrop { get { return false; } }

			public U524440(Box524440 input) :
				base(input, Properties.Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange (CASSYRanges.Unchanged, 1, 200, 650, 100, 0, Units.Volt));

				// Calling the handler right after subscribing applies the unselected default at
				// construction, not only on later selection changes.
				SelectedChanged += U524440_SelectedChanged;
				U524440_SelectedChanged(this, EventArgs.Empty);
			}

			private void U524440_SelectedChanged(object sender, EventArgs e)
			{
				if (!Selected)
				{
					try
					{
						MeasuredValue = 500;
						SetMeasuredValue();
					}
					catch (CASSYException)
					{
					}
				}
			}

			internal override void SetMeasuredValue()
			{
				// Zero skips the clamp and reaches SetGMVoltage as 0. Any other value is pulled
				// into the 200..650 V range, so 700 becomes 650 and 100 becomes 200.
				if (MeasuredValue != 0)
				{
					MeasuredValue = Math.Min(Math.Max(MeasuredValue, Range.Min), Range.Max);
				}
				Input.SetGMVoltage(MeasuredValue);
			}
		}
	}
}
