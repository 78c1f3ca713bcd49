/*
 * Reports the phase shift from the CASSY's RMS power measurement in degrees, between -180 and 180,
 * and fills the fast oscilloscope with a constant.
 */
using System;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  public class CASSYPhiQuantity : CASSYQuantity {
    private int ab;
    private CASSYQuantity signQuantity;

    internal override bool DefaultOpen {
      get { return false; }
    }

    public override string Symbol {
      get {
        return String.Format(System.Globalization.CultureInfo.InvariantCulture, "&j_{0}", Input.CASSY.Index);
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

    /// <summary>
    /// With a sign quantity the measurement uses ab 0; without one it uses ab 2 and no sign
    /// inversion.
    /// </summary>
    public CASSYPhiQuantity(CASSYIO input, CASSYQuantity signQuantity) : this(input, 0, signQuantity) {}
    public CASSYPhiQuantity(CASSYIO input) : this(input, 2, null) {}

    private CASSYPhiQuantity(CASSYIO input, int ab, CASSYQuantity signQuantity)
      : base(input, Resources.QuantityPhaseShift, "&j") {
      this.ab = ab;
      this.signQuantity = signQuantity;
      Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -180, 180, 90, 1, Units.Degree));
    }

    internal override void SetMeasuredValue() {
      // The phase is negated while the sign quantity is selected, so 30 becomes -30.
      double sign = signQuantity != null && signQuantity.Selected ? -1 : 1;
      MeasuredValue = sign * CASSY.GetRmsPowerInput(ab, CASSYRanges.Unchanged, CASSYRanges.Unchanged).Phi;
      OverRange = CASSY.OverRange;
      UnderRange = CASSY.UnderRange;
    }

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope) {
      // Pads with zeros up to the value count of the input's first selected quantity.
      for (int i = values.Count; i < Input.SelectedQuantities[0].Values.Count; i++)
        values.Add(0);
      return OscilloscopeStates.Stopped;
    }
  }
}
