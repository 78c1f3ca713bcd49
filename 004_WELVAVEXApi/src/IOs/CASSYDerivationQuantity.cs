/*
 * Computes the time derivative of a source quantity. Live readings use successive values over
 * wall-clock time, and the oscilloscope uses neighbouring stored samples. Its oscilloscope channel
 * kinds and default x quantity follow the source, and the generic subclass only keeps the source's
 * input under its concrete type.
 */
using System;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  internal abstract class CASSYDerivationQuantity<TInputClass> : CASSYDerivationQuantity where TInputClass : CASSYIO {
    private TInputClass input;

    public TInputClass Input {
      get { return input; }
    }

    protected CASSYDerivationQuantity(CASSYQuantity<TInputClass> sourceQuantity, string name, string symbol)
      : this(sourceQuantity, name, symbol, "") {}

    protected CASSYDerivationQuantity(CASSYQuantity<TInputClass> sourceQuantity, string name, string symbol, string comment)
      : base(sourceQuantity, name, symbol, comment) {
      input = sourceQuantity.Input;
    }
  }

  public abstract class CASSYDerivationQuantity : CASSYQuantity {
    private CASSYQuantity sourceQuantity;
    private double lastValue = double.NaN;
    private double timeInterval;
    private DateTime lastTime;

    public override bool IsSlowOscilloscopeChannel {
      get { return sourceQuantity.IsSlowOscilloscopeChannel; }
    }

    public override bool IsFastOscilloscopeChannel {
      get { return sourceQuantity.IsFastOscilloscopeChannel; }
    }

    public override bool IsAnalogTriggerChannel {
      get { return false; }
    }

    public override bool IsDigitalTriggerChannel {
      get { return false; }
    }

    public override IQuantity DefaultXQuantity {
      get { return sourceQuantity.DefaultXQuantity; }
    }

    public CASSYQuantity SourceQuantity {
      get { return sourceQuantity; }
    }

    public CASSYDerivationQuantity(CASSYQuantity sourceQuantity, string name, string symbol)
      : this(sourceQuantity, name, symbol, "") {}

    public CASSYDerivationQuantity(CASSYQuantity sourceQuantity, string name, string symbol, string comment)
      : base(sourceQuantity.Input, name, symbol, comment) {
      this.sourceQuantity = sourceQuantity;
    }

    internal override void SetMeasuredValue() {
      if (OscilloscopeMode != MeasurementMode.FastOscilloscope) {
        double value = sourceQuantity.Value;
        DateTime time = DateTime.Now;
        double interval = (time - lastTime).TotalSeconds;
        // With the oscilloscope off, every reading updates; otherwise a reading updates only when
        // more than 90 percent of the oscilloscope interval has passed, so 0.95 s counts for a 1 s
        // interval. lastValue starts as NaN, so the first result is NaN.
        if (OscilloscopeMode == MeasurementMode.Off || interval > 0.9 * OscilloscopeInterval) {
          MeasuredValue = (value - lastValue) / interval;
          lastValue = value;
          lastTime = time;
        }
      }
    }

    internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount) {
      this.timeInterval = timeInterval;
      base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
    }

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope) {
      CASSYQuantity xQuantity = (DefaultXQuantity as CASSYTimerTime);
      // The loop stops one short of the source count because each point needs its right neighbour;
      // the first point has no left neighbour and gets NaN.
      for (int i = values.Count; i < sourceQuantity.values.Count - 1; i++) {
        if (i == 0)
          values.Add(double.NaN);
        else if (xQuantity == null) {
          // Without a time x quantity this is a central difference over two sample steps: half the
          // value change divided by the stored interval.
          double timeInterval = (sourceQuantity.values[i + 1] - sourceQuantity.values[i - 1])/2;
          values.Add(timeInterval / this.timeInterval);
        } else {
          double timeIntervalL = xQuantity.values[i] - xQuantity.values[i - 1];
          double timeIntervalR = xQuantity.values[i + 1] - xQuantity.values[i];
          double valueL = (sourceQuantity.values[i] - sourceQuantity.values[i - 1])/timeIntervalL;
          double valueR = (sourceQuantity.values[i + 1] - sourceQuantity.values[i])/timeIntervalR;
          // Averages the left and right slopes, each weighted by the opposite interval: times 0,
          // 1, 3 with values 0, 1, 5 give slopes 1 and 2, and (1*2+2*1)/3 = 4/3.
          values.Add((valueL*timeIntervalR + valueR*timeIntervalL)/(timeIntervalL + timeIntervalR));
        }
      }
      return OscilloscopeStates.Stopped;
    }
  }
}
