/*
 * Reads one combined climate sensor box and exposes six quantities built on device calls: relative
 * humidity, temperature, illuminance, air pressure, altitude, and a hidden second temperature from
 * the pressure sensor. The constructor creates the quantities and then registers the combinations
 * that may be measured together. When polled, each quantity's SetMeasuredValue counts calls down
 * and only reads the device when its own countdown runs out. Humidity depends on the temperature
 * quantity for its read timing and its correction. Pressure and altitude share the raw pressure
 * reading, keep their HighRes flag in step, and turn a dragged value back into altitude or
 * reference pressure.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
   public class Box5240573 : CASSYIO
   {
      /// <summary>
      /// Assigned once in the constructor and exposed read-only, so sibling quantities can reach
      /// each other through Input, as humidity does with QuantityT and altitude with QuantityP.
      /// </summary>
      private CASSYQuantity quantityRH, quantityT, quantityE, quantityP, quantityH,
         quantityT2;
      public CASSYQuantity QuantityRH
      {
         get { return quantityRH; }
      }
      public CASSYQuantity QuantityT
      {
         get { return quantityT; }
      }
      public CASSYQuantity QuantityE
      {
         get { return quantityE; }
      }
      public CASSYQuantity QuantityP
      {
         get { return quantityP; }
      }
      public CASSYQuantity QuantityH
      {
         get { return quantityH; }
      }
      public CASSYQuantity QuantityT2
      {
         get { return quantityT2; }
      }
      public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
      {
         get { return GetCASSYTypesCollection(SensorsPocketMobileUmisCollection); }
      }
      internal override double DefaultOscilloscopeInterval
      {
         get { return 1; }
      }
      internal override Measurement DefaultMeasurement
      {
         get { return Measurement.Normal; }
      }
      /// <summary>
      /// The quantities must exist before the AddConfiguration calls that list them. Passing true
      /// selects the branch of E, P, H and T2 that uses the first set of device calls and timings.
      /// Relative humidity appears only in combinations that also contain temperature, which it
      /// needs for timing and correction. T2 appears only in the last combination.
      /// </summary>
      public Box5240573(CASSY cassy, int ab)
         : base(cassy, ab, 5240573)
      {
         quantityRH = new rH5240573(this);
         quantityT = new T5240573(this);
         quantityE = new E5240573(this, true);
         quantityP = new P5240573(this, true);
         quantityH = new H5240573(this, true);
         quantityT2 = new T2_5240573(this, true);
         AddConfiguration(quantityRH, quantityT);
         AddConfiguration(quantityT);
         AddConfiguration(quantityE);
         AddConfiguration(quantityP);
         AddConfiguration(quantityH);
         AddConfiguration(quantityRH, quantityT, quantityE);
         AddConfiguration(quantityRH, quantityT, quantityP);
         AddConfiguration(quantityRH, quantityT, quantityH);
         AddConfiguration(quantityT, quantityE);
         AddConfiguration(quantityT, quantityP);
         AddConfiguration(quantityT, quantityH);
         AddConfiguration(quantityE, quantityP);
         AddConfiguration(quantityE, quantityH);
         AddConfiguration(quantityP, quantityH);
         AddConfiguration(quantityRH, quantityT, quantityE, quantityP);
         AddConfiguration(quantityRH, quantityT, quantityE, quantityH);
         AddConfiguration(quantityRH, quantityT, quantityP, quantityH);
         AddConfiguration(quantityT, quantityE, quantityP);
         AddConfiguration(quantityT, quantityE, quantityH);
         AddConfiguration(quantityT, quantityP, quantityH);
         AddConfiguration(quantityE, quantityP, quantityH);
         AddConfiguration(quantityRH, quantityT, quantityE, quantityP, quantityH);
         AddConfiguration(quantityT, quantityE, quantityP, quantityH);
         AddConfiguration(quantityRH, quantityT, quantityE, quantityP, quantityT2);
      }

      internal override Rectangle DrawGraphic(BoxGraphics g)
      {
         return g.DrawStandardBox(this, Boxes.DefaultSensorS);
      }
      /// <summary>
      /// Both casts are tried on their own; an input of neither type adds nothing to the list. The
      /// older box's QuantityT1 maps to this box's temperature, and the 5240572 box carries over
      /// only humidity and temperature.
      /// </summary>
      internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
      {
         Box524057 t57 = invalidInput as Box524057;
         Box5240572 t52 = invalidInput as Box5240572;
         if (t57 != null)
         {
            list.Convert(t57.QuantityRH, QuantityRH);
            list.Convert(t57.QuantityT1, QuantityT);
            list.Convert(t57.QuantityE, QuantityE);
            list.Convert(t57.QuantityP, QuantityP);
         }
         if (t52 != null)
         {
            list.Convert(t52.QuantityRH, QuantityRH);
            list.Convert(t52.QuantityT, QuantityT);
         }
      }

      private class rH5240573 : CASSYQuantity<Box5240573>
      {
         public rH5240573(Box5240573 input)
            : base(input, Resources.QuantityRelativeHumidity, "rH")
         {
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 100, 25, 1, Units.Percent));
         }
         internal override void SetMeasuredValue()
         {
            // Temperature counts down from 7 and reads at zero, so its counter passes 4 exactly
            // once per seven-call cycle. Humidity therefore reads once per cycle, on a different
            // call than the temperature read from the same device method.
            if ((Input.QuantityT as T5240573).Counter == 4)
            {
               // Raw reading scaled by 1/256 with an offset of 24, then a quadratic fit; e.g. a
               // raw 8192 gives r = 8, then (0.00393*8 + 0.5992)*8 + 4.7844 ≈ 9.83 %.
               double r = (CASSY.GetClimateHumidityOrTemperature(AB, false) / 256) - 24;
               r = (0.00393 * r + 0.5992) * r + 4.7844;
               // This is skipped while temperature has no value yet. For example, r = 9.83 at 20
               // °C gives 9.83 + (−10 × (0.00237 × 9.83 + 0.1973)) ≈ 9.83 − 2.21 = 7.62 %.
               if (!double.IsNaN(Input.QuantityT.Value))
                  r += ((Input.QuantityT.Value - 30) * (0.00237 * r + 0.1973));
               // The result is clamped to the 0–100 % range.
               MeasuredValue = r < 0 ? 0 : r > 100 ? 100 : r;
            }
         }
      }
      private class T5240573 : CASSYQuantity, IOrigin
      {
         private int counter;
         public int Counter
         {
            get { return counter; }
         }
         public T5240573(Box5240573 input)
            : base(input, Resources.QuantityTemperature, "&J")
         {
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -40, 85, 25, 1, Units.DegreeCelsius));
         }
         /// <summary>
         /// Setting zero makes the first SetMeasuredValue after init read at once, because
         /// --counter gives −1.
         /// </summary>
         internal override void InitRange()
         {
            counter = 0;
         }
         internal override void SetMeasuredValue()
         {
            if (--counter <= 0)
            {
               try
               {
                  // For example, a raw value of 9600 gives 9600 / 128 − 50 = 25 °C.
                  MeasuredValue = CASSY.GetClimateHumidityOrTemperature(AB, true) / 128 - 50;
               }
               finally
               {
                  // The counter is reset in finally, so a read that throws waits for the next
                  // seven-call cycle instead of retrying on every call.
                  counter = 7;
               }
            }
         }
      }
      /// <summary>
      /// Illuminance with kilolux ranges from the widest (180 or 200 klx) down to 2 klx. When max
      /// is set, two lux ranges follow (600 lx and 200 lx). RangeIndex 2 starts at the 0–20 klx
      /// range.
      /// </summary>
      private class E5240573 : CASSYQuantity, IAutoRange, IRange, ICalibration
      {
         private int counter;
         private bool max;
         public E5240573(CASSYIO input, bool max)
            : base(input, Resources.QuantityIlluminance, "E")
         {
            this.max = max;
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1e-3, 0, max ? 180 : 200, 50, 1, Units.Kilo + Units.Lux));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1e-3, 0, 60, 10, 1, Units.Kilo + Units.Lux));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1e-3, 0, 20, 5, 2, Units.Kilo + Units.Lux));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1e-3, 0, 6, 1, 2, Units.Kilo + Units.Lux));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1e-3, 0, 2, 0.5, 3, Units.Kilo + Units.Lux));
            if (max)
            {
               Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 600, 100, 0, Units.Lux));
               Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 200, 50, 1, Units.Lux));
            }
            RangeIndex = 2;
         }
         internal override void InitRange()
         {
            // With nine here and the test --counter < 0, the device is read on every tenth call.
            counter = 9;
            if (Selected)
            {
               try
               {
                  // The flag sent to the device is true for the four widest ranges (indexes 0–3)
                  // and false for the narrower ones. A CASSYException is swallowed. In that case
                  // MeasuredValue is not cleared to NaN.
                  if (max)
                     CASSY.InitClimateIlluminance(AB, RangeIndex <= 3);
                  else
                     CASSY.InitClimateIlluminance2(AB, RangeIndex <= 3);
                  MeasuredValue = double.NaN;
               }
               catch (CASSYException)
               {
               }
            }
         }
         internal override void SetMeasuredValue()
         {
            if (--counter < 0)
            {
               try
               {
                  // The early return still passes through finally, so the countdown restarts.
                  if (InitRangeForNewSensorBox())
                     return;
                  double t = ((max ? CASSY.GetClimateIlluminance(AB) : CASSY.GetClimateIlluminance2(AB, RangeIndex <= 3)) * Range.BoxScale);
                  // The flags are relative to the current range. In the 0–20 klx range, a value
                  // under 2 klx sets UnderRange and one above 20 klx sets OverRange.
                  OverRange = t > Range.Max;
                  UnderRange = t < Range.Max / 10;
                  MeasuredValue = t;
               }
               finally
               {
                  counter = 9;
               }
            }
         }
      }
      private class P5240573 : CASSYQuantity<Box5240573>, IDragValue, IRange, IAltitude, IPersistent
      {
         /// <summary>
         /// mpl picks the device calls, the read interval and the buffer size. p holds the raw
         /// pressure before the altitude reduction.
         /// </summary>
         private bool mpl, highRes;
         /// <summary>
         /// This is true while SetMeasuredValue writes MeasuredValue. It stops OnValueChanged from
         /// treating the write as a user change, and it blocks re-entry.
         /// </summary>
         private bool settingMeasuredValue;
         /// <summary>
         /// This is true while OnValueChanged writes Altitude, so SetAltitude does not wipe the
         /// value that was just set.
         /// </summary>
         private bool valueChanging;
         private double p, altitude;
         private int counter;
         private int maxCounter;
         private CASSYQuantity.RingBuffer buffer;
         internal int Counter
         {
            get { return counter; }
         }
         internal double Pressure
         {
            get { return p; }
         }
         public bool AllowDrop
         {
            get { return false; }
         }
         public bool HighRes
         {
            get { return highRes; }
            set { SetHighRes(value); }
         }
         public int HighResTime
         {
            // Both variants give the same figure: 0.1 × 6 × 5 = 3 and 0.1 × 1 × 30 = 3.
            get { return (int)Math.Round(0.1 * maxCounter * buffer.Capacity); }
         }
         public double Altitude
         {
            get { return altitude; }
            set { SetAltitude(value); }
         }
         public event EventHandler AltitudeChanged;
         public P5240573(Box5240573 input, bool mpl)
            : base(input, Resources.QuantityAirPressure, "p")
         {
            this.mpl = mpl;
            if (mpl)
            {
               maxCounter = 6;
               buffer = new CASSYQuantity.RingBuffer(5);
               // With mpl the widest range is 500–1100 hPa, and 260–1260 hPa without it. The two
               // narrower ranges are shared. RangeIndex 1 starts at 800–1100 hPa.
               Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 500, 1100, 250, 1, Units.Hecto + Units.Pascal));
            }
            else
            {
               maxCounter = 1;
               buffer = new CASSYQuantity.RingBuffer(30);
               Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 260, 1260, 250, 1, Units.Hecto + Units.Pascal));
            }
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 800, 1100, 100, 1, Units.Hecto + Units.Pascal));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 900, 1025, 25, 1, Units.Hecto + Units.Pascal));
            RangeIndex = 1;
         }
         public void ReadAttributes(AnsiStreamReader reader, bool addedLine)
         {
         }
         /// <summary>
         /// Fields are set directly, so a loaded altitude skips the ±10000 m check, the Calibration
         /// update and the event. Attribute names not listed here are ignored.
         /// </summary>
         public void ReadAttribute(XmlReader xml)
         {
            switch (xml.Name)
            {
               case "highres": highRes = xml.ReadContentAsBoolean(); break;
               case "altitude": altitude = xml.ReadContentAsDouble(); break;
            }
         }
         public void WriteAttributes(XmlWriter xml)
         {
            // XmlConvert writes culture-independent text that matches ReadContentAs* on load.
            xml.WriteAttributeString("highres", XmlConvert.ToString(highRes));
            xml.WriteAttributeString("altitude", XmlConvert.ToString(altitude));
         }
         internal override void InitRange()
         {
            // The value goes through the setter to reapply Range.Dec after ReadAttribute set the
            // field directly. Since the value is unchanged, H is not touched.
            HighRes = highRes;
            counter = maxCounter;
            if (Selected)
               try
               {
                  if (mpl)
                     CASSY.InitClimatePressure(AB);
                  else
                     CASSY.InitClimatePressure2(AB);
               }
               catch (CASSYException)
               {
               }
         }
         internal override void SetMeasuredValue()
         {
            if (--counter <= 0 && !settingMeasuredValue)
            {
               try
               {
                  settingMeasuredValue = true;
                  if (InitRangeForNewSensorBox())
                     return;
                  double t = mpl ? CASSY.GetClimatePressureOrTemperature(AB, false) : CASSY.GetClimatePressureOrTemperature2(AB, false);
                  // A reading of zero or below is not buffered, so p falls back on earlier buffer
                  // contents.
                  if (t > 0)
                     buffer.Add(t);
                  p = HighRes ? buffer.MeanValue : buffer.LastValue;
                  // This is the barometric reduction to sea level. At altitude 0 the divisor is 1.
                  // At 100 m, (1 − 0.0065 × 100 / 288.15)^5.255 ≈ 0.9882, so 1000 hPa becomes
                  // about 1011.9 hPa.
                  MeasuredValue = p / Math.Pow(1 - 0.0065 * Altitude / 288.15, 5.255);
               }
               finally
               {
                  counter = maxCounter;
                  settingMeasuredValue = false;
               }
            }
         }
         /// <summary>
         /// When the value is changed from outside, this inverts the reduction: 44330.77 is 288.15
         /// / 0.0065 and 0.19029 is 1 / 5.255. For example, p = 1000 with a new value of 1011.9
         /// gives about 100 m, so the current raw pressure reproduces the new value.
         /// </summary>
         protected override void OnValueChanged()
         {
            base.OnValueChanged();
            if (!settingMeasuredValue)
            {
               try
               {
                  valueChanging = true;
                  Altitude = 44330.76923076923 * (1 - Math.Pow(p / MeasuredValue, 0.19029495718363465));
               }
               finally
               {
                  valueChanging = false;
               }
            }
         }
         /// <summary>
         /// Values outside ±10000 m are ignored without notice. Setting NaN forces the next reading
         /// to be recomputed with the new altitude, except while OnValueChanged is applying a value
         /// it has just received.
         /// </summary>
         private void SetAltitude(double value)
         {
            if (value >= -10000 && value <= 10000)
            {
               altitude = value;
               Calibration = altitude == 0 ? Calibration.Original : Calibration.User;
               if (!valueChanging)
                  MeasuredValue = double.NaN;
               EventHandler h = AltitudeChanged;
               if (h != null) h(this, EventArgs.Empty);
            }
         }
         private void SetHighRes(bool value)
         {
            // Each side forwards the flag to the other only when it changes. The call back from H
            // finds the flag already equal, so it stops there.
            if (highRes != value)
            {
               highRes = value;
               if ((Input.QuantityH as H5240573) is H5240573 h)
                  h.HighRes = value;
            }
            // Range.Dec is reapplied even when the flag is unchanged: two decimals with HighRes,
            // one without.
            Range.Dec = highRes ? 2 : 1;
         }
      }

      /// <summary>
      /// Altitude from air pressure against a reference pressure p0, which starts at 1013.25 hPa,
      /// the value that counts as the original calibration.
      /// </summary>
      private class H5240573 : CASSYQuantity<Box5240573>, IDragValue, IRange, IAirPressure, IPersistent, IOrigin, ITare
      {
         private const double p0Init = 1013.25;
         private double p, p0 = 1013.25;
         private bool mpl, highRes;
         private bool settingMeasuredValue;
         private bool valueChanging;
         private int counter;
         private int maxCounter;
         private CASSYQuantity.RingBuffer buffer;
         public bool AllowDrop
         {
            get { return false; }
         }
         public Tare Tare
         {
            get { return Tare.ToZero; }
         }
         public void DoTare()
         {
            // The reference becomes the current raw pressure, so the altitude reads 0 there
            // because p / p0 = 1. The 500–1500 hPa check in SetAirPressure still applies.
            AirPressure = p;
         }
         public bool HighRes
         {
            get { return highRes; }
            set { SetHighRes(value); }
         }
         public int HighResTime
         {
            get { return (int)Math.Round(0.1 * maxCounter * buffer.Capacity); }
         }
         public double AirPressure
         {
            get { return p0; }
            set { SetAirPressure(value); }
         }
         public event EventHandler AirPressureChanged;
         public H5240573(Box5240573 input, bool mpl)
            : base(input, Resources.QuantityAltitude, "h")
         {
            this.mpl = mpl;
            if (mpl)
            {
               maxCounter = 6;
               buffer = new CASSYQuantity.RingBuffer(5);
            }
            else
            {
               maxCounter = 1;
               buffer = new CASSYQuantity.RingBuffer(30);
            }
            // Symmetric ranges in whole metres; RangeIndex 1 starts at ±1000 m.
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -3000, 3000, 1000, 0, Units.Meter));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1000, 1000, 500, 0, Units.Meter));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -300, 300, 100, 0, Units.Meter));
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -100, 100, 50, 0, Units.Meter));
            Origin = Origin.Left;
            RangeIndex = 1;
         }
         public void ReadAttributes(AnsiStreamReader reader, bool addedLine)
         {
         }
         public void ReadAttribute(XmlReader xml)
         {
            switch (xml.Name)
            {
               case "highres": highRes = xml.ReadContentAsBoolean(); break;
               case "airpressure": p0 = xml.ReadContentAsDouble(); break;
            }
         }
         public void WriteAttributes(XmlWriter xml)
         {
            xml.WriteAttributeString("highres", XmlConvert.ToString(highRes));
            xml.WriteAttributeString("airpressure", XmlConvert.ToString(p0));
         }
         internal override void InitRange()
         {
            HighRes = highRes;
            counter = maxCounter;
            // The buffer is cleared so old pressures do not enter the first mean after init.
            buffer.Clear();
            if (Selected)
               try
               {
                  if (mpl)
                     CASSY.InitClimatePressure(AB);
                  else
                     CASSY.InitClimatePressure2(AB);
               }
               catch (CASSYException)
               {
               }
         }
         internal override void SetMeasuredValue()
         {
            if (--counter <= 0 && !settingMeasuredValue)
            {
               try
               {
                  settingMeasuredValue = true;
                  if (InitRangeForNewSensorBox())
                     return;
                  // While the pressure quantity is selected and valid, its already-buffered
                  // pressure is used, so both show the same reading. The own buffer is emptied so
                  // it does not hold stale samples when falling back.
                  if (Input.QuantityP is P5240573 p && p.Selected && p.ValueValid)
                  {
                     buffer.Clear();
                     this.p = p.Pressure;
                  }
                  else
                  {
                     double t = mpl ? CASSY.GetClimatePressureOrTemperature(AB, false) : CASSY.GetClimatePressureOrTemperature2(AB, false);
                     if (t > 0)
                        buffer.Add(t);
                     this.p = HighRes ? buffer.MeanValue : buffer.LastValue;
                  }
                  // For example, p = 1000 and p0 = 1013.25 give 44330.77 × (1 − 0.98692^0.19029) ≈
                  // 111 m.
                  MeasuredValue = 44330.76923076923 * (1 - Math.Pow(this.p / p0, 0.19029495718363465));
               }
               finally
               {
                  // While P drives the pressure, P's current countdown is adopted instead of
                  // restarting this one.
                  if (Input.QuantityP is P5240573 p && p.Selected && p.ValueValid)
                     counter = p.Counter;
                  else
                     counter = maxCounter;
                  settingMeasuredValue = false;
               }
            }
         }
         protected override void OnValueChanged()
         {
            base.OnValueChanged();
            if (!settingMeasuredValue)
            {
               try
               {
                  valueChanging = true;
                  // This inverts the altitude formula to find the reference pressure that yields
                  // the new altitude from the current p. For example, p = 1000 and a new altitude
                  // of 0 give p0 = 1000.
                  AirPressure = p / Math.Pow(1 - 0.0065 * MeasuredValue / 288.15, 5.255);
               }
               finally
               {
                  valueChanging = false;
               }
            }
         }
         private void SetAirPressure(double value)
         {
            // References outside 500–1500 hPa are ignored without notice. Calibration reads
            // Original only when p0 equals 1013.25 exactly.
            if (value >= 500 && value <= 1500)
            {
               p0 = value;
               Calibration = p0 == p0Init ? Calibration.Original : Calibration.User;
               if (!valueChanging)
                  MeasuredValue = double.NaN;
               EventHandler h = AirPressureChanged;
               if (h != null) h(this, EventArgs.Empty);
            }
         }
         private void SetHighRes(bool value)
         {
            if (highRes != value)
            {
               highRes = value;
               if (Input.QuantityP as P5240573 is P5240573 p)
                  p.HighRes = value;
            }
            // With HighRes the altitude shows one decimal, otherwise whole metres.
            Range.Dec = highRes ? 1 : 0;
         }
      }

      /// <summary>
      /// The hidden temperature from the pressure sensor reads through the same calls as pressure,
      /// with the flag set to true. Unlike the other pressure quantities, InitRange here starts the
      /// sensor without checking Selected and leaves the counter as is.
      /// </summary>
      private class T2_5240573 : CASSYQuantity
      {
         private bool mpl;
         private int counter;
         private int maxCounter;
         public T2_5240573(CASSYIO input, bool mpl)
            : base(input, Resources.QuantityTemperature, "&J_p_")
         {
            this.mpl = mpl;
            if (mpl)
            {
               maxCounter = 6;
            }
            else
            {
               maxCounter = 1;
            }
            Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 70, 25, 1, Units.DegreeCelsius));
            Visible = false;
         }
         internal override void InitRange()
         {
            try
            {
               if (mpl)
                  CASSY.InitClimatePressure(AB);
               else
                  CASSY.InitClimatePressure2(AB);
            }
            catch (CASSYException)
            {
            }
         }
         internal override void SetMeasuredValue()
         {
            if (--counter <= 0)
            {
               // On this early return the counter is not reset, so it stays at zero or below and
               // the next call tries again.
               if (InitRangeForNewSensorBox())
                  return;
               double t = mpl ? CASSY.GetClimatePressureOrTemperature(AB, true) : CASSY.GetClimatePressureOrTemperature2(AB, true);
               // A reading of zero or below leaves the previous value in place.
               if (t > 0)
                  MeasuredValue = t;
               counter = maxCounter;
            }
         }
      }
   }
}
