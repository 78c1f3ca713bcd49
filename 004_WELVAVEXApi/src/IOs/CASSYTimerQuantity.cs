/*
 * Base for quantities read from a CASSY timer input, selected by AB and EF, usable only as fast
 * oscilloscope channels and digital triggers. InitOscilloscope rewinds the read positions and
 * re-enables reading. Subclasses then call GetNextTimerValues repeatedly to fetch new edge records
 * and GetTriggeredTime to place each record's time on the trigger's time axis. Once a read yields
 * null, later calls return null until the next InitOscilloscope.
 */
namespace WELVAVEX.Api.IOs
{
  abstract class CASSYTimerQuantity<TInputClass> : CASSYTimerQuantity where TInputClass : CASSYIO
  {
    #region Properties

    public TInputClass Input { get; }

    #endregion Properties

    #region Constructors

    protected CASSYTimerQuantity(TInputClass input, string name, string symbol, int ef) : this(input, name, symbol, "", ef) { }

    protected CASSYTimerQuantity(TInputClass input, string name, string symbol, string comment, int ef) : base(input, name, symbol, comment, ef)
    {
      Input = input;
    }
    #endregion Constructors
  }

  abstract class CASSYTimerQuantity : CASSYQuantity
  {
    #region Properties

    public int EF { get; }

    public override TriggerBits TriggerBits => GetTriggerBits();
    public override bool IsSlowOscilloscopeChannel => false;
    public override bool IsFastOscilloscopeChannel => true;
    public override bool IsAnalogTriggerChannel => false;
    public override bool IsDigitalTriggerChannel => true;

    /// <summary>
    /// Records already read from the older timer, one counter per input selected by input &amp; 1;
    /// each is the start index of the next read.
    /// </summary>
    private int[] lastIndex = new int[2];
    /// <summary>
    /// Cleared after a failed or finished read so the device is not polled again.
    /// </summary>
    private bool timerRunning;

    #endregion Properties

    #region Constructors

    internal CASSYTimerQuantity(CASSYIO input, string name, string symbol, int EF) : this(input, name, symbol, "", EF) { }

    internal CASSYTimerQuantity(CASSYIO input, string name, string symbol, string comment, int EF) : base(input, name, symbol, comment)
    {
      this.EF = EF;
    }
    #endregion Constructors

    #region  Helper methods

    private TriggerBits GetTriggerBits()
    {
      // Code chosen by AB and EF (AB 0: 12 for EF 0, else 2; otherwise 14 or 4). The Rising flag
      // is flipped only for quantities implementing ITimerInvertEdges with inversion on.
      var triggerBits = (TriggerBits)(AB == 0
        ? EF == 0 ? 12 : 2
        : EF == 0 ? 14 : 4);
      if (this is ITimerInvertEdges && ((ITimerInvertEdges)this).TimerInvertEdges) triggerBits ^= TriggerBits.Rising;
      return triggerBits;
    }

    #endregion  Helper methods

    #region Overrides of CASSYQuantity

    internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
    {
      base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
      lastIndex[0] = lastIndex[1] = 0;
      timerRunning = true;
    }

    #endregion Overrides of CASSYQuantity

    protected TimerRecord[] GetNextTimerValues()
    {
      return GetNextTimerValues(EF, -1);
    }
    /// <summary>
    /// A negative count means a default batch: 200 records from the newer timer, or 51 from the
    /// older one. The older one is read from the stored position, which advances by the number of
    /// records returned.
    /// </summary>
    protected TimerRecord[] GetNextTimerValues(int input, int count)
    {
      TimerRecord[] result = null;
      if (timerRunning)
      {
        try
        {
          if (TimerCASSY2 != null)
          {
            result = TimerCASSY2.GetTimerArray2(AB, input, count < 0 ? 200 : count);
          }
          else
          {
            result = TimerCASSY.GetTimerArray(AB, input, lastIndex[input & 1], count < 0 ? 51 : count);
            lastIndex[input & 1] += result.Length;
          }
        }
        catch (CASSYException) { }
        // On the older timer a failed read is tried once more with the default batch.
        if (result == null && TimerCASSY != null && TimerCASSY2 == null) try
        {
          result = TimerCASSY.GetTimerArray(AB, input, lastIndex[input & 1], 51);
          lastIndex[input & 1] += result.Length;
        }
        catch (CASSYException) { }
        // An empty batch from a stopped timer means everything has been read, so it becomes null
        // and ends reading.
        if (TimerCASSY.TimerStatus == TimerStates.Stopped && result != null && result.Length == 0) result = null;
        timerRunning = result != null;
      }
      return result;
    }

    protected double GetTriggeredTime(double time, IOscilloscope triggeringOscilloscope)
    {
      // Times become relative to this device's trigger: 0.010 with TriggerTime 0.002 becomes
      // 0.008. If another oscilloscope triggered, its trigger delay plus 5E-6 is added.
      time -= OscilloscopeCASSY.TriggerTime;
      if (OscilloscopeCASSY != triggeringOscilloscope) time += triggeringOscilloscope.TriggerDelay + 5E-6;
      return time;
    }
  }
}
