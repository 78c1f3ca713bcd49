/*
 * Holds one measuring range of a CASSY channel: device range codes, box calibration offset and
 * scale, displayed bounds, a scale, the number of decimals, and a unit with an optional comment.
 * Each setter raises RangeChanged only on a real change, and SetRange updates five values with one
 * event. GetDisplayedMin and GetDisplayedMax adjust the bounds for peak, RMS and AC measurements
 * and for an axis origin at either side; ToString and ToShortString format them. A small quantity
 * base class at the end shortens symbols by their trailing index.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WELVAVEX.Api.IOs
{
  public class CASSYRange
  {
    #region Fields

    /// <summary>
    /// Device range codes; three of the four constructors use one code for both, and
    /// SetRange(CASSYRanges) sets both together.
    /// </summary>
    private CASSYRanges range1;
    private CASSYRanges range2;
    private double boxOffset;
    private double boxScale;
    private double min;
    private double max;
    private double scale;
    private int dec;
    private string unit;
    private string comment;

    #endregion Fields

    #region Properties

    [Browsable(false)]
    public CASSYRanges Range1 { get { return range1; } }

    [Browsable(false)]
    public CASSYRanges Range2 { get { return range2; } }

    [Browsable(false)]
    public double BoxOffset { get { return boxOffset; } internal set { boxOffset = value; } }

    [Browsable(false)]
    public double BoxScale { get { return boxScale; } internal set { boxScale = value; } }

    [Browsable(false)]
    public double Min { get { return min; } set { SetMin(value); } }

    [Browsable(false)]
    public double Max { get { return max; } set { SetMax(value); } }

    [Browsable(false)]
    public double Width { get { return max - min; } }

    [Browsable(false)]
    public double Scale { get { return scale; } set { SetScale(value); } }

    [Browsable(false)]
    public int Dec { get { return dec; } set { SetDec(value); } }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public double Precision { get { return Math.Pow(10, -Dec); } set { SetPrecision(value); } }

    [Browsable(false)]
    public string Unit { get { return unit; } internal set { SetUnit(value); } }

    [Browsable(false)]
    public string Comment { get { return comment; } }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Range without decimals and unit, e.g. a channel count.
    /// </summary>
    public CASSYRange(CASSYRanges r1, double boxScale, double min, double max, double scale) : this(r1, r1, boxScale, min, max, scale, 0, Units.None) { }

    public CASSYRange(CASSYRanges r1, double boxScale, double min, double max, double scale, int dec, string unit) : this(r1, r1, boxScale, min, max, scale, dec, unit) { }

    /// <summary>
    /// Range with a preset box calibration: when <paramref name="calibrated"/> is set, the box offset
    /// and the box scale become <paramref name="calibrationOffset"/> and
    /// <paramref name="calibrationFactor"/>, as a calibration value would set them.
    /// </summary>
    public CASSYRange(CASSYRanges r1, double boxScale, double min, double max, double scale, int dec, string unit, bool calibrated, double calibrationOffset, double calibrationFactor) : this(r1, r1, boxScale, min, max, scale, dec, unit)
    {
      if (calibrated)
      {
        boxOffset = calibrationOffset;
        this.boxScale = calibrationFactor;
      }
    }

    public CASSYRange(CASSYRanges r1, CASSYRanges r2, double boxScale, double min, double max, double scale, int dec, string unit)
    {
      range1 = r1;
      range2 = r2;
      this.boxScale = boxScale;
      this.min = min;
      this.max = max;
      this.scale = scale;
      this.dec = dec;
      // A unit such as "V (rms)" is split at " (" into the unit "V" and the comment " (rms)". The
      // comment length is computed from Unit, so the unit must be stored first.
      var index = unit.IndexOf(" (", StringComparison.Ordinal);
      if (index >= 0)
      {
        this.unit = unit.Substring(0, index);
        comment = unit.Substring(index, unit.Length - Unit.Length);
      }
      else
      {
        this.unit = unit;
        comment = "";
      }
    }

    #endregion Constructors

    #region Internals

    internal void SetCalibrationValue(int rangeMask, CalibrationValue value)
    {
      // A calibration value applies only if its range mask shares a bit with the given mask; other
      // value types are ignored.
      if ((value.RangeMask & rangeMask) != 0)
        switch (value.ValueType)
        {
          case CalibrationValueType.Offset:
            BoxOffset = value.Value;
            break;
          case CalibrationValueType.Factor:
            BoxScale = value.Value;
            break;
        }
    }

    #endregion Internals

    #region Methods

    /// <summary>
    /// Sets all five values with a single RangeChanged and returns whether anything differed; the
    /// unit is taken as given, without splitting off a comment.
    /// </summary>
    public bool SetRange(double min, double max, double scale, int dec, string unit)
    {
      if (this.min != min || this.max != max || this.scale != scale || this.dec != dec || this.unit != unit)
      {
        this.min = min;
        this.max = max;
        this.scale = scale;
        this.dec = dec;
        this.unit = unit;
        OnRangeChanged();
        return true;
      }
      return false;
    }
    /// <summary>
    /// Changes the range codes without raising RangeChanged.
    /// </summary>
    public void SetRange(CASSYRanges range) { range1 = range2 = range; }
    public string ToString(Measurement measurement, Origin origin)
    {
      var aMin = GetDisplayedMin(measurement, origin);
      var aMax = GetDisplayedMax(measurement, origin);
      return string.Format(CultureInfo.CurrentCulture, "{0} .. {1}{2}", Units.ConcatValueUnit(aMin, Unit), Units.ConcatValueUnit(aMax, Unit), Comment);
    }
    public string ToShortString(Measurement measurement, Origin origin)
    {
      var aMin = GetDisplayedMin(measurement, origin);
      var aMax = GetDisplayedMax(measurement, origin);
      // A range starting at 0 shows only its maximum, a symmetric one shows the maximum with a ±
      // sign, and any other range shows both ends.
      if (aMin == 0) return string.Format(CultureInfo.CurrentCulture, "{0}{1}", Units.ConcatValueUnit(aMax, Unit), Comment);
      if (aMin == -aMax) return string.Format(CultureInfo.CurrentCulture, "±{0}{1}", Units.ConcatValueUnit(aMax, Unit), Comment);
      return ToString(measurement, origin);
    }
    public double GetDisplayedMin(Measurement measurement, Origin origin)
    {
      var aDisplayedMin = Min;
      switch (measurement)
      {
        case Measurement.Peak:
        case Measurement.Rms:
        case Measurement.AC:
          // Peak, RMS and AC values of a symmetric range such as −10..10 are shown from 0.
          if (Max > 0 && Max == -Min) aDisplayedMin = 0;
          break;
      }
      // With the origin on the left, a range straddling zero shows only its positive half.
      if (origin == Origin.Left && Min < 0 && Max > 0) aDisplayedMin = 0;
      return aDisplayedMin;
    }
    public double GetDisplayedMax(Measurement measurement, Origin origin)
    {
      var aDisplayedMax = Max;
      if (measurement == Measurement.Rms || measurement == Measurement.AC)
      {
        // For RMS and AC, a symmetric range shows 0.7 × Max cut to two significant digits, and the
        // +0.1 keeps values like 20.9999 from losing a digit. Max 1.5 gives 1.05 and Trunc10 1,
        // then 10.5 + 0.1 is truncated to 10, giving 1.0. This returns before the origin check.
        if (Max > 0 && Max == -Min)
          return Math.Truncate(0.7 * Max / Trunc10(0.7 * Max) * 10 + 0.1) / 10 * Trunc10(0.7 * Max);
      }
      if (origin == Origin.Right && Min < 0 && Max > 0) aDisplayedMax = 0;
      return aDisplayedMax;
    }

    #endregion Methods

    #region Event support

    public event EventHandler RangeChanged;
    private void OnRangeChanged()
    {
      RangeChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion Event support

    #region Helper methods

    private void SetMin(double value)
    {
      if (min != value)
      {
        min = value;
        OnRangeChanged();
      }
    }

    private void SetMax(double value)
    {
      if (value != max)
      {
        max = value;
        OnRangeChanged();
      }
    }

    private void SetScale(double value)
    {
      if (value != scale)
      {
        scale = value;
        OnRangeChanged();
      }
    }

    private void SetDec(int value)
    {
      // Decimals are clamped to 0..9, so Precision stays between 1 and 1E-9.
      if (value < 0) value = 0;
      if (value > 9) value = 9;
      if (dec != value)
      {
        dec = value;
        OnRangeChanged();
      }
    }

    private void SetUnit(string value)
    {
      if (unit != value)
      {
        unit = value;
        OnRangeChanged();
      }
    }

    private void SetPrecision(double value)
    {
      // Zero is ignored, and the −0.3 shift rounds toward more decimals. For 0.01 the log is −2,
      // shifted to −2.3, giving 2 decimals; 0.05 gives −1.30 − 0.3 = −1.60, also 2; 0.002 gives 3.
      if (value != 0) Dec = -(int)Math.Round(Math.Log10(Math.Abs(value)) - 0.3);
    }

    public static double Trunc10(double value)
    {
      // Largest power of ten not above |value|, e.g. 250 → 100 and 0.21 → 0.1; the 1.00001 factor
      // keeps an exact power such as 1000 from dropping to 100 through rounding in Log10.
      return value == 0 ? 0 : Math.Pow(10, Math.Floor(Math.Log10(1.00001 * Math.Abs(value))));
    }

    #endregion Helper methods
  }

  abstract class CASSYShortSymbolQuantity<TInputClass> : CASSYQuantity<TInputClass> where TInputClass : CASSYIO
  {
    public override string Symbol => GetSymbol();

    public CASSYShortSymbolQuantity(TInputClass input, string name, string symbol) : base(input, name, symbol) { }
    /// <summary>
    /// Drops trailing digits and then one trailing underscore, always keeping at least one
    /// character: "U_12" becomes "U", "A1" becomes "A" and "5" stays.
    /// </summary>
    private string GetSymbol()
    {
      var symbol = base.Symbol;
      while (symbol.Length > 1 && char.IsDigit(symbol[symbol.Length - 1])) symbol = symbol.Remove(symbol.Length - 1);
      if (symbol.Length > 1 && symbol[symbol.Length - 1] == '_') symbol = symbol.Remove(symbol.Length - 1);
      return symbol;
    }
  }
}
