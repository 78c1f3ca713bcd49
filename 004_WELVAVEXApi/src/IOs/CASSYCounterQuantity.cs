/*
 * Base for counter-timer quantities that measure over a gate time on a CASSY timer. Changing
 * AutoRepeat, SourceRateSound or GMCoincidence re-runs InitRange, which clears a waiting display,
 * pushes the rate-sound setting to the device and resets the timer for the current gate. ExitRange
 * turns the sound off and resets the timer. The value colour switches between NormalColor and
 * WaitingColor so a display can show when a quantity is waiting. The two optional settings are
 * saved to and read from XML only when the concrete class implements the matching interface.
 */
using System;
using System.Drawing;
using System.Xml;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  internal abstract class CASSYCounterQuantity<TInputClass> : CASSYCounterQuantity where TInputClass : CASSYIO {
    private TInputClass input;

    public TInputClass Input {
      get { return input; }
    }

    protected CASSYCounterQuantity(TInputClass input, string name, string symbol)
      : this(input, name, symbol, "") {}

    protected CASSYCounterQuantity(TInputClass input,
                                   string name, string symbol, string comment)
      : base(input, name, symbol, comment) {
      this.input = input;
    }
  }

  internal abstract class CASSYCounterQuantity : CASSYQuantity, ITimerPending {
    private Color valueColor = NormalColor;
    private bool autoRepeat = true;
    private bool timerPending;
    private bool sourceRateSound;
    private bool gmCoincidence;

    /// <summary>
    /// NormalColor marks a live value; WaitingColor marks a value held after a gate ended without
    /// auto repeat.
    /// </summary>
    protected internal static readonly Color NormalColor = Color.Red;
    protected internal static readonly Color WaitingColor = Color.Black;

    public abstract double GateTime {
      get;
      set;
    }

    public bool TimerPending {
      get { return timerPending; }
      set { timerPending = value; }
    }

    public Tare Tare {
      get { return Tare.ToZero; }
    }

    public void DoTare() {
      InitRange();
    }

    /// <summary>
    /// Only the upper bound changes; values of zero or less are ignored.
    /// </summary>
    public double RangeMax {
      get { return Range.Max; }
      set {
        if (value > 0)
          Range.Max = value;
      }
    }

    public bool AutoRepeat {
      get { return autoRepeat; }
      set { SetAutoRepeat(value); }
    }

    public override Color ValueColor {
      get { return valueColor; }
    }

    public virtual bool SourceRateSound {
      get { return sourceRateSound; }
      set { SetSourceRateSound(value); }
    }

    public virtual bool GMCoincidence {
      get { return gmCoincidence; }
      set { SetGMCoincidence(value); }
    }

    public CASSYCounterQuantity(CASSYIO input, string name, string symbol, string comment)
      : base(input, name, symbol, comment) {}

    public void ReadAttributes(AnsiStreamReader reader, bool addedLine) {}

    /// <summary>
    /// Each attribute is applied only if this instance implements the matching interface, so any
    /// other attribute name is ignored.
    /// </summary>
    public void ReadAttribute(XmlReader xml) {
      if (this is ISourceRateSound && xml.Name == "sourceratesound")
        SourceRateSound = xml.ReadContentAsBoolean();
      if (this is IGMCoincidence && xml.Name == "gmcoincidence")
        GMCoincidence = xml.ReadContentAsBoolean();
	  }

    public void WriteAttributes(XmlWriter xml) {
      if (this is ISourceRateSound)
        xml.WriteAttributeString("sourceratesound", XmlConvert.ToString(SourceRateSound));
      if (this is IGMCoincidence)
        xml.WriteAttributeString("gmcoincidence", XmlConvert.ToString(GMCoincidence));
	  }

    private void SetAutoRepeat(bool value) {
      if (autoRepeat != value) {
        autoRepeat = value;
        InitRange();
      }
    }

    protected internal void SetValueColor(Color value) {
      if (valueColor != value) {
        valueColor = value;
        // Assigning NaN and then the saved value changes MeasuredValue twice, so whatever reacts
        // to value changes sees the new colour, while the value ends as it was.
        double temp = MeasuredValue;
        MeasuredValue = double.NaN;
        MeasuredValue = temp;
      }
    }

    private void SetSourceRateSound(bool value) {
      if (sourceRateSound != value) {
        sourceRateSound = value;
        InitRange();
      }
    }

    private void SetGMCoincidence(bool value) {
      if (gmCoincidence != value) {
        gmCoincidence = value;
        InitRange();
      }
    }

    internal override void InitRange() {
      // A value held in the waiting colour is discarded before the display returns to normal.
      if (ValueColor == WaitingColor)
        MeasuredValue = double.NaN;
      SetValueColor(NormalColor);

      if (Selected) {
        try {
          (CASSY as IRateSound).SetSourceRateSound(AB, SourceRateSound);
        } catch (NullReferenceException) {
        } catch (CASSYException) {}

        try {
          // The timer mode and the third argument depend on GMCoincidence: with it off, the mode
          // is 1 and the flag is true; with it on, the mode is 12 and the flag is true only for a
          // gate time of 0.
          TimerCASSY.ResetTimer(AB,
                                (TimerModes)(GMCoincidence ? 12 : 1),
                                !GMCoincidence || GateTime == 0,
                                GateTime,
                                0,
                                TimerEdges.Off,
                                TimerEdges.Off);
        } catch (NullReferenceException) {
        } catch (CASSYException) {}
      }
    }

    internal override void ExitRange() {
      if (Selected) {
        try {
          (CASSY as IRateSound).SetSourceRateSound(AB, false);
        } catch (NullReferenceException) {
        } catch (CASSYException) {}
      }
      ResetTimerCASSY();
    }

    internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount) {
      base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);

      // The timer is started here, after the base setup, only in coincidence mode.
      if (GMCoincidence)
        try {
          TimerCASSY.StartTimer(false);
        } catch (NullReferenceException) {
        } catch (CASSYException) {}
    }
  }
}
