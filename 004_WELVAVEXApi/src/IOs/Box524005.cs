using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
  public class Box524005 : CASSYIO
  {

    #region static/fields
    /// <summary>
    /// Shared by every instance on every CASSY. Instances join in OnAddedToCASSYIOs and leave in
    /// OnRemovedFromCASSYIOs, and each lookup below filters the list by CASSY.
    /// </summary>
    private static List<Box524005> myInputs = new List<Box524005>();
    /// <summary>
    /// On an AB 0 instance only quantityUA is set. The other fields belong to the other instance,
    /// where quantityPB and quantityEB stay null unless labm was passed or ConvertQuantitiesToLabm
    /// ran.
    /// </summary>
    private CASSYQuantity quantityUA;
    private CASSYQuantity quantityIB;
    private CASSYQuantity quantityCosPhiB;
    private CASSYQuantity quantityPB;
    private CASSYQuantity quantityEB;
    #endregion

    #region Quantity
    /// <summary>
    /// Voltage on channel A; its update also performs the combined RMS read for the whole pair.
    /// </summary>
    private class U524005 : CASSYQuantity<Box524005>, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration
    {
      public override bool MeasurementOriginOfInput => true;
      public override bool IsFastOscilloscopeChannel => true;

      public U524005(Box524005 input) : base(input, Properties.Resources.QuantityVoltage, "U")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.U30V, 1, -30.0, 30.0, 10, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U10V, 1, -10.0, 10.0, 5, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U3V, 1, -3.0, 3.0, 1, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U1V, 1, -1.0, 1.0, 0.5, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U0V3, 1, -0.3, 0.3, 0.1, 4, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.U0V1, 1, -0.1, 0.1, 0.05, 4, Units.Volt));
        // Index 1 makes ±10 V the default range.
        this.RangeIndex = 1;
        this.MeasurementChanged += U524005_MeasurementOriginChanged;
        OriginChanged += U524005_MeasurementOriginChanged;
      }

      private void U524005_MeasurementOriginChanged(object sender, EventArgs e) => Input.InitPMeasurementOrigin();

      /// <summary>
      /// Replaces U's own range initialisation with a recomputation of P's range, which is built
      /// from the ranges of U and I.
      /// </summary>
      internal override void InitRange() => Input.InitPRange();
      internal override void SetMeasuredValue()
      {
        CASSYQuantity U = Input.QuantityUA;
        CASSYQuantity I = Input.QuantityI;
        if((I is object) && U.Selected && I.Selected && U.Measurement == Measurement.Rms && I.Measurement == Measurement.Rms)
        {
          // The timeout starts only when no read is pending, so repeated failures are timed from
          // the first one.
          if(Input.PendingQuantity is null)
          {
            Input.PendingQuantity = this;
            this.StartTimeout();
          }
          P524005 p = Input.QuantityP as P524005;
          CosPhi524005 cosPhi = Input.QuantityCosPhi as CosPhi524005;
          try
          {
            // One call returns the RMS of both channels, their power and cos φ; the device's B
            // over- and under-range flags belong to I.
            var r = this.CASSY.GetRmsPowerInput(U.AB, U.Range.Range1, I.Range.Range1);
            U.OverRange = this.CASSY.OverRange;
            U.UnderRange = this.CASSY.UnderRange;
            I.OverRange = this.CASSY.OverRangeB;
            I.UnderRange = this.CASSY.UnderRangeB;
            U.MeasuredValue = Math.Abs(U.Range.BoxScale*r.RmsA);
            I.MeasuredValue = Math.Abs(I.Range.BoxScale*r.RmsB);
            if(p is object && p.Selected)
              p.SetMeasuredValue(U, I, r.PowerAB);
            if(cosPhi is object && cosPhi.Selected)
              cosPhi.SetMeasuredValue(r.CosPhi);
            Input.PendingQuantity = null;
          }
          catch(CASSYException)
          {
            if(!this.IsTimeout(0.9+this.CASSY.MeanTime))
              return;
            Input.PendingQuantity = null;
            U.MeasuredValue = double.NaN;
            I.MeasuredValue = double.NaN;
            if(p is object && p.Selected)
              p.MeasuredValue = double.NaN;
            if(cosPhi is object && cosPhi.Selected)
              cosPhi.MeasuredValue = double.NaN;
          }
        }
        else
          base.SetMeasuredValue();
      }
    }
    /// <summary>
    /// Current on channel B; in the combined RMS case its value comes from U524005 rather than from
    /// its own read.
    /// </summary>
    private class I524005 : CASSYQuantity<Box524005>, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration
    {
      public override bool MeasurementOriginOfInput => true;
      public override bool IsFastOscilloscopeChannel => true;

      public I524005(Box524005 input) : base(input, Properties.Resources.QuantityCurrent, "I")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.I3A, -1.0, -3.0, 3.0, 1, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I1A, -1.0, -1.0, 1.0, 0.5, 3, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A3, -1.0, -0.3, 0.3, 0.1, 4, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A1, -1.0, -0.1, 0.1, 0.05, 4, Units.Ampere));
        Ranges.Add(new CASSYRange(CASSYRanges.I0A03, -1.0, -0.03, 0.03, 0.01, 5, Units.Ampere));
        // Index 1 makes ±1 A the default range.
        this.RangeIndex = 1;
        this.MeasurementChanged += I524005_MeasurementOriginChanged;
        OriginChanged += I524005_MeasurementOriginChanged;
      }

      private void I524005_MeasurementOriginChanged(object sender, EventArgs e) => Input.InitPMeasurementOrigin();

      internal override void InitRange() => Input.InitPRange();
      internal override void SetMeasuredValue()
      {
        CASSYQuantity U = Input.QuantityU;
        CASSYQuantity I = Input.QuantityIB;
        if((U is object) && U.Selected && I.Selected && U.Measurement == Measurement.Rms && I.Measurement == Measurement.Rms)
          return;
        base.SetMeasuredValue();
      }
    }
    /// <summary>
    /// Active power, computed from the partner's U and this instance's I.
    /// </summary>
    public class P524005 : CASSYQuantity<Box524005>, IAutoRange, IRange, IRangeMax
    {
      #region fields
      private double pFactor;
      #endregion properties

      #region IRangeMax implementation
      /// <summary>
      /// The setter makes the range symmetric and sets precision to 1 % of its width, so 5 gives
      /// −5…5 with precision 0.1. Zero or negative values are ignored.
      /// </summary>
      public double RangeMax { get => Range.Max; set { if (value > 0) { Range.Min = -value; Range.Max = value; Range.Precision = Range.Width/100; } } }
      #endregion IRangeMax implementation

      public override string Symbol => "P";

      public override bool IsFastOscilloscopeChannel => true;
      public override bool IsAnalogTriggerChannel => false; // P supports no FastDAQv4 at the moment

      public P524005(Box524005 input) : base(input, Properties.Resources.QuantityActivePower, "P")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10.0, 10.0, 5, 1, Units.Watt));
      }
      internal void InitMeasurementOrigin()
      {
        CASSYQuantity u = Input.QuantityU;
        CASSYQuantity i = Input.QuantityIB;
        if(u is object)
        {
          this.Measurement = u.Measurement == Measurement.Normal || i.Measurement == Measurement.Normal ? Measurement.Normal : Measurement.Rms;
          this.Origin = (u.Origin == Origin.Normal && i.Origin == Origin.Normal) || (u.Origin == Origin.Right && i.Origin == Origin.Right) ? Origin.Normal :
                        ((u.Origin == Origin.Normal && i.Origin == Origin.Right) || (u.Origin == Origin.Right && i.Origin == Origin.Normal) ? Origin.Right : Origin.Middle);
        }
      }
      internal override void InitRange()
      {
        CASSYQuantity u = Input.QuantityU;
        CASSYQuantity i = Input.QuantityIB;
        if(u is object)
        {
          this.InitMeasurementOrigin();
          AutoRange = u.AutoRange || i.AutoRange;
          string u2 = Units.Watt;
          int d = u.Range.Dec + i.Range.Dec - 3;
          // pFactor cancels the magnitude of both box scales and gains a further factor of 1000
          // when switching to mW.
          double f = Math.Abs(1.0/u.Range.BoxScale/i.Range.BoxScale);
          if(d > 3)
          {
            f *= 1000;
            d -= 3;
            u2 = Units.Milli + Units.Watt;
          }
          this.pFactor = f;
          double max = pFactor*u.Range.Max*i.Range.Max;
          double scale = 10*pFactor*u.Range.Scale*i.Range.Scale;
          if((scale==1000 || scale==100 || scale==10 || scale==1 || scale==0.1))
            scale = 5*scale;
          if((scale==250 || scale==25 || scale==2.5 || scale==0.25 || scale==0.025))
            scale = 2*scale;
          // When SetRange returns true, the old reading is cleared to NaN.
          if(Range.SetRange(-max, max, scale, d, u2))
            MeasuredValue = double.NaN;
        }
        // Energy is offered only while P is selected; ExitRange hides it again.
        if(Selected)
          Input.QuantityEB.Visible = true;
      }
      internal override void ExitRange()
      {
        if(Selected)
          Input.QuantityEB.Visible = false;
      }

      internal override void SetMeasuredValue()
      {
        CASSYQuantity u = Input.QuantityU;
        CASSYQuantity i = Input.QuantityIB;
        if(u is object && !(u.Selected && i.Selected && u.Measurement == Measurement.Rms && i.Measurement == Measurement.Rms)) // otherwise this was already measured in U524005.SetMeasuredValue
        {
          double power = double.NaN;
          // A failed read is swallowed, and P keeps its previous value unless the check below
          // clears it.
          try
          {
            power = CASSY.GetRmsPowerInput(u.AB, u.Range.Range1, i.Range.Range1).PowerAB;
            SetMeasuredValue(u, i, power);
          }
          catch
          {
          }
          if(double.IsNaN(u.MeasuredValue) || double.IsNaN(i.MeasuredValue))
            MeasuredValue = double.NaN;
        }
      }
      /// <summary>
      /// If the ranges are unchanged since InitRange, pFactor·BoxScaleU·BoxScaleI is ±1, or ±1000
      /// in mW. The raw power is therefore multiplied only by the sign of the box scales and the mW
      /// factor. Without a U partner the result is NaN.
      /// </summary>
      internal void SetMeasuredValue(CASSYQuantity U, CASSYQuantity I, double value) => MeasuredValue = U is object ? (pFactor * value * U.Range.BoxScale * I.Range.BoxScale) : double.NaN;

      internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
      {
        CASSYQuantity u = Input.QuantityU;
        CASSYQuantity i = Input.QuantityIB;
        if(u is object && u.Selected && i.Selected)
        {
          int npoints = Math.Min(u.values.Count, i.values.Count);
          for(int j=values.Count; j<npoints; j++)
            values.Add(pFactor*u.values[j]*i.values[j]);
        }
        return OscilloscopeStates.Stopped; // results are being calculated later
      }
    }
    /// <summary>
    /// cos φ on channel B. Its value only arrives through SetMeasuredValue(double) from U524005's
    /// combined read, so the parameterless override does nothing.
    /// </summary>
    private class CosPhi524005 : CASSYCosPhiQuantity
    {
      public CosPhi524005(CASSYIO input): base(input, false)
      {
      }
      internal override void SetMeasuredValue()
      {
      }
      /// <summary>
      /// Stores the negated cos φ returned by the device.
      /// </summary>
      internal void SetMeasuredValue(double value) => MeasuredValue = -value;
    }
    /// <summary>
    /// Energy as the integral of P; its range follows P's range.
    /// </summary>
    private class E524005 : CASSYIntegrationQuantity, IAutoRange, IRange, IRangeMax
    {
      #region IRangeMAx implementation
      public double RangeMax { get => Range.Max; set { if (value > 0) { Range.Min = -value; Range.Max = value; Range.Precision = Range.Width/100; } } }
      #endregion IRangeMax implementation

      public override string Symbol => "E";

      public E524005(CASSYQuantity sourceQuantity) : base(sourceQuantity, Properties.Resources.QuantityEnergy, "E")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10.0, 10.0, 5, 1, Units.Joule));
        Visible = false;
        AutoRange = true;
        SourceQuantity.RangeChanged += p_RangeChanged;
        p_RangeChanged(null, EventArgs.Empty);
      }
      private void p_RangeChanged(object sender, EventArgs e)
      {
        Measurement = Measurement.Normal;
        Origin = SourceQuantity.Origin;
        CASSYRange p_range = SourceQuantity.Range;
        // E's range is ten times P's. Its decimals drop by the decade of the oscilloscope interval
        // (capped at 1) and by one more. Example: interval 0.001 gives dec_oscilloscope −3, so dec
        // equals P's decimals + 2.
        double min = 10*p_range.Min, max = 10*p_range.Max, scale = 10*p_range.Scale;
        double dTOscilloscope = Math.Min(CASSYIOs.LastOscilloscopeInterval, 1);
        int dec_oscilloscope = (dTOscilloscope > 0) ? (int)Math.Round(Math.Log10(dTOscilloscope)) : 0;
        int dec = p_range.Dec-dec_oscilloscope-1;
        bool mPower = p_range.Unit.Length>1;
        // A unit string longer than one character counts as milli. Under auto-range the current
        // unit is kept. Otherwise mJ is chosen only if P is in mW and the current maximum is small
        // (below 0.1 in J or 100 in mJ).
        bool mEnergy = AutoRange ? Unit.Length > 1 : mPower && ((Unit.Length == 1 && AbsMax < 0.1) ||
                                                               (Unit.Length > 1 && AbsMax < 100));
        string unit = mEnergy ? Units.Milli+Units.Joule : Units.Joule;
        // Converts P's unit to E's: mW→mJ and W→J give 1, mW→J gives 0.001, W→mJ gives 1000.
        // Decimals shift by −log10 of this factor, so 0.001 adds 3.
        float unitFactor = mPower ? (mEnergy ? 1f : 0.001f) : (mEnergy ? 1000f : 1);
        IntegrationFactor = unitFactor;
        if(AutoRange)
        {
          dec -= (int)Math.Round(Math.Log10(unitFactor));
          Range.Dec = dec;
          DoAutoRange();
        }
        else
        {
          min *= unitFactor;
          max *= unitFactor;
          scale *= unitFactor;
          dec -= (int)Math.Round(Math.Log10(unitFactor));
          Range.SetRange(min, max, scale, dec, unit);
        }
      }
      internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
      {
        base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
        p_RangeChanged(null, EventArgs.Empty); // as the p_range.Dec difference depends on timeInterval
      }
      /// <summary>
      /// For maxima on a 1, 3, 10, 30… ladder, moves max one step, with scale half of max at powers
      /// of ten and a third of max at the 3 steps. Example: from 0.01 a decrease gives 0.003 and
      /// then 0.001, and an increase gives 0.03.
      /// </summary>
      private void ChangeMaxScale(ref double max, ref double scale, bool increase)
      {
        var maxLog = Math.Log10(max);
        var flr = Math.Floor(maxLog);
        double dcm = maxLog-flr;
        if(increase)
          ++flr;
        if(dcm<0.45)
        { // 3e-3 add 50%
          scale = Math.Pow(10, flr-1);
          max = 3*scale;
        }
        else if(dcm<0.5)
        { // 9e-3 add 25%
          max = Math.Pow(10, flr);
          scale = max/2;
        }
        else
        { // 1e-2 add 50%
          scale = Math.Pow(10, flr);
          max = 3*scale;
        }
      }
      public override void DoAutoRange()
      {
        // The range never shrinks below ten quantity steps (10·10^−Dec), nor below 0.05 mJ
        // (0.00005 when in J).
        double max = Range.Max, absmax = Math.Max(-AbsMax, AbsMax), scale = Range.Scale;
        absmax = Math.Max(absmax, 10*Math.Pow(10, -Dec)); // don't reduce range below quantitiy interval
        absmax = Math.Max(absmax, (Unit.Length > 1) ? 0.05 : 0.00005); // minimal range (don't scale on small values)
        // Shrinks while max exceeds 3.5 times the largest value, then grows until it covers that
        // value. Example: max 3 and absmax 0.2 step to 1, then to 0.3, which stays.
        while(max>3.5*absmax) // decrease range
          ChangeMaxScale(ref max, ref scale, false);
        while(max<absmax) // increase range
          ChangeMaxScale(ref max, ref scale, true);
        // switch unit
        int dec = Dec;
        string unit = Unit;
        // Switches mJ to J above 900 and J to mJ below 0.9. Max, scale, decimals and the current
        // reading are converted with the factor from GetUnitFactor.
        if(max>900 && unit==Units.Milli+Units.Joule)
          unit = Units.Joule;
        if(max<0.9 && unit==Units.Joule)
          unit = Units.Milli+Units.Joule;
        if(unit!=Unit)
        {
          double factor = Units.GetUnitFactor(Unit, unit);
          max *= factor;
          scale *= factor;
          dec -= (int)Math.Round(Math.Log10(factor));
          MeasuredValue *= factor;
        }
        Range.SetRange(-max, max, scale, dec, unit);
        // set integration factor
        bool mPower = SourceQuantity.Unit.Length>1;
        bool mEnergy = Unit.Length>1;
        IntegrationFactor = (mPower ? (mEnergy ? 1 : 0.001) : (mEnergy ? 1000 : 1));
      }
    }
    #endregion Quantity

    #region properties
    public CASSYQuantity QuantityUA => quantityUA;
    public CASSYQuantity QuantityIB => quantityIB;
    public CASSYQuantity QuantityCosPhiB => quantityCosPhiB;
    public CASSYQuantity QuantityPB => quantityPB;
    public CASSYQuantity QuantityEB => quantityEB;
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs => GetCASSYTypesCollection(CASSYTypes.Mobile2);
    #endregion

    #region constructors
    /// <summary>
    /// Without labm, the current side gets no P or E.
    /// </summary>
    public Box524005(CASSY cassy, int ab) : this(cassy, ab, false)
    {
    }
    public Box524005(CASSY cassy, int ab, bool labm) : base(cassy, ab, 0)
    {
      // AB 0 builds the voltage side; any other AB builds the current side.
      if(ab==0)
      {
        quantityUA = new U524005(this);
        AddConfiguration(quantityUA);
      }
      else
      {
        quantityIB = new I524005(this);
        quantityCosPhiB = new CosPhi524005(this);
        if(labm)
        {
          quantityPB = new P524005(this);
          quantityEB = new E524005(quantityPB);
        }
        // Each call registers one combination of quantities; the combinations with P and E exist
        // only with labm.
        AddConfiguration(quantityIB);
        AddConfiguration(quantityIB, quantityCosPhiB);
        if(labm)
        {
          AddConfiguration(quantityIB, quantityPB);
          AddConfiguration(quantityIB, quantityCosPhiB, quantityPB);
          AddConfiguration(quantityIB, quantityPB, quantityEB);
          AddConfiguration(quantityIB, quantityCosPhiB, quantityPB, quantityEB);
        }
      }
    }
    #endregion

    /// <summary>
    /// Adds P and E with their configurations to a current-side instance, mirroring the labm
    /// constructor; returns true for both sides.
    /// </summary>
    public override bool ConvertQuantitiesToLabm()
    {
      if(this.AB!=0)
      {
        quantityPB = new P524005(this);
        quantityEB = new E524005(quantityPB);
        this.AddConfiguration(quantityIB, quantityPB);
        this.AddConfiguration(quantityIB, quantityCosPhiB, quantityPB);
        this.AddConfiguration(quantityIB, quantityPB, quantityEB);
        this.AddConfiguration(quantityIB, quantityCosPhiB, quantityPB, quantityEB);
      }
      return true;
    }

    /// <summary>
    /// P and E are removed here, and their fields are cleared after the base conversion, so
    /// QuantityP and SetCosPhiVisible no longer find them.
    /// </summary>
    protected override void BeginConvertToLabX()
    {
      RemoveQuantity(quantityPB);
      RemoveQuantity(quantityEB);
    }
    protected override void EndConvertToLabX()
    {
      base.EndConvertToLabX();
      quantityPB = null;
      quantityEB = null;
    }

    /// <summary>
    /// The voltage side draws a red signal socket and a blue ground, the current side the reverse.
    /// The symbol is tied to this instance only while its quantity is selected.
    /// </summary>
    internal override Rectangle DrawGraphic(BoxGraphics g)
    {
      if(AB==0)
      {
        g.DrawSymbol(g.SocketMobileU, SymbolStyle.Top, QuantityUA.Selected ? this : null);
        g.DrawSocket(g.SocketMobileU, Sockets.Red4mm, QuantityUA.Selected);
        g.DrawSocket(g.SocketMobileGnd, Sockets.Blue4mm, false);
      }
      else
      {
        g.DrawSymbol(g.SocketMobileI, SymbolStyle.Top, QuantityIB.Selected ? this : null);
        g.DrawSocket(g.SocketMobileI, Sockets.Blue4mm, QuantityIB.Selected);
        g.DrawSocket(g.SocketMobileGnd, Sockets.Red4mm, false);
      }
      if(!SensorBoxValid)
        g.DrawInvalid(g.FullRect);
      return g.FullRect;
    }

    /// <summary>
    /// Carries quantities of a replaced input over to this instance. Voltages go only to AB 0 and
    /// the flow box's current only to AB 1; the U/I boxes map to whichever side matches.
    /// </summary>
    internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
    {
      // U to UA
      Box524010 inputU10 = invalidInput as Box524010;
      Box524013 inputU13 = invalidInput as Box524013;
      Box524016AnalogIn inputU16 = invalidInput as Box524016AnalogIn;
      // Only sources whose maximum is within 30 V, the largest range here, are taken over.
      if(inputU10!=null && AB==0 && inputU10.QuantityU.Range.Max<=30)
      {
        list.Convert(inputU10.QuantityU, QuantityUA);
        QuantityUA.RangeIndex--; // to keep the DIN voltage range
      }
      if(inputU13!=null && AB==0 && inputU13.QuantityU.Range.Max<=30)
      {
        list.Convert(inputU13.QuantityU, QuantityUA);
        QuantityUA.RangeIndex-=2; // to keep the DIN voltage range
      }
      if(inputU16!=null && AB==0)
      {
        list.Convert(inputU16.QuantityUA, QuantityUA);
        QuantityUA.RangeIndex = 1; // DIN etc voltage range
      }
      // U/I to UA/IB
      Box524062 in62 = invalidInput as Box524062;
      Box5240621 in621 = invalidInput as Box5240621;
      if(in62!=null)
      {
        if(AB==0)
        {
          list.Convert(in62.QuantityU, QuantityUA);
        }
        else
        {
          list.Convert(in62.QuantityI, QuantityIB);
          // Moves one entry down the list, to the next smaller current range.
          QuantityIB.RangeIndex++;
        }
      }
      if(in621!=null)
      {
        if(AB==0)
        {
          list.Convert(in621.QuantityU, QuantityUA);
        }
        else
        {
          list.Convert(in621.QuantityI, QuantityIB);
          list.Convert(in621.QuantityCosPhi, QuantityCosPhiB);
        }
      }
      // other
      Box524438 inSP4 = invalidInput as Box524438;
      if(inSP4!=null && AB==0)
      {
        list.Convert(inSP4.QuantityU, QuantityUA);
      }
      Box52811 inPH = invalidInput as Box52811;
      if(inPH!=null && AB==0)
      {
        list.Convert(inPH.QuantityU, QuantityUA);
      }
      Box52812 inFlow = invalidInput as Box52812;
      if(inFlow!=null && AB==1)
      {
        list.Convert(inFlow.QuantityI, QuantityIB);
      }
    }

    internal override void OnAddedToCASSYIOs(bool translating)
    {
      myInputs.Add(this);
      SetCosPhiVisible(translating);
    }

    internal override void OnRemovedFromCASSYIOs(bool translating)
    {
      myInputs.Remove(this);
      SetCosPhiVisible(translating);
    }

    internal override void OnTranslateComplete()
    {
      SetCosPhiVisible(false);
    }

    public CASSYQuantity QuantityU
    {
      get
      {
        // Returns the first registered instance on the same CASSY that has U, or null while no
        // voltage side is added. The other lookups below work the same way.
        foreach(Box524005 input in myInputs)
          if(input.CASSY==CASSY && input.QuantityUA!=null)
            return input.QuantityUA;
        return null;
      }
    }

    internal CASSYQuantity QuantityI
    {
      get
      {
        foreach(Box524005 input in myInputs)
          if(input.CASSY==CASSY && input.QuantityIB!=null)
            return input.QuantityIB;
        return null;
      }
    }

    internal CASSYQuantity QuantityP
    {
      get
      {
        foreach(Box524005 input in myInputs)
          if(input.CASSY==CASSY && input.QuantityPB!=null)
            return input.QuantityPB;
        return null;
      }
    }

    internal CASSYQuantity QuantityCosPhi
    {
      get
      {
        foreach(Box524005 input in myInputs)
          if(input.CASSY==CASSY && input.QuantityCosPhiB!=null)
            return input.QuantityCosPhiB;
        return null;
      }
    }

    protected override void OnQuantitySelected(CASSYQuantity quantity)
    {
      // Selecting cos φ forces RMS mode on every instance of this CASSY, since cos φ is only made
      // visible when both sides use RMS.
      if(quantity!=null && quantity==QuantityCosPhiB)
      {
        foreach(Box524005 input in myInputs)
          if(input.CASSY==CASSY)
            input.Measurement = Measurement.Rms;
      }
      base.OnQuantitySelected(quantity);
    }

    private void SetCosPhiVisible(bool translating)
    {
      int n = 0, nRms = 0;
      foreach(var input in myInputs)
      {
        if(input.CASSY==CASSY && input.QuantityUA!=null && input.QuantityUA.Selected || input.CASSY==CASSY && input.QuantityIB!=null && input.QuantityIB.Selected)
        {
          CASSYQuantity q = input.SelectedQuantities[0];
          n++;
          if(q!=null && q.Measurement==Measurement.Rms)
            nRms++;
        }
      }
      foreach(var input in myInputs)
      {
        if(input.CASSY==CASSY && input.AB==1)
        {
          if(input.QuantityPB!=null)
          {
            input.QuantityPB.Visible = (n==2);
            if(!translating && !input.QuantityPB.Visible)
              input.QuantityPB.Selected = false;
          }
          input.QuantityCosPhiB.Visible = (nRms==2);
          if(!translating && !input.QuantityCosPhiB.Visible)
            input.QuantityCosPhiB.Selected = false;
          break;
        }
      }
    }

    protected override void OnMeasurementChanged()
    {
      base.OnMeasurementChanged();
      // Leaving RMS deselects cos φ on the current side of this CASSY.
      if(Measurement!=Measurement.Rms)
        foreach(Box524005 input in myInputs)
          if(input.CASSY==CASSY && input.AB==1)
            input.QuantityCosPhiB.Selected = false;
    }

    private void InitPMeasurementOrigin()
    {
      if(QuantityP is P524005 p)
        p.InitMeasurementOrigin();
    }
    private void InitPRange()
    {
      QuantityP?.InitRange();
    }
  }
}
