/*
 * Reads the power factor from the CASSY's RMS power measurement and copies the device's over-range
 * and under-range flags. In the fast oscilloscope it appears only as a constant.
 */
using System;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  public class CASSYCosPhiQuantity : CASSYQuantity {
    internal override bool DefaultOpen {
      get { return false; }
    }

    public override string Symbol {
      get {
        return String.Format(System.Globalization.CultureInfo.InvariantCulture, "cos&j_{0}", Input.CASSY.Index);
      }
    }

    public override bool IsFastOscilloscopeChannel {
      get { return true; }
    }

    public override bool IsAnalogTriggerChannel {
      get { return false; }
    }

    public override bool HasConstantFastOscilloscopeValues {
      get { return true; }
    }

    public CASSYCosPhiQuantity(CASSYIO input, bool visible)
      : base(input, Resources.QuantityPowerFactor, "cos&j") {
      Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1, 1, 0.5, 2, Units.None));
      Visible = visible;
    }

    internal override void SetMeasuredValue() {
      MeasuredValue = CASSY.GetRmsPowerInput(0, CASSYRanges.Unchanged, CASSYRanges.Unchanged).CosPhi;
      OverRange = CASSY.OverRange;
      UnderRange = CASSY.UnderRange;
    }

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope) {
      // Pads with the constant 1 until this quantity has as many values as the input's first
      // selected quantity: with 3 existing values and 10 there, 7 ones are added, and nothing is
      // added once the counts match.
      for (int i = values.Count; i < Input.SelectedQuantities[0].Values.Count; i++)
        values.Add(1);
      return OscilloscopeStates.Stopped;
    }
  }
}
