/*
 * Counts events on a CASSY timer, either continuously when GateTime is 0 or over gates of at least
 * 0.1 s.
 */
using WELVAVEX.Components;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs {
  internal class CASSYEventsQuantity<TInputClass> : CASSYCounterQuantity<TInputClass>, IRangeMax, IRange, IGateTime, IAutoRepeatGateTime, ISourceRateSound, IPersistent, ITare where TInputClass : CASSYIO {
    private double gateTime;

    public override double GateTime {
      get { return gateTime; }
      set { SetGateTime(value); }
    }

    public CASSYEventsQuantity(TInputClass input, string comment)
      : base(input, Resources.QuantityEvents, "N", comment) {
      Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1000, 5, 0, Units.None));
    }

    private void SetGateTime(double value) {
      if (gateTime != value)
        if (value == 0 || value >= 0.1) {
          gateTime = value;
          InitRange();
        }
    }

    internal override void SetMeasuredValue() {
      TimerCounter timer = TimerCASSY.GetTimerCounter(AB);

      // The condition groups as (normal colour and pending) or gate time 0, so with no gate the
      // count is shown on every reading.
      if ((ValueColor == NormalColor) && TimerPending || GateTime == 0)
        MeasuredValue = timer.Counts;

      // When a pending gate has run out, auto repeat starts the next gate; otherwise the last
      // count is kept in the waiting colour and the timer is switched off.
      if ((ValueColor == NormalColor) && TimerPending && timer.RemainingTime == 0) {
        TimerPending = false;
        if (AutoRepeat)
          InitRange();
        else {
          SetValueColor(WaitingColor);
          TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
        }
      }

      if (ValueColor == WaitingColor) return;
      // An invalid or stopped timer is restarted unless the quantity is waiting.
      if (TimerCASSY.TimerStatus == TimerStates.Invalid ||
          TimerCASSY.TimerStatus == TimerStates.EStopped) InitRange();
    }
  }
}
