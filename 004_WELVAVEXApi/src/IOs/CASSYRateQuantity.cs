/*
 * Measures a count rate on a CASSY timer as counts divided by the gate time, updating once per
 * finished gate.
 */
using System;
using WELVAVEX.Components;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs {
  internal class CASSYRateQuantity<TInputClass> : CASSYCounterQuantity<TInputClass>, IRangeMax, IRange, IGateTime, IAutoRepeatGateTime, ISourceRateSound, IPersistent, ITare where TInputClass : CASSYIO {
    private double gateTime = 1;

    public override double GateTime {
      get { return gateTime; }
      set { SetGateTime(value); }
    }

    public CASSYRateQuantity(TInputClass input, string comment)
      : base(input, Resources.QuantityRate, "R", comment) {
      Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 10, 5, 0, Units.PerSecond));
    }

    private void SetGateTime(double value) {
      if (gateTime != value)
        if (value >= 0.1) {
          gateTime = value;
          Range.Precision = 1 / GateTime;
          OnRangeChanged();
          InitRange();
        }
    }

    internal override void SetMeasuredValue() {
      TimerCounter timer = TimerCASSY.GetTimerCounter(AB);

      if ((ValueColor == NormalColor) && TimerPending && timer.RemainingTime == 0) {
        // For example, 37 counts in a 0.5 s gate give 74 per second.
        MeasuredValue = timer.Counts / GateTime;
        TimerPending = false;
        if (AutoRepeat)
          InitRange();
        else {
          // Without auto repeat, the last rate stays in the waiting colour and the timer is
          // switched off.
          SetValueColor(WaitingColor);
          TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
        }
      }

      if (ValueColor == WaitingColor) return;
      if (TimerCASSY.TimerStatus == TimerStates.Invalid ||
          TimerCASSY.TimerStatus == TimerStates.EStopped) InitRange();
    }
  }
}
