/*
 * Adds a single temperature quantity to the sensor-box check and expects box 524005. The first
 * range code of the selected range picks the reading: None gives the NiCrNi low-temperature value,
 * SD0 the high-temperature value and SD1 the NTC value.
 */
using System;
using System.Linq;

namespace WELVAVEX.Api.IOs
{
  public class TypeKInput524005 : NoTypeKInput524005
  {

    #region fields
    private CASSYQuantity quantityT;
    #endregion

    #region Quantity
    private class T524005 : CASSYQuantity, IRange, IOrigin, ICalibration
    {
      /// <summary>
      /// Appending the CASSY index keeps symbols distinct across several devices.
      /// </summary>
      public override string Symbol => "&J" + String.Format("_{0}", CASSY.Index);
      public T524005(CASSYIO input) : base(input, Properties.Resources.QuantityTemperature, "&J")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.None,  CASSYRanges.None, 1, -200.0,    50.0, 50, 1, Units.DegreeCelsius));
        Ranges.Add(new CASSYRange(CASSYRanges.None,  CASSYRanges.None, 1,  -20.0,   120.0, 50, 1, Units.DegreeCelsius));
        Ranges.Add(new CASSYRange(CASSYRanges.None,  CASSYRanges.None, 1, -100.0,   200.0, 100, 1, Units.DegreeCelsius));
        Ranges.Add(new CASSYRange(CASSYRanges.SD0,   CASSYRanges.None, 1,    0.0,  1200.0, 500, 0, Units.DegreeCelsius));
        Ranges.Add(new CASSYRange(CASSYRanges.None,  CASSYRanges.None, 1,    0.0,    40.0, 10, 1, Units.DegreeCelsius));
        // The default range is −20 … 120 °C, read in Mean mode.
        RangeIndex = 1;
        Measurement = Measurement.Mean;
      }
      internal override void SetMeasuredValue()
      {
        // The flags are reset first, so a device error leaves them false.
        OverRange = false;
        UnderRange = false;
        var nicrni = CASSY as INiCrNi;
        try
        {
          double value = Double.NaN;
          switch(Range.Range1)
          {
          case CASSYRanges.None:
            value = nicrni.NiCrNiLowTemperature;
            break;
          case CASSYRanges.SD0:
            value = nicrni.NiCrNiHighTemperature;
            break;
          case CASSYRanges.SD1:
            value = nicrni.NtcTemperature;
            break;
          }
          OverRange = CASSY.OverRange;
          UnderRange = CASSY.UnderRange;
          // Same rule as the sensor-box check: a non-positive reading during over-range becomes
          // NaN.
          if(value>0 || !OverRange)
            MeasuredValue = value;
          else
            MeasuredValue = Double.NaN;
        }
        catch(CASSYException)
        {
          MeasuredValue = Double.NaN;
        }
      }
    }
    #endregion

    #region properties
    public CASSYQuantity QuantityT => quantityT;
    #endregion

    #region constructors
    /// <summary>
    /// Passing 524005 makes SensorBoxValid true only when detection finds that box.
    /// </summary>
    public TypeKInput524005(CASSY cassy) : base(cassy, 524005)
    {
      quantityT = new T524005(this);
      AddConfiguration(quantityT);
    }
    #endregion
  }
}
