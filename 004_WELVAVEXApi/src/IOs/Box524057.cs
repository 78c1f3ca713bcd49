/*
 * Defines two climate boxes. Box5240572 reads relative humidity and temperature. Its nested
 * quantities step through a small state counter across successive SetMeasuredValue calls,
 * switching between input settings, and hold the box's PendingQuantity until a read succeeds or
 * times out. Box524057 reuses those nested quantities for humidity and its first temperature, adds
 * a thermistor temperature, illuminance and absolute pressure, and routes climate calibration data
 * through its private GetClimateData and SetClimateData. The humidity quantity also decides the
 * temperature calibration: it stores that value in TempCalibration, and the temperature quantity
 * copies it from there.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;


namespace WELVAVEX.Api.IOs
{
  public class Box524057 : CASSYIO
  {
    #region Internal types

    /// <summary>
    /// Adds IClimateData to the shared humidity quantity by forwarding both calls to Input cast to
    /// Box524057.
    /// </summary>
    class rH524057 : Box5240572.rH5240572, IClimateData
    {
      #region Construction

      public rH524057(CASSYIO input)
        : base(input)
      {
      }

      #endregion

      #region Public methods

      public double[] GetClimateData()
        { return (Input as Box524057).GetClimateData(); }
      public void SetClimateData(double[] calValues)
        { (Input as Box524057).SetClimateData(calValues); }

      #endregion
    }

    class T1_524057 : Box5240572.T5240572, IClimateData
    {
      #region Construction

      /// <summary>
      /// Passing true selects the climate-box symbol and the -20 to 120 °C range in T5240572.
      /// </summary>
      public T1_524057(CASSYIO input)
        : base(input, true)
      {
      }

      #endregion

      #region Public methods

      public double[] GetClimateData()
        { return (Input as Box524057).GetClimateData(); }
      public void SetClimateData(double[] calValues)
        { (Input as Box524057).SetClimateData(calValues); }

      #endregion
    }

    class T2_524057 : CASSYQuantity, IRange, IMeasurement, IOrigin
    {
      #region Construction

      public T2_524057(CASSYIO input)
        : base(input, Resources.QuantityTemperature, "&J2")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V,
                                 1.0, -20.0, 120.0, 20.0, 1, Units.DegreeCelsius));
      }

      #endregion

      #region Protected methods

      protected override double GetSensorBoxValue(double xValue, double yValue)
        { return CASSYQuantity.Thermistor5K.ToTemperature524057(xValue); }

      #endregion
    }

    class E524057 : CASSYQuantity, IAutoRange, IMeasurement
    {
      /// <summary>
      /// Clamps negative raw values to 0 before the base conversion, so a negative input gives the
      /// same result as zero input.
      /// </summary>
      protected override double GetSensorBoxValue(double xValue, double yValue)
        { return base.GetSensorBoxValue(xValue > 0.0 ? xValue : 0.0, yValue); }

      #region Internal properties

      internal override CalibrationType CalibrationType { get { return CalibrationType.Lux; } }

      #endregion

      #region Construction

      public E524057(CASSYIO input)
        : base(input, Resources.QuantityIlluminance, "E")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1,
                                 200.0, 0.0, 200.0, 50.0, 1, Units.Kilo + Units.Lux));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1,
                                 200.0, 0.0, 60.0, 10, 2, Units.Kilo + Units.Lux));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD1,
                                 200.0, 0.0, 20.0, 5.0, 2, Units.Kilo + Units.Lux));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD1,
                                 200.0, 0.0, 6.0, 1.0, 3, Units.Kilo + Units.Lux));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | CASSYRanges.SD1,
                                 200.0, 0.0, 2.0, 0.5, 3, Units.Kilo + Units.Lux));
      }

      #endregion
    }

    class p524057 : CASSYQuantity, IAutoRange, IMeasurement
    {
      #region Construction

      public p524057(CASSYIO input)
        : base(input, Resources.QuantityAbsolutePressure, "p")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD10,
                                 2000.0, 400.0, 1600.0, 250.0, 0, Units.Hecto + Units.Pascal));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD10,
                                 2000.0, 800.0, 1200.0, 100.0, 1, Units.Hecto + Units.Pascal));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD10,
                                 2000.0, 940.0, 1060.0, 25.0, 1, Units.Hecto + Units.Pascal));
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Offset by 1000 hPa: xValue = 0 reads 1000 in every range, and the active range's BoxScale
      /// sets the slope.
      /// </summary>
      protected override double GetSensorBoxValue(double xValue, double yValue)
        { return 1000.0 + Range.BoxScale * xValue; }

      #endregion
    }

    #endregion

    #region Private fields

    private CASSYQuantity quantityRH;
    private CASSYQuantity quantityT1;
    private CASSYQuantity quantityT2;
    private CASSYQuantity quantityE;
    private CASSYQuantity quantityP;

    #endregion

    #region Public properties

    public CASSYQuantity QuantityRH { get { return quantityRH; } }
    public CASSYQuantity QuantityT1 { get { return quantityT1; } }
    public CASSYQuantity QuantityT2 { get { return quantityT2; } }
    public CASSYQuantity QuantityE { get { return quantityE; } }
    public CASSYQuantity QuantityP { get { return quantityP; } }
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      { get { return SensorsPocketMobileCollection; } }
    internal override double DefaultOscilloscopeInterval { get { return 1.0; } }

    #endregion

    #region Construction

    public Box524057(CASSY cassy, int ab)
      : base(cassy, ab, 524057)
    {
      quantityRH = new rH524057(this);
      quantityT1 = new T1_524057(this);
      quantityT2 = new T2_524057(this);
      quantityE = new E524057(this);
      quantityP = new p524057(this);

      // Humidity and T1 always appear together, and T2 and E never share a configuration, which
      // matches their shared right-hand socket in DrawGraphic.
      AddConfiguration(quantityRH, quantityT1);
      AddConfiguration(quantityRH, quantityT1, quantityT2);
      AddConfiguration(quantityRH, quantityT1, quantityE);
      AddConfiguration(quantityRH, quantityT1, quantityP);
      AddConfiguration(quantityRH, quantityT1, quantityT2, quantityP);
      AddConfiguration(quantityRH, quantityT1, quantityE, quantityP);
      AddConfiguration(quantityT2, quantityP);
      AddConfiguration(quantityE, quantityP);
      AddConfiguration(quantityT2);
      AddConfiguration(quantityE);
      AddConfiguration(quantityP);
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Only channelIndex is used; the values 0 to 4 map to the five quantities in constructor
    /// order, and any other value returns null.
    /// </summary>
    protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex,
                                                                    int quantityIndex, int rangeIndex)
    {
      switch (channelIndex) {
        case 0:  return QuantityRH;
        case 1:  return QuantityT1;
        case 2:  return QuantityT2;
        case 3:  return QuantityE;
        case 4: return QuantityP;
        default: return null;
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// On a device error, returns four zeros, the same length that the humidity quantity reads as
    /// entries 0 to 3.
    /// </summary>
    private double[] GetClimateData()
    {
      try {
        return CASSY.GetClimateData(AB);
      }
      catch (CASSYException) {
        return new double[4];
      }
    }

    /// <summary>
    /// After the write, humidity re-reads its calibration before T1 does, because T1 copies
    /// TempCalibration from humidity. If the write throws, both re-reads are skipped and the
    /// exception is swallowed.
    /// </summary>
    private void SetClimateData(double[] value)
    {
      try {
        CASSY.SetClimateData(AB, value);
        QuantityRH.ReadCalibration();
        QuantityT1.ReadCalibration();
      }
      catch (CASSYException) {
      }
    }

    #endregion

    #region Internal methods

    internal override Rectangle DrawGraphic(BoxGraphics g)
    {
      g.DrawBox(g.SmallBox, SensorBoxValid);
      g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
      // The left DIN socket is marked while humidity or T1 is selected, and the right one while T2
      // or E is selected.
      g.DrawSocket(g.SocketU - g.X19mmDiv2, Sockets.Din,
                   QuantityRH.Selected || QuantityT1.Selected);
      g.DrawSocket(g.SocketU + g.X19mmDiv2, Sockets.Din,
                   QuantityT2.Selected || QuantityE.Selected);
      return g.SmallBox;
    }

    internal override bool Select(BoxGraphics g, Point pos, bool set)
    {
      // A click left of the voltage socket selects humidity, and any other click selects T2; the
      // method always reports the click as handled.
      if (pos.X < g.SocketU.X)
        Select(quantityRH, set);
      else
        Select(quantityT2, set);
      return true;
    }

    internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
    {
      Box5240572 oldInput572 = invalidInput as Box5240572;
      Box5240573 oldInput573 = invalidInput as Box5240573;
      if (oldInput572 != null) {
        list.Convert(oldInput572.QuantityRH, QuantityRH);
        list.Convert(oldInput572.QuantityT, QuantityT1);
      }
      if (oldInput573 != null) {
        list.Convert(oldInput573.QuantityRH, QuantityRH);
        list.Convert(oldInput573.QuantityT, QuantityT1);
        list.Convert(oldInput573.QuantityE, QuantityE);
        // E has five ranges, so a converted index past the last one is clamped to 4.
        if (QuantityE.RangeIndex >= QuantityE.Ranges.Count)
          QuantityE.RangeIndex = QuantityE.Ranges.Count - 1;
        list.Convert(oldInput573.QuantityP, QuantityP);
      }
    }

    #endregion
  }

  public class Box5240572 : CASSYIO
  {
    #region Internal types

    internal class rH5240572 : CASSYQuantity, IRange
    {
      #region Private fields

      private int humRef;
      private Calibration tempCalibration;

      #endregion
      #region Internal properties

      internal Calibration TempCalibration { get { return tempCalibration; }
                                             set { tempCalibration = value; }}

      #endregion

      #region Construction

      public rH5240572(CASSYIO input)
        : base(input, Resources.QuantityRelativeHumidity, "rH")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 0.0, 100.0, 25.0, 1, Units.Percent));
      }

      #endregion

      #region Internal methods

      /// <summary>
      /// Entries 0 and 1 decide this quantity's calibration, and entries 2 and 3 decide the
      /// temperature's. A zero in either entry of a pair means None, and a device error sets both
      /// to None.
      /// </summary>
      internal override void ReadCalibration()
      {
        base.ReadCalibration();
        try {
          double[] calValues = CASSY.GetClimateData(AB);
          Calibration = calValues[0] == 0.0 || calValues[1] == 0.0 ?
                        Api.IOs.Calibration.None : Api.IOs.Calibration.Factory;
          TempCalibration = calValues[2] == 0.0 || calValues[3] == 0.0 ?
                            Api.IOs.Calibration.None : Api.IOs.Calibration.Factory;
        }
        catch (CASSYException) {
          Calibration = Api.IOs.Calibration.None;
          TempCalibration = Api.IOs.Calibration.None;
        }
      }

      /// <summary>
      /// Each call takes one step of a four-state cycle. State 0 issues GetInput with SD1 and then
      /// reads humidity; state 2 does the same with SD10. As a result, successive successful calls
      /// switch between the two settings.
      /// </summary>
      internal override void SetMeasuredValue()
      {
        // Claims the box's pending slot and starts the timeout only when the slot is free.
        if (Input.PendingQuantity == null) {
          Input.PendingQuantity = this;
          StartTimeout();
        }
        try {
          switch (humRef) {
            case 0:
              CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD1);
              goto case 1;
            // humRef is set to the reading state before the read, so that a failed read resumes
            // here without issuing GetInput again.
            case 1:
              humRef = 1;
              MeasuredValue = CASSY.GetClimateHumidity(AB);
              humRef = 2;
              break;
            case 2:
              CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD10);
              goto case 3;
            case 3:
              humRef = 3;
              MeasuredValue = CASSY.GetClimateHumidity(AB);
              humRef = 0;
              break;
          }
          Input.PendingQuantity = null;
        } catch (CASSYException) {
          // Before the 0.5 timeout, the method returns with the slot still claimed and the state
          // kept, so the next call retries the same step.
          if (!IsTimeout(0.5))
            return;
          Input.PendingQuantity = null;
          // On timeout the slot is freed and NaN is reported. The cycle skips ahead: state 1 moves
          // to 2, and any other state moves to 0.
          humRef = humRef == 1 ? 2 : 0;
          MeasuredValue = double.NaN;
        }
      }
      #endregion
    }

    internal class T5240572 : CASSYQuantity, IRange, IMeasurement, IOrigin
    {
      #region Private fields

      private int tempRef;
      private bool ntcValid;

      #endregion

      #region Construction

      /// <summary>
      /// The climate-box variant uses the symbol &amp;J1 and -20 to 120 °C; otherwise the symbol is
      /// &amp;J and the range is -40 to 80 °C.
      /// </summary>
      public T5240572(CASSYIO input, bool climateBox)
        : base(input, Resources.QuantityTemperature, climateBox ? "&J1" : "&J")
      {
        if (climateBox)
          Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0,
                                   1.0, -20.0, 120.0, 20.0, 1, Units.DegreeCelsius));
        else
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0,
                                  1.0, -40.0, 80.0, 20.0, 1, Units.DegreeCelsius));
      }

      #endregion

      #region Internal methods
      
      /// <summary>
      /// Copies TempCalibration from the owner's humidity quantity for either box type, so the
      /// humidity quantity's ReadCalibration must run first for the value to be current.
      /// </summary>
      internal override void ReadCalibration()
      {
        Box524057 o524057 = Input as Box524057;
        Box5240572 o5240572 = Input as Box5240572;
        if (o524057 != null)
          Calibration = (o524057.QuantityRH as rH5240572).TempCalibration;
        if (o5240572 != null)
          Calibration = (o5240572.QuantityRH as rH5240572).TempCalibration;
      }

      internal override void SetMeasuredValue()
      {
        if (Input.PendingQuantity == null) {
          Input.PendingQuantity = this;
          StartTimeout();
        }
        try {
          switch (tempRef) {
            // State 0 first tries the thermistor through base.SetMeasuredValue; ntcValid can
            // become true only in GetSensorBoxValue during that call.
            case 0:
              ntcValid = false;
              double oldValue = MeasuredValue;
              base.SetMeasuredValue();
              // If the thermistor reading is invalid and the base call left the slot free, this
              // branch reclaims the slot, restores the previous value and reads the copied
              // calibration. It then falls through to read the climate temperature as in state 1.
              if (!ntcValid && Input.PendingQuantity == null) {
                Input.PendingQuantity = this;
                MeasuredValue = oldValue;
                ReadCalibration();
              }
              else {
                // Otherwise the method returns with tempRef still 0, so the next call tries the
                // thermistor again. A valid thermistor value uses the base calibration.
                if (ntcValid)
                  base.ReadCalibration();
                return;
              }
              goto case 1;
            case 1:
              tempRef = 1;
              MeasuredValue = CASSY.GetClimateTemperature(AB);
              tempRef = 2;
              break;
            case 2:
              // State 2 issues GetInput with Box1V again before the second climate temperature
              // read; on success, tempRef returns to 0.
              CASSY.GetInput(AB, CASSYRanges.Box1V);
              goto case 3;
            case 3:
              tempRef = 3;
              MeasuredValue = CASSY.GetClimateTemperature(AB);
              tempRef = 0;
              break;
          }
          Input.PendingQuantity = null;
        } catch (CASSYException) {
          if (!IsTimeout(0.5))
            return;
          Input.PendingQuantity = null;
          // Uses the same timeout handling as humidity: state 1 moves to 2, and any other state
          // moves to 0.
          tempRef = tempRef == 1 ? 2 : 0;
          MeasuredValue = double.NaN;
        }
      }

      #endregion

      #region Protected methods

      protected override double GetSensorBoxValue(double xValue, double yValue)
      {
        double t = CASSYQuantity.Thermistor5K.ToTemperature524057(xValue);
        // A NaN from the conversion marks the thermistor as invalid for SetMeasuredValue.
        ntcValid = !double.IsNaN(t);
        return t;
      }

      #endregion
    }

    #endregion

    #region Private fields

    private CASSYQuantity quantityRH;
    private CASSYQuantity quantityT;

    #endregion

    #region Public properties

    public CASSYQuantity QuantityRH { get { return quantityRH; } }
    public CASSYQuantity QuantityT { get { return quantityT; } }
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
     { get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiC, CASSYTypes.UmiB); } }
    internal override double DefaultOscilloscopeInterval { get { return 1.0; } }

    #endregion

    #region Construction

    public Box5240572(CASSY cassy, int ab)
      : base(cassy, ab, 5240572)
    {
      quantityRH = new rH5240572(this);
      quantityT = new T5240572(this, false);
      // The box's only configuration measures humidity and temperature together.
      AddConfiguration(quantityRH, quantityT);
    }

    #endregion

    #region Protected methods

    protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex,
                                                                    int quantityIndex, int rangeIndex)
    {
      switch (channelIndex) {
        case 0:  return QuantityRH;
        case 1:  return QuantityT;
        default: return null;
      }
    }
    #endregion

    #region Internal methods

    internal override Rectangle DrawGraphic(BoxGraphics g)
      { return g.DrawStandardBox(this, Boxes.DefaultSensorS); }

    /// <summary>
    /// Maps humidity and the first temperature of a Box524057, or humidity and temperature of a
    /// Box5240573; any other input is ignored.
    /// </summary>
    internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
    {
      Box524057 oldInput524057 = invalidInput as Box524057;
      Box5240573 oldInput5240573 = invalidInput as Box5240573;
      if (oldInput524057 != null) {
        list.Convert(oldInput524057.QuantityRH, QuantityRH);
        list.Convert(oldInput524057.QuantityT1, QuantityT);
      }
      if (oldInput5240573 != null) {
        list.Convert(oldInput5240573.QuantityRH, QuantityRH);
        list.Convert(oldInput5240573.QuantityT, QuantityT);
      }
    }

    #endregion
  }
}
