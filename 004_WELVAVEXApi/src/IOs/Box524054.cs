/*
 * Defines two voltage-input boxes, each with a single fast-oscilloscope voltage quantity that
 * forms the box's only configuration. Box524054 measures in volts over three ranges and draws its
 * own socket layout. Box524055 measures in millivolts over seven ranges, adds RMS measurement and
 * starts on the ±100 mV range.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;


namespace WELVAVEX.Api.IOs
{
  public class Box524054 : CASSYIO
  {
    #region Internal types

    /// <summary>
    /// Auto-ranging voltage with three ranges symmetric about zero, listed widest first: ±8 V, ±3 V
    /// and ±1 V.
    /// </summary>
    class U524054 : CASSYQuantity, IAutoRange, IMeasurement, IOrigin
    {
      #region Public properties

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      #endregion

      #region Construction

      public U524054(CASSYIO input)
        : base(input, Resources.QuantityVoltage, "U")
      {
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 10.0,
                                 -8.0, 8.0, 5.0, 2, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 10.0,
                                 -3.0, 3.0, 1.0, 3, Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 10.0,
                                 -1.0, 1.0, 0.5, 3, Units.Volt));
      }

      #endregion
    }

    #endregion

    #region Private fields

    private CASSYQuantity quantityU;

    #endregion

    #region Public properties

    public CASSYQuantity QuantityU { get { return quantityU; } }
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      { get { return SensorsPocketMobileCollection; } }

    #endregion

    #region Construction

    public Box524054(CASSY cassy, int ab)
      : base(cassy, ab, 524054)
    {
      quantityU = new U524054(this);
      AddConfiguration(quantityU);
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Draws the small box, a symbol and six sockets, and returns SmallBox as the area it occupies.
    /// </summary>
    internal override Rectangle DrawGraphic(BoxGraphics g)
    {
      g.DrawBox(g.SmallBox, SensorBoxValid);
      g.DrawSymbol(g.SocketU - g.X19mmDiv2, SymbolStyle.Right, this);
      g.DrawSocket(g.SocketI + g.X19mmDiv2 - g.Y19mm, Sockets.Red4mm, false);
      g.DrawSocket(g.SocketI - g.X19mmDiv2 - g.Y19mm, Sockets.Red4mm, false);
      g.DrawSocket(g.SocketI - g.X19mmDiv2, Sockets.Red4mm, false);
      // Only the voltage socket and the ground socket left of centre get true as their last
      // argument, and only while at least one quantity is selected; the other four sockets always
      // get false.
      g.DrawSocket(g.SocketU - g.X19mmDiv2, Sockets.Red4mm,
                   SelectedQuantities.Count > 0);
      g.DrawSocket(g.SocketGnd - g.X19mmDiv2, Sockets.Blue4mm,
                   SelectedQuantities.Count > 0);
      g.DrawSocket(g.SocketGnd + g.X19mmDiv2, Sockets.Blue4mm, false);
      return g.SmallBox;
    }

    #endregion
  }

  public class Box524055 : CASSYIO
  {
    #region Internal types

    /// <summary>
    /// Same as U524054, except that it is also marked for RMS measurement and its ranges are in
    /// millivolts.
    /// </summary>
    class U524055 : CASSYQuantity, IAutoRange, IRmsMeasurement, IMeasurement, IOrigin
    {
      #region Public properties

      public override bool IsFastOscilloscopeChannel { get { return true; } }

      #endregion

      #region Construction

      public U524055(CASSYIO input)
        : base(input, Resources.QuantityVoltage, "U")
      {
        // The ranges shrink from ±1000 mV to ±1 mV, and each pairs a box flag with an SD flag. The
        // second argument steps through 1000, 100, 10 and 1 as the SD flag changes.
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1000.0,
                                 -1000.0, 1000.0, 500.0, 0, Units.Milli + Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 1000.0,
                                 -300.0, 300.0, 100.0, 1, Units.Milli + Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 100.0,
                                 -100.0, 100.0, 50.0, 1, Units.Milli + Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 100.0,
                                 -30.0, 30.0, 10.0, 2, Units.Milli + Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 10.0,
                                 -10.0, 10.0, 5.0, 2, Units.Milli + Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD10, 10.0,
                                 -3.0, 3.0, 1.0, 3, Units.Milli + Units.Volt));
        Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 1.0,
                                 -1.0, 1.0, 0.5, 3, Units.Milli + Units.Volt));
        // Index 2 is the third range added, ±100 mV with Box1V | SD0, so a new quantity starts
        // there rather than on the widest range.
        RangeIndex = 2;
      }

      #endregion
    }

    #endregion

    #region Private fields

    private CASSYQuantity quantityU;

    #endregion

    #region Public properties

    public CASSYQuantity QuantityU { get { return quantityU; } }
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      { get { return SensorsPocketMobileCollection; } }

    #endregion

    #region Construction

    public Box524055(CASSY cassy, int ab)
      : base(cassy, ab, 524055)
    {
      quantityU = new U524055(this);
      AddConfiguration(quantityU);
    }

    #endregion

    #region Internal methods

    internal override Rectangle DrawGraphic(BoxGraphics g)
      { return g.DrawStandardBox(this, Boxes.Two4mmBox); }

    #endregion
  }
}
