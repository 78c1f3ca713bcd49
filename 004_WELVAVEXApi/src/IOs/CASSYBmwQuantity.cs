/*
 * Turns a CASSY timer's position reading into a measured value by dividing it by Radius. It also
 * tracks the timer's elapsed time as BmwTime, counted from the first reading after the
 * oscilloscope starts. InitRange resets the timer in its Bmw mode under the shared
 * single-measurement mutex and shows the companion QuantityV; ExitRange resets the timer and hides
 * it. A reading taken while the timer is not running calls InitRange again. The generic subclass
 * only keeps the input under its concrete type.
 */
using System;
using WELVAVEX.Components;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs {
  internal abstract class CASSYBmwQuantity<TInputClass> : CASSYBmwQuantity where TInputClass : CASSYIO {
    private TInputClass input;

    public TInputClass Input {
      get { return input; }
    }

    protected CASSYBmwQuantity(TInputClass input, string name, string symbol)
      : base(input, name, symbol) {
      this.input = input;
    }
  }

  internal abstract class CASSYBmwQuantity : CASSYQuantity, IBmwTime, IRangeMax, IRange, IOrigin, ICalibration, ITare, IMirror {
    private double radius;
    private double bmwTime;
    private double startTime;
    private bool firstTime;

    public double RangeMax {
      get { return Range.Max; }
      set { SetRangeMax(value); }
    }

    public Tare Tare {
      get { return Tare.ToZero; }
    }

    public void DoTare() {
      InitRange();
    }

    public Mirror Mirror {
      get { return Mirror.MirrorS; }
    }

    /// <summary>
    /// Negating both factor and offset flips the sign of the whole scaled reading.
    /// </summary>
    public void DoMirror() {
      Factor *= -1;
      Offset *= -1;
    }

    public double Radius {
      get { return radius; }
      set { radius = value; }
    }

    public double BmwTime {
      get { return bmwTime; }
    }

    public virtual CASSYQuantity QuantityV { get { return null; } }

    public CASSYBmwQuantity(CASSYIO input,
                            string name, string symbol)
      : base(input, name, symbol, "$&Ds$=±1 " + Units.Milli + Units.Meter) {
    }

    /// <summary>
    /// Keeps the range symmetric about zero, so a value of 5 gives -5 to 5; zero or negative values
    /// are ignored.
    /// </summary>
    private void SetRangeMax(double value) {
      if (value > 0) {
        Range.Min = -value;
        Range.Max = value;
      }
    }

    internal override void InitRange() {
      if (Selected) {
        try {
          // The mutex is released in finally, so a swallowed timer error cannot leave it held.
          CASSYIOs.SingleMeasurementMutex.WaitOne();
          startTime -= TimerCASSY.GetTimerBmw(AB).Time;
          TimerCASSY.ResetTimer(AB, TimerModes.Bmw, true, 0, 0, TimerEdges.Off, TimerEdges.Off);
        } catch (NullReferenceException) {
        } catch (CASSYException) {
        }	finally {
          CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
        }
        if (QuantityV != null)
          QuantityV.Visible = true;
      }
    }

    internal override void ExitRange() {
      ResetTimerCASSY();
      if (Selected && QuantityV != null)
        QuantityV.Visible = false;
    }

    internal override void InitOscilloscope(double timeInterval,
                                            int pretriggerValueCount, int oscilloscopeValueCount) {
      firstTime = true;
      base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
    }

    internal override void SetMeasuredValue() {
      TimerBmw bmw = TimerCASSY.GetTimerBmw(AB);

      // InitOscilloscope sets firstTime, so the first sample afterwards becomes time zero for
      // BmwTime.
      if (firstTime) {
        firstTime = false;
        startTime = bmw.Time;
      }
      bmwTime = bmw.Time - startTime;
      // A Radius of zero makes this double division give infinity or NaN.
      MeasuredValue = bmw.Position / Radius;
      if (TimerCASSY.TimerStatus != TimerStates.Started)
        InitRange();
    }
  }
}
