/*
 * Detects whether sensor box 524005 is present by reading a NiCrNi temperature from the CASSY;
 * SensorBoxValid compares the result with the sensor box passed by the constructor.
 */
using System;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
  public class NoTypeKInput524005 : CASSYIO
  {
    #region properties
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs => GetCASSYTypesCollection(CASSYTypes.Mobile2);
    #endregion

    #region constructors
    protected NoTypeKInput524005(CASSY cassy, int sensorBox) : base(cassy, 4, sensorBox)
    {
    }
    public NoTypeKInput524005(CASSY cassy) : base(cassy, 4, -1)
    {
    }
    #endregion

    internal override int SetSensorBoxValid()
    {
      try
      {
        var nicrni = CASSY as INiCrNi;
        // The high-temperature reading is used only when the first selected quantity is on range
        // SD0.
        CASSYQuantity quantity = (SelectedQuantities.Count>0) ? SelectedQuantities[0] : null;
        double temp;
        if(quantity!=null && quantity.Range.Range1==CASSYRanges.SD0)
          temp = nicrni.NiCrNiHighTemperature;
        else
          temp = nicrni.NiCrNiLowTemperature;
        // A positive temperature or no over-range identifies box 524005; otherwise −1 is returned.
        int nValid = (temp>0 || !CASSY.OverRange) ? 524005 : -1;
        SensorBoxValid = (SensorBox==nValid);
        return nValid;
      }
      catch(CASSYException)
      {
        // On a device error the current SensorBox is returned and SensorBoxValid is left as it
        // was.
        return SensorBox;
      }
    }
  }
}
