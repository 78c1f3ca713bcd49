/*
 * Base for quantities that claim a fast oscilloscope channel but by default add no values to it
 * and report the oscilloscope as stopped. A subclass can override EmptyFastOscilloscope to return
 * false and get the base oscilloscope behaviour instead. These quantities prefer the slow
 * oscilloscope and are never analog or digital trigger channels. The generic subclass only keeps
 * the input under its concrete type.
 */
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  internal abstract class CASSYEmptyFastOscilloscopeQuantity<TInputClass> : CASSYEmptyFastOscilloscopeQuantity where TInputClass : CASSYIO {
    private TInputClass input;

    public TInputClass Input {
      get { return input; }
    }

    protected CASSYEmptyFastOscilloscopeQuantity(TInputClass input, string name, string symbol)
      : this(input, name, symbol, "") {}

    protected CASSYEmptyFastOscilloscopeQuantity(TInputClass input, string name, string symbol, string comment)
      : base(input, name, symbol, comment) {
      this.input = input;
    }
  }

  internal abstract class CASSYEmptyFastOscilloscopeQuantity : CASSYQuantity {
    protected virtual bool EmptyFastOscilloscope {
      get { return true; }
    }

    public override bool PreferSlowOscilloscope {
      get { return true; }
    }

    public override bool IsFastOscilloscopeChannel {
      get { return true; }
    }

    public override bool IsAnalogTriggerChannel {
      get { return false; }
    }

    public override bool IsDigitalTriggerChannel {
      get { return false; }
    }

    internal CASSYEmptyFastOscilloscopeQuantity(CASSYIO input,
                                 string name, string symbol)
      : this(input, name, symbol, "") {}

    internal CASSYEmptyFastOscilloscopeQuantity(CASSYIO input,
                                 string name, string symbol,
                                 string comment)
      : base(input, name, symbol, comment) {}

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope) {
      // Returning Stopped without touching values leaves the channel empty.
      if (!EmptyFastOscilloscope)
        return base.SetOscilloscopeValues(triggeringOscilloscope);
      return OscilloscopeStates.Stopped;
    }
  }
}
