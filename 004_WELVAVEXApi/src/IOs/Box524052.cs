/*
 * Defines a sensor box that computes a saturation S, a concentration c and a temperature from the
 * box's two raw inputs. The concentration uses the saturation quantity's calibration factor and
 * offset, which it reads through its typed owner, so the saturation quantity must exist whenever
 * concentration values are converted. There are three configurations, and the temperature is in
 * every one of them. A subclass changes only the sensor-box number, the list of compatible devices
 * and the drawing.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;


namespace WELVAVEX.Api.IOs
{
  public class Box524052 : CASSYIO
  {
    #region Internal types

    class S524052 : CASSYQuantity, IRange, IMeasurement
    {
      #region Internal properties

      internal override CalibrationType CalibrationType { get { return CalibrationType.O2Factor; } }

      #endregion

      #region Construction

      public S524052(CASSYIO input)
        : base(input, Resources.QuantitySaturation, "S")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, CASSYRanges.Box1V | CASSYRanges.SD0,
                                 1.0, 0.0, 200.0, 50.0, 1, Units.Percent));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, CASSYRanges.Box1V | CASSYRanges.SD0,
                                  1.0, 0.0, 30.0, 10.0, 1, Units.Percent));
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Negates the first raw value, divides it by a linear term in the second and converts the
      /// result to percent; for example, xValue = -0.5 and yValue = 0 give 0.5 / 2.284 * 100, about
      /// 21.9 %.
      /// </summary>
      protected override double GetSensorBoxValue(double xValue, double yValue)
        { return -xValue / (2.284 + 1.769 * yValue) * 100.0; }

      #endregion
    }

    /// <summary>
    /// Typed on Box524052 so that Input exposes QuantityS, whose calibration this quantity uses.
    /// </summary>
    class c524052 : CASSYQuantity<Box524052>, IRange, IMeasurement
    {
      #region Construction

      public c524052(Box524052 input)
        : base(input, Resources.QuantityConcentration, "c")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, CASSYRanges.Box1V | CASSYRanges.SD0,
                                 1.0, 0.0, 20.0, 5.0, 2, Units.Milli + Units.GramPerLiter));
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Uses the same saturation term as S but keeps it as a fraction, applies S's calibration
      /// factor, and divides S's offset by 100 to bring it to that scale. The result is then
      /// multiplied by a cubic in yValue; at yValue = 0 the cubic is about -21.82 + 36.53 - 14.02 =
      /// 0.69.
      /// </summary>
      protected override double GetSensorBoxValue(double xValue, double yValue)
      {
        double factor = Input.QuantityS.Factor;
        double offset = Input.QuantityS.Offset;
        return (-xValue / (2.284 + 1.769 * yValue) * factor + offset / 100.0) *
          (-22.758 * Math.Pow(0.986 + yValue, 3.0) +
           37.57 * Math.Pow(0.986 + yValue, 2.0) -
           28.885 * yValue - 14.02);
      }

      #endregion
    }

    class T524052 : CASSYQuantity, IRange, IMeasurement
    {
      #region Internal properties

      internal override bool DefaultOpen { get { return false; } }

      #endregion

      #region Construction

      public T524052(CASSYIO input)
        : base(input, Resources.QuantityTemperature, "&J")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0,
                                 1.0, 0.0, 50.0, 10.0, 1, Units.DegreeCelsius));
      }

      #endregion

      #region Protected methods

      /// <summary>
      /// Depends only on xValue; xValue = 0 gives 76.923 * 0.986, about 75.85 °C.
      /// </summary>
      protected override double GetSensorBoxValue(double xValue, double yValue)
        { return 76.923 * (0.986 + xValue); }

      #endregion
    }

    #endregion

    #region Private fields

    private CASSYQuantity quantityS;
    private CASSYQuantity quantityC;
    private CASSYQuantity quantityT;

    #endregion

    #region Public properties

    public CASSYQuantity QuantityS { get { return quantityS; } }
    public CASSYQuantity QuantityC { get { return quantityC; } }
    public CASSYQuantity QuantityT { get { return quantityT; } }

    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      { get { return SensorsPocketMobileCollection; } }

    #endregion

    #region Construction

    public Box524052(CASSY cassy, int ab)
      : this(cassy, ab, 524052)
    {
    }

    /// <summary>
    /// Protected so that a subclass can pass its own sensorBox number and still get the same
    /// quantities and configurations.
    /// </summary>
    protected Box524052(CASSY cassy, int ab, int sensorBox)
      : base(cassy, ab, sensorBox)
    {
      // S is created before c, because c's conversion reads Input.QuantityS.
      quantityS = new S524052(this);
      quantityC = new c524052(this);
      quantityT = new T524052(this);

      // No configuration contains both S and c, and the temperature is part of every
      // configuration.
      AddConfiguration(quantityS, quantityT);
      AddConfiguration(quantityC, quantityT);
      AddConfiguration(quantityT);
    }

    #endregion

    #region Internal methods

    internal override Rectangle DrawGraphic(BoxGraphics g)
      { return g.DrawStandardBox(this, Boxes.DinBox); }

    /// <summary>
    /// The as cast yields null when the old input is not a Box524052; a Box5240521 also matches
    /// because it is a subclass.
    /// </summary>
    internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
      { ConvertAllQuantitiesFrom(invalidInput as Box524052, list); }

    #endregion
  }

  public class Box5240521 : Box524052
  {
    #region Public properties

    /// <summary>
    /// Extends the base list with two more device types.
    /// </summary>
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      { get { return GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiC, CASSYTypes.UmiB); } }

    #endregion

    #region Construction

    public Box5240521(CASSY cassy, int ab)
      : base(cassy, ab, 5240521)
    {
    }

    #endregion

    #region Internal methods

    internal override Rectangle DrawGraphic(BoxGraphics g)
      { return g.DrawStandardBox(this, Boxes.DinSensorS); }

    #endregion
  }
}
