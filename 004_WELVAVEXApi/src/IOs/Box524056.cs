/*
 * Defines a box that measures volume flux, with an optional volume quantity integrated from the
 * flux. The volume exists only when the box is built with labm set, or after
 * ConvertQuantitiesToLabm. BeginConvertToLabX removes it again and EndConvertToLabX clears the
 * field, so QuantityV may be null. Taring the flux calls DoSD2Compensation and targets zero.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;


namespace WELVAVEX.Api.IOs
{
  public class Box524056 : CASSYIO
  {
    #region Internal types

    class dV524056 : CASSYQuantity, IRange, IMeasurement, IOrigin, ITare
    {
      #region Public properties

      public Tare Tare { get { return IOs.Tare.ToZero; } }
      public override bool IsFastOscilloscopeChannel { get { return true; } }

      #endregion

      #region Public methods

      public void DoTare()
        { DoSD2Compensation(); }

      #endregion

      #region Construction

      public dV524056(CASSYIO input)
        : base(input, Resources.QuantityVolumeFlux, "dV")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0,
                                 -14.0, 14.0, 5.0, 1, Units.LiterPerSecond));
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Maps the raw value to flow with a power law whose exponent shrinks as the magnitude grows.
      /// The sign is flipped, and the two branches use 0.9991 and 0.97, so the curve is not
      /// symmetric. Each branch gives Math.Pow a positive base, and xValue = 0 passes through as 0.
      /// Example: xValue = -0.01 gives base 0.433, exponent about 0.786 and a result of about 0.518
      /// L/s.
      /// </summary>
      protected override double GetSensorBoxValue(double xValue, double yValue)
      {
        if (xValue < 0.0) {
          xValue = 0.9991 * Math.Pow(-43.3 * xValue,
                   0.8 - Math.Pow(-43.3 * xValue, 0.4) / 50.0);
        } else if (xValue > 0.0) {
          xValue = -0.97 * Math.Pow(43.3 * xValue,
                   0.8 - Math.Pow(43.3 * xValue, 0.4) / 50.0);
        }
        return xValue;
      }

      #endregion
    }

    /// <summary>
    /// Integrates the flux quantity passed to it; both of its ranges use CASSYRanges.Unchanged
    /// instead of a box flag.
    /// </summary>
    class V524056 : CASSYIntegrationQuantity, IRange, IOrigin
    {
      #region Construction

      public V524056(CASSYQuantity sourceQuantity)
        : base(sourceQuantity, Resources.QuantityVolume, "V")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0,
                                 -10.0, 10.0, 5.0, 1, Units.Liter));
        Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0,
                                 -5.0, 5.0, 1.0, 1, Units.Liter));
      }

      #endregion
    }

    #endregion

    #region Private fields

    private CASSYQuantity quantityDV;
    private CASSYQuantity quantityV;

    #endregion

    #region Public properties

    public CASSYQuantity QuantityDV { get { return quantityDV; } }
    public CASSYQuantity QuantityV { get { return quantityV; } }
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      { get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiB); } }
    internal override double DefaultOscilloscopeInterval { get { return 0.02; } }
    internal override Measurement DefaultMeasurement { get { return Measurement.Normal; } }

    #endregion

    #region Construction

    public Box524056(CASSY cassy, int ab)
      : this(cassy, ab, false)
    {
    }

    public Box524056(CASSY cassy, int ab, bool labm)
      : base(cassy, ab, 524056)
    {
      quantityDV = new dV524056(this);
      // Without labm, quantityV stays null and only the flux-only configuration is added.
      if (labm)
        quantityV = new V524056(quantityDV);

      AddConfiguration(quantityDV);
      if (labm)
        AddConfiguration(quantityDV, quantityV);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Always reports success after creating the volume quantity and adding its configuration
    /// together with the flux.
    /// </summary>
    public override bool ConvertQuantitiesToLabm()
    {
      quantityV = new V524056(quantityDV);
      AddConfiguration(quantityDV, quantityV);
      return true;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// The volume quantity is removed before the base conversion runs; the field is cleared only
    /// afterwards, in EndConvertToLabX.
    /// </summary>
    protected override void BeginConvertToLabX()
      { RemoveQuantity(quantityV); }

    protected override void EndConvertToLabX()
    {
      base.EndConvertToLabX();
      quantityV = null;
    }

    #endregion

    #region Internal methods

    internal override Rectangle DrawGraphic(BoxGraphics g)
      { return g.DrawStandardBox(this, Boxes.DefaultBox); }

    internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
    {
      // Only a Box524038 is converted, by mapping its flux to this box's flux; for any other input
      // the list is left untouched.
      Box524038 oldInput = invalidInput as Box524038;
      if (oldInput != null)
        list.Convert(oldInput.QuantityDV, QuantityDV);
    }

    #endregion
  }
}
