/*
 * Turns the edges counted on a CASSY timer input from a spoked wheel into a value of count ×
 * SpokeDistance / Radius / 1000. When a subclass supplies QuantityV, it also derives a speed from
 * the last two edge times. The generic class only adds a typed Input. Changing stop mode, stop
 * count or edge polarity re-arms the timer through InitRange, while changing Radius or
 * SpokeDistance rescales the current value instead. In fast oscilloscope mode SetMeasuredValue
 * does nothing, and SetOscilloscopeValues builds the curve from batches of timer records.
 */
using System;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Keeps the input as its concrete type so subclasses can reach it without casts; the shorter
  /// constructor passes an empty comment.
  /// </summary>
  abstract class CASSYSpokedWheelTimerQuantity<TInputClass> : CASSYSpokedWheelTimerQuantity where TInputClass : CASSYIO
  {
    #region Properties

    public TInputClass Input { get; }

    #endregion Properties

    #region Constructors

    protected CASSYSpokedWheelTimerQuantity(TInputClass input, string name, string symbol) : this(input, name, symbol, "") { }

    protected CASSYSpokedWheelTimerQuantity(TInputClass input, string name, string symbol, string comment) : base(input, name, symbol, comment)
    {
      Input = input;
    }
    #endregion Constructors
  }

  abstract class CASSYSpokedWheelTimerQuantity : CASSYTimerQuantity, IRangeMax, IRange, ITimerStart, ITimerStop, ITare, ISpokeDistance
  {
    #region Fields

    double radius;
    double spokeDistance;
    bool timerStart;
    bool timerStop;
    bool timerInvertEdges;
    int timerStopCount;

    #endregion Fields

    #region Properties

    public double RangeMax
    {
      get { return Range.Max; }
      // Zero and negative maxima are ignored and the old maximum stays.
      set { if (value > 0) Range.Max = value; }
    }
    public double Radius
    {
      get { return radius; }
      set { SetRadius(value); }
    }
    public double SpokeDistance
    {
      get { return spokeDistance; }
      set { SetSpokeDistance(value); }
    }
    public bool TimerStart
    {
      get { return timerStart; }
      set { timerStart = value; }
    }
    public bool TimerStop
    {
      get { return timerStop; }
      set { SetTimerStop(value); }
    }
    public int TimerStopCount
    {
      get { return timerStopCount; }
      set { SetTimerStopCount(value); }
    }
    public bool TimerInvertEdges
    {
      get { return timerInvertEdges; }
      set { SetTimerInvertEdges(value); }
    }
    public Tare Tare { get { return Tare.ToZero; } }
    /// <summary>
    /// Taring means re-arming the timer through InitRange, so the edge count the value rests on
    /// starts again.
    /// </summary>
    public void DoTare()
    {
      InitRange();
    }

    #region Overrides of CASSYQuantity

    public override TriggerBits TriggerBits => GetTriggerBits();

    public override bool IsEdgeTriggerChannel => false;

    /// <summary>
    /// Null here, so the speed step in SetMeasuredValue and the visibility changes in InitRange and
    /// ExitRange are skipped unless a subclass returns a speed quantity.
    /// </summary>
    public virtual CASSYQuantity QuantityV => null;

    #endregion Overrides of CASSYQuantity

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Defaults are radius 1.0, spoke distance 10 and stop count 100; EF is passed to the base as
    /// 0.
    /// </summary>
    protected CASSYSpokedWheelTimerQuantity(CASSYIO input, string name, string symbol, string comment) : base(input, name, symbol, comment, 0)
    {
      radius = 1.0;
      spokeDistance = 10;
      timerStopCount = 100;
    }

    #endregion Constructors

    #region Helper methods

    private void SetRadius(double value)
    {
      if (radius != value)
      {
        // The value is inversely proportional to the radius, so the reading is rescaled instead of
        // re-measured: 2.5 at radius 1.0 becomes 1.25 when the radius is set to 2.0.
        MeasuredValue = MeasuredValue * radius / value;
        radius = value;
      }
    }

    private void SetSpokeDistance(double value)
    {
      if (spokeDistance != value)
      {
        // The value is proportional to the spoke distance: 2.5 at distance 10 becomes 1.25 at 5.
        // Distances below 10 get three decimals, all others two.
        MeasuredValue = MeasuredValue / spokeDistance * value;
        spokeDistance = value;
        Range.Dec = spokeDistance < 10 ? 3 : 2;
      }
    }
    /// <summary>
    /// These setters re-arm the timer only on a real change, so that the new stop mode, stop count
    /// or edge polarity reaches the hardware.
    /// </summary>
    void SetTimerStop(bool value)
    {
      if (timerStop != value)
      {
        timerStop = value;
        InitRange();
      }
    }
    void SetTimerStopCount(int value)
    {
      if (timerStopCount != value)
      {
        timerStopCount = value;
        InitRange();
      }
    }
    void SetTimerInvertEdges(bool value)
    {
      if (timerInvertEdges != value)
      {
        timerInvertEdges = value;
        InitRange();
      }
    }
    #endregion Helpers

    #region Overrides of CASSYQuantity

    internal override void InitRange()
    {
      // Only a selected quantity arms the timer.
      if (Selected)
      {
        try
        {
          // Falling edges are counted instead of rising ones when TimerInvertEdges is set.
          var edges = TimerInvertEdges ? TimerEdges.Falling : TimerEdges.Rising;
          if (TimerCASSY2 != null)
          {
            // Without TimerStop the limit is int.MaxValue on the newer timer and 2500 on the older
            // one. A missing timer or a CASSY error is swallowed, so QuantityV is still made
            // visible.
            var stopCount = TimerStop ? TimerStopCount : int.MaxValue;
            TimerCASSY2.ResetTimer2(AB, TimerModes.Recorder, true, 0, stopCount, edges, TimerEdges.Off);
          }
          else
          {
            var stopCount = TimerStop ? TimerStopCount : 2500;
            TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, stopCount, edges, TimerEdges.Off);
          }
        }
        catch (NullReferenceException) { }
        catch (CASSYException) { }
        if (QuantityV != null) QuantityV.Visible = true;
      }
    }

    internal override void ExitRange()
    {
      // Undoes InitRange: resets the timer and hides the speed quantity again.
      ResetTimerCASSY();
      if (Selected && QuantityV != null) QuantityV.Visible = false;
    }

    internal override void SetMeasuredValue()
    {
      // In fast oscilloscope mode the values come from SetOscilloscopeValues instead.
      if (OscilloscopeMode != MeasurementMode.FastOscilloscope)
      {
        var rangeECounts = TimerCASSY.GetTimerRecorder(AB).ECounts;
        // A speed needs two edges. The last two records are read and the spoke distance is divided
        // by their time difference, e.g. 10 / (0.04 − 0.02) / 1000 = 0.5, then scaled by Factor.
        if (rangeECounts > 1 && QuantityV != null && QuantityV.Selected)
        {
          var records = TimerCASSY.GetTimerArray(AB, EF, rangeECounts - 2, 2);
          var newSpeed = SpokeDistance / (records[1].Time - records[0].Time) / 1000;
          QuantityV.MeasuredValue = newSpeed * Factor;
        }
        // With the defaults, 250 counted edges give 250 × 10 / 1.0 / 1000 = 2.5.
        MeasuredValue = rangeECounts * SpokeDistance / Radius / 1000;
        // Once the timer has stopped it is re-armed, which restarts the edge count.
        if (TimerCASSY.TimerStatus != TimerStates.Run) InitRange();
      }
    }

    /// <summary>
    /// Starts from the same per-input code as the base class (AB 0 gives 12 or 2, otherwise 14 or
    /// 4, by EF) and flips the Rising flag from this class's own TimerInvertEdges.
    /// </summary>
    private TriggerBits GetTriggerBits()
    {
      var triggerBits = (TriggerBits)(AB == 0
        ? EF == 0 ? 12 : 2
        : EF == 0 ? 14 : 4);
      if (TimerInvertEdges) triggerBits ^= TriggerBits.Rising;
      return triggerBits;
    }

    internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
    {
      // Takes the edge setting from the hardware before the base setup. Because this goes through
      // the property, a change also re-arms the timer via InitRange; any error keeps the current
      // setting.
      try { TimerInvertEdges = TimerCASSY.GetTimerInput(AB, EF); }
      catch { }
      base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
    }

    internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
    {
      var records = GetNextTimerValues();
      if (records == null) return OscilloscopeStates.Stopped;
      var timeQuantity = DefaultXQuantity as CASSYTimerTime;
      foreach (var record in records)
      {
        var time = GetTriggeredTime(record.Time, triggeringOscilloscope);
        // Each record adds one step of SpokeDistance / Radius / 1000 on top of the value count so
        // far: with the defaults, Values.Count 3 gives 0.03.
        var value = Values.Count * SpokeDistance / Radius / 1000;
        // Records whose triggered time lies outside the measurement are dropped and add no point.
        if (IsInMeasurement(time))
        {
          timeQuantity.values.Add(time);
          values.Add(value * Factor + Offset);
        }
      }
      // The curve keeps running while records arrive or while the timer for this input (E when EF
      // is 0, F otherwise) has not reported a stop.
      return (records.Length != 0) || (EF == 0 && (TimerCASSY.TimerStatus & TimerStates.EStopped) == 0) || (EF != 0 && (TimerCASSY.TimerStatus & TimerStates.FStopped) == 0) ? OscilloscopeStates.Run : OscilloscopeStates.Stopped;
    }

    #endregion Overrides of CASSYQuantity
  }
}
