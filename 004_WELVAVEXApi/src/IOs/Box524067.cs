/*
 * Converts raw readings from one sensor box into eight quantities: pH, conductivity, a temperature
 * measured alongside conductivity, three thermocouple temperatures, the difference T2-T3 and a
 * potential. Each quantity is a nested class bound to this box, and the constructor creates them
 * all and then registers the combinations that may be measured together. The conductivity,
 * thermocouple and potential quantities each own separate bits of one shared integer range
 * register, which the box writes to the hardware over SPI. The pH and conductivity conversions ask
 * the box for a reference temperature, so their results depend on which temperature quantities are
 * selected and valid. Drawing, click selection and conversion from other box types complete the
 * class.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Text;
using System.Drawing;
using System.Globalization;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box524067 : CASSYIO
    {
        #region Properties
        /// <summary>
        /// Assigned in the constructor. The nested quantity classes reach one another through the
        /// public getters below: pH checks QuantityU's range, and pH and conductivity read the
        /// temperature quantities via GetRefTemperature.
        /// </summary>
        CASSYQuantity quantityPH;
        CASSYQuantity quantityC;
        CASSYQuantity quantityCT;
        CASSYQuantity quantityT1;
        CASSYQuantity quantityT2;
        CASSYQuantity quantityT3;
        CASSYQuantity quantityDT;
        CASSYQuantity quantityU;
        public CASSYQuantity QuantityPH { get { return quantityPH; } }
        public CASSYQuantity QuantityC { get { return quantityC; } }
        public CASSYQuantity QuantityCT { get { return quantityCT; } }
        public CASSYQuantity QuantityT1 { get { return quantityT1; } }
        public CASSYQuantity QuantityT2 { get { return quantityT2; } }
        public CASSYQuantity QuantityT3 { get { return quantityT3; } }
        public CASSYQuantity QuantityDT { get { return quantityDT; } }
        public CASSYQuantity QuantityU { get { return quantityU; } }

        /// <summary>
        /// Bits are split by owner. Conductivity uses mask 14 (bits 1 to 3), T1, T2 and T3 use 16,
        /// 32 and 64, and the potential range uses 128. The field starts at 0.
        /// </summary>
        int rangeRegister;
        /// <summary>
        /// Every assignment goes through SetRangeRegister, so it also writes the hardware unless
        /// updateRangeRegister is false. Compound forms such as &amp;= read the stored field first,
        /// so bits owned by other quantities survive.
        /// </summary>
        internal int RangeRegister { get { return rangeRegister; } set { SetRangeRegister(value); } }
        /// <summary>
        /// Cleared only while InitRanges runs the base pass, so register changes made then only
        /// update the field and the combined value is sent once afterwards.
        /// </summary>
        bool updateRangeRegister = true;
        #endregion
        #region Constructors
        /// <summary>
        /// All quantities must exist before the AddConfiguration calls reference them. T1, T2 and
        /// T3 share one class and differ only by channel 0, 1 and 2.
        /// </summary>
        public Box524067(CASSY cassy, int ab)
            : base(cassy, ab, 524067)
        {
            //define quantities and ranges
            quantityPH = new pH524067(this);
            quantityC = new C524067(this);
            quantityCT = new CT524067(this);
            quantityT1 = new T524067(this, 0);
            quantityT2 = new T524067(this, 1);
            quantityT3 = new T524067(this, 2);
            quantityDT = new dT524067(this);
            quantityU = new U524067(this);

            //define input configurations
            AddConfiguration(quantityPH, quantityU);
            // In every set listed here, C and CT appear together, and DT appears on its own once
            // (just below) and otherwise only with T2 and T3.
            AddConfiguration(quantityC, quantityCT);
            AddConfiguration(quantityT1);
            AddConfiguration(quantityT2);
            AddConfiguration(quantityT3);
            AddConfiguration(quantityDT);
            AddConfiguration(quantityT2, quantityT3);
            AddConfiguration(quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityT1, quantityT2, quantityT3);
            AddConfiguration(quantityT1, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityU);
            AddConfiguration(quantityPH, quantityT1, quantityU);
            AddConfiguration(quantityPH, quantityT2, quantityU);
            AddConfiguration(quantityPH, quantityT3, quantityU);
            AddConfiguration(quantityPH, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityPH, quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityPH, quantityT1, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityPH, quantityT1, quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT1);
            AddConfiguration(quantityC, quantityCT, quantityT2);
            AddConfiguration(quantityC, quantityCT, quantityT3);
            AddConfiguration(quantityC, quantityCT, quantityT2, quantityT3);
            AddConfiguration(quantityC, quantityCT, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityC, quantityCT, quantityT1, quantityT2, quantityT3);
            AddConfiguration(quantityC, quantityCT, quantityT1, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT1, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT2, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT3, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT1, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT1, quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityPH);
            AddConfiguration(quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT);
            AddConfiguration(quantityPH, quantityT1);
            AddConfiguration(quantityPH, quantityT2);
            AddConfiguration(quantityPH, quantityT3);
            AddConfiguration(quantityPH, quantityT2, quantityT3);
            AddConfiguration(quantityPH, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityPH, quantityT1, quantityT2, quantityT3);
            AddConfiguration(quantityPH, quantityT1, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityC, quantityCT, quantityU);
            AddConfiguration(quantityT1, quantityU);
            AddConfiguration(quantityT2, quantityU);
            AddConfiguration(quantityT3, quantityU);
            AddConfiguration(quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityT1, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityT1, quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT1);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT2);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT3);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT2, quantityT3);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT1, quantityT2, quantityT3);
            AddConfiguration(quantityPH, quantityC, quantityCT, quantityT1, quantityT2, quantityT3, quantityDT);
            AddConfiguration(quantityC, quantityCT, quantityT1, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT2, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT3, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT2, quantityT3, quantityDT, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT1, quantityT2, quantityT3, quantityU);
            AddConfiguration(quantityC, quantityCT, quantityT1, quantityT2, quantityT3, quantityDT, quantityU);
        }
        #endregion
        #region SetRange
        /// <summary>
        /// The value is stored first, whatever follows. If hardware updates are enabled, it is
        /// written in two SPI transfers: the value itself, then value + 1. Each transfer is
        /// preceded by a read with the SD210 range and followed by a Box1V read. Example: C range 0
        /// (code 8), T1 range 3 (bit 16) and U range 0 (bit 128) give 152, written as 152 then 153.
        /// A later CASSYException stops the remaining steps silently, while the field keeps the new
        /// value.
        /// </summary>
        void SetRangeRegister(int value)
        {
            rangeRegister = value;
            if (updateRangeRegister)
                try
                {
                    try
                    {
                        // A failure of this first preparatory read is ignored locally, so the
                        // write sequence still proceeds; the outer catch only covers the steps
                        // after it.
                        CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD210);
                    }
                    catch (CASSYException)
                    {
                    }
                    CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, rangeRegister);
                    CASSY.GetInput(AB, CASSYRanges.Box1V);

                    // The second transfer repeats the same read, write and read bracket as the
                    // first.
                    CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD210);
                    CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, rangeRegister + 1); //write SECOND SPI cell
                    CASSY.GetInput(AB, CASSYRanges.Box1V);
                }
                catch (CASSYException)
                {
                }
        }
        #endregion
        #region Other methods
        /// <summary>
        /// CT is preferred, then T1, each only if selected and holding a valid value; otherwise the
        /// result is 25. The pH and conductivity conversions divide by expressions of this value,
        /// so changing which temperature quantity is selected changes their results.
        /// </summary>
        double GetRefTemperature()
        {
            if (QuantityCT.Selected && QuantityCT.ValueValid)
                return QuantityCT.MeasuredValue;
            else if (QuantityT1.Selected && QuantityT1.ValueValid)
                return QuantityT1.MeasuredValue;
            else
                return 25;
        }

        /// <summary>
        /// Issues one input read with the Box1V|SD0 range and ignores CASSYException. pH and U call
        /// it after their measurements when T1 is selected without the conductivity quantities.
        /// </summary>
        void RescueRangeRegister()
        {
            try { CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD0); }
            catch (CASSYException) { }
        }
        #endregion
        #region quantityPH524067 class
        /// <summary>
        /// pH quantity on the SD210 input range, with a single range from 0 to 14 and factor
        /// calibration.
        /// </summary>
        class pH524067 : CASSYQuantity<Box524067>, IMeasurement
        {
            internal override CalibrationType CalibrationType { get { return CalibrationType.pHFactor; } }

            public pH524067(Box524067 input)
                : base(input, Resources.QuantityPHValue, "pH")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, -1, 0, 14, 7, 2, Units.None));
            }

            /// <summary>
            /// First doubles the raw value when U is selected in its index 0 range (±2 V, register
            /// bit 128 set). It then maps the value to pH around 7 with a slope that depends on the
            /// reference temperature. Example at 25: with xValue·BoxScale = 0.1, 0.1·5040/298.15 ≈
            /// 1.69, giving pH ≈ 5.31. A zero input gives 7.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                if (Input.QuantityU.Selected && Input.QuantityU.RangeIndex == 0)
                    xValue *= 2;
                return 7 - xValue * Range.BoxScale * 5040 / (Input.GetRefTemperature() + 273.15);
            }

            /// <summary>
            /// The base update runs first. The rescue read follows only when T1 is selected and
            /// neither C nor CT is; with either conductivity quantity selected nothing extra
            /// happens.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                base.SetMeasuredValue();
                if (!Input.QuantityC.Selected && !Input.QuantityCT.Selected && Input.QuantityT1.Selected)
                    Input.RescueRangeRegister();
            }
        }
        #endregion
        #region quantityC524067 class
        /// <summary>
        /// Conductivity quantity with eleven ranges, ordered from 1000 mS/cm down to 10 µS/cm. They
        /// alternate between the Box1V and Box0V3 input ranges, except the last, which uses Box0V1.
        /// </summary>
        class C524067 : CASSYQuantity<Box524067>, IAutoRange, IMeasurement
        {
            internal override CalibrationType CalibrationType { get { return CalibrationType.LF2; } }
            public override double DefaultFactor { get { return 0.58; } }

            public C524067(Box524067 input)
                : base(input, Resources.QuantityConductivity, "C")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 2055, 0, 1000, 500, 0, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 2055, 0, 300, 100, 1, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 205.5, 0, 100, 50, 1, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 205.5, 0, 30, 10, 2, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 20.55, 0, 10, 5, 2, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 20.55, 0, 3, 1, 3, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 2.055, 0, 1, 0.5, 3, Units.Milli + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 2055, 0, 300, 100, 1, Units.Micro + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 205.5, 0, 100, 50, 1, Units.Micro + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 205.5, 0, 30, 10, 2, Units.Micro + Units.SiemensPerCentiMeter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD2, 205.5, 0, 10, 5, 2, Units.Micro + Units.SiemensPerCentiMeter));
            }

            /// <summary>
            /// For a selected quantity, picks one code per pair of ranges and writes it into bits 1
            /// to 3 while keeping the other quantities' bits. Example: register 149 with RangeIndex
            /// 9 gives code 6, and (149 &amp; ~14) | 6 = 145 | 6 = 151. An index outside 0 to 10
            /// leaves the code at 0. An unselected quantity leaves the register as it is.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    int reg = 0;
                    switch (RangeIndex)
                    {
                        case 0:
                        case 1:
                            reg = 8;
                            break;
                        case 2:
                        case 3:
                            reg = 0;
                            break;
                        case 4:
                        case 5:
                            reg = 2;
                            break;
                        case 6:
                        case 7:
                            reg = 4;
                            break;
                        case 8:
                        case 9:
                        case 10:
                            reg = 6;
                            break;
                    }
                    Input.RangeRegister = (Input.RangeRegister & ~14) | reg;
                }
            }

            /// <summary>
            /// Dividing by 1 + (T - 25)/45 leaves the scaled value unchanged at 25 and halves it at
            /// 70. Then, only for the two top ranges, readings above 100 get a boost that grows
            /// with the excess. Example: 500 becomes 500·(1 + 0.05·400/400) = 525, while 100 stays
            /// 100, so the curve is continuous there.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                xValue *= Range.BoxScale / (1 + (Input.GetRefTemperature() - 25) / 45);
                if (RangeIndex == 0 || RangeIndex == 1)
                    if (xValue > 100)
                        xValue *= 1 + 0.05 * (xValue - 100) / 400;
                return xValue;
            }
        }
        #endregion
        #region quantityCT524067 class
        /// <summary>
        /// Temperature that accompanies conductivity. It derives from the non-generic base, so it
        /// does not reach into the box, and it feeds GetRefTemperature when it is selected and
        /// valid.
        /// </summary>
        class CT524067 : CASSYQuantity, IMeasurement, IOrigin
        {
            internal override bool DefaultOpen { get { return false; } }

            public CT524067(CASSYIO input)
                : base(input, Resources.QuantityTemperature, "&J", "C")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 1, -25, 100, 25, 1, Units.DegreeCelsius));
            }

            /// <summary>
            /// Raw values above 1 are reported as NaN rather than converted by PT220. A NaN here
            /// leaves GetRefTemperature falling back to T1 or 25 whenever ValueValid is false.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                if (xValue > 1)
                    return double.NaN;
                return PT220.ToTemperature(xValue);
            }
        }
        #endregion
        #region quantityT524067 class
        class T524067 : CASSYQuantity<Box524067>, IRange, IOrigin
        {
            /// <summary>
            /// Holds 0, 1 or 2 from the constructor. It selects the register bit 16 &lt;&lt;
            /// channel, the symbol suffix and the low bits of the first range code.
            /// </summary>
            int channel;

            public T524067(Box524067 input, Int32 channel)
                : base(input, Resources.QuantityTemperature, "&J" + (channel + 1).ToString(CultureInfo.InvariantCulture))
            {
                this.channel = channel;
                // ORing in the channel gives first codes 1032, 1033 and 1034 for channels 0, 1 and
                // 2. Range index 3 is the only one built with the tenfold scale constant.
                Ranges.Add(new CASSYRange((CASSYRanges)(1032 | channel), CASSYRanges.Box1V | CASSYRanges.SD21, -8.0192, -200, 50, 50, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange((CASSYRanges)(1032 | channel), CASSYRanges.Box1V | CASSYRanges.SD21, -8.0192, -20, 120, 50, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange((CASSYRanges)(1032 | channel), CASSYRanges.Box1V | CASSYRanges.SD21, -8.0192, -100, 200, 100, 1, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange((CASSYRanges)(1032 | channel), CASSYRanges.Box1V | CASSYRanges.SD21, -80.192, 0, 1200, 500, 0, Units.DegreeCelsius));
                Ranges.Add(new CASSYRange((CASSYRanges)(1032 | channel), CASSYRanges.Box1V | CASSYRanges.SD21, -8.0192, 0, 40, 10, 1, Units.DegreeCelsius));
                // The default is index 1, the -20 to 120 span.
                RangeIndex = 1;
                Measurement = Measurement.Mean;
            }

            /// <summary>
            /// Clears the channel's bit for ranges 0, 1, 2 and 4 and sets it for range 3, the
            /// tenfold-scale range. Example: channel 1 gives mask 32, so a register of 8 with
            /// RangeIndex 3 becomes 40.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    int mask = 16 << channel;
                    if (RangeIndex < 3 || RangeIndex == 4)
                        Input.RangeRegister &= ~mask;
                    else
                        Input.RangeRegister |= mask;
                }
            }

            /// <summary>
            /// Raw x values above 1 yield NaN. Otherwise the scaled x value and the y channel,
            /// converted by Thermistor5K, are passed together to Thermoelement, so both input
            /// channels shape the result.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                if (xValue > 1)
                    return double.NaN;
                return Thermoelement.ToTemperature(xValue * Range.BoxScale, Thermistor5K.ToTemperature524067(yValue));
            }
        }
        #endregion
        #region dT524067 class
        class dT524067 : CASSYQuantity<Box524067>, IRange, IOrigin
        {
            public dT524067(Box524067 input)
                : base(input, Resources.QuantityDifferentialTemperature, "&DT", "T2-T3")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, -8.0192, -200, 200, 100, 1, Units.Kelvin));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD20, -8.0192, -60, 60, 25, 1, Units.Kelvin));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD20, -8.0192, -20, 20, 10, 2, Units.Kelvin));
                Measurement = Measurement.Mean;
            }

            /// <summary>
            /// Because &amp;&amp; binds tighter than ||, NaN comes only from a T2 or T3 that is
            /// selected but lacks a valid value; an unselected channel does not block the
            /// difference. Unlike T524067, only the scaled x value is converted, with no y-channel
            /// term.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                if (Input.QuantityT2.Selected && !Input.QuantityT2.ValueValid || Input.QuantityT3.Selected && !Input.QuantityT3.ValueValid)
                    return double.NaN;
                return Thermoelement.ToTemperature(xValue * Range.BoxScale);
            }
        }
        #endregion
        #region quantityU524067 class
        class U524067 : CASSYQuantity<Box524067>, IRange, IOrigin
        {
            internal override bool DefaultOpen { get { return false; } }

            public U524067(Box524067 input)
                : base(input, Resources.QuantityPotential, "U")
            {
                // Index 0 spans ±2 V and index 1 spans ±1 V; the constructor picks index 1.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, -2, -2, 2, 1, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, -1, -1, 1, 0.5, 3, Units.Volt));
                RangeIndex = 1;
            }

            /// <summary>
            /// Clears bit 128 for the ±1 V range and sets it for ±2 V. That same ±2 V case is the
            /// one in which pH doubles its raw value.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    if (RangeIndex == 1)
                        Input.RangeRegister = Input.RangeRegister & ~128;
                    else
                        Input.RangeRegister = Input.RangeRegister | 128;
                }
            }

            /// <summary>
            /// Like pH, this issues the rescue read when T1 is selected without C or CT, but it
            /// also requires pH to be unselected. When pH and U are both active, only the pH
            /// quantity triggers the read.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                base.SetMeasuredValue();
                if (!Input.QuantityPH.Selected && !Input.QuantityC.Selected && !Input.QuantityCT.Selected && Input.QuantityT1.Selected)
                    Input.RescueRangeRegister();
            }
        }
        #endregion

        internal override double DefaultOscilloscopeInterval { get { return 1; } }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.SensorsPocketMobileCollection; } }

        /// <summary>
        /// Draws the box and a symbol centred at the height of the first thermocouple socket, then
        /// five sockets whose highlight follows the selection. The DIN socket lights for C or CT,
        /// the BNC socket for pH or U, and three stacked type K sockets for T1, T2 and T3, with DT
        /// lighting both T2 and T3.
        /// </summary>
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawBox(g.BigBox, SensorBoxValid);
            // Top thermocouple socket: half a box width left of the DIN socket and half a Y19mm
            // step above it. The next two sockets sit one and two Y19mm steps below.
            Point pt1 = new Point(g.SocketI.X - g.BigBox.Width / 2, g.SocketI.Y - g.Y19mmDiv2.Height);
            g.DrawSymbol(new Point((g.BigBox.Left + g.BigBox.Right) / 2, pt1.Y), SymbolStyle.Top, this);

            g.DrawSocket(g.SocketI - g.Y19mmDiv2, Sockets.Din, QuantityC.Selected || QuantityCT.Selected);
            g.DrawSocket(g.SocketU + g.Y19mmDiv2, Sockets.Bnc, QuantityPH.Selected || QuantityU.Selected);
            g.DrawSocket(pt1, Sockets.RedTypeK, QuantityT1.Selected);
            g.DrawSocket(pt1 + g.Y19mm, Sockets.RedTypeK, QuantityT2.Selected || QuantityDT.Selected);
            g.DrawSocket(pt1 + g.Y19mm + g.Y19mm, Sockets.RedTypeK, QuantityT3.Selected || QuantityDT.Selected);

            return g.BigBox;
        }

        /// <summary>
        /// Maps a click to a quantity. In the left half, T1, T2 or T3 is picked by comparing Y with
        /// the DIN and BNC socket heights. In the right half, C is picked above the midpoint
        /// between those sockets, otherwise pH. CT, DT and U cannot be picked this way, and any
        /// position returns true.
        /// </summary>
        internal override bool Select(BoxGraphics g, Point pos, bool set)
        {
            if (pos.X <= (g.BigBox.Left + g.BigBox.Right) / 2)
                if (pos.Y <= g.SocketI.Y)
                    Select(QuantityT1, set);
                else if (pos.Y <= g.SocketU.Y)
                    Select(QuantityT2, set);
                else
                    Select(QuantityT3, set);
            else if (pos.Y <= (g.SocketU.Y + g.SocketI.Y) / 2)
                Select(QuantityC, set);
            else
                Select(QuantityPH, set);
            return true;
        }

        /// <summary>
        /// Tests the other box against each known type and hands matching quantity pairs to the
        /// list; each block has its own scope so box can be redeclared. Box524036 and Box524044 map
        /// their TC to T1 and then force range index 1, while Box52815 maps TC to T1 without that
        /// reset. Box524045 and Box5240673 fill T2, T3 and DT.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            {
                Box524035 box = invalidInput as Box524035;
                if (box != null)
                {
                    list.Convert(box.QuantityPH20, this.QuantityPH);
                }
            }
            {
                Box524036 box = invalidInput as Box524036;
                if (box != null)
                {
                    list.Convert(box.QuantityTC, this.QuantityT1);
                    this.QuantityT1.RangeIndex = 1;
                }
            }
            {
                Box524044 box = invalidInput as Box524044;
                if (box != null)
                {
                    list.Convert(box.QuantityTC, this.QuantityT1);
                    this.QuantityT1.RangeIndex = 1;
                }
            }
            {
                Box524045 box = invalidInput as Box524045;
                if (box != null)
                {
                    list.Convert(box.QuantityTC1, this.QuantityT2);
                    list.Convert(box.QuantityTC2, this.QuantityT3);
                    list.Convert(box.QuantityDT, this.QuantityDT);
                }
            }
            {
                Box5240671 box = invalidInput as Box5240671;
                if (box != null)
                {
                    list.Convert(box.QuantityC, this.QuantityC);
                    list.Convert(box.QuantityCT, this.QuantityCT);
                }
            }
            {
                Box5240672 box = invalidInput as Box5240672;
                if (box != null)
                {
                    list.Convert(box.QuantityPH, this.QuantityPH);
                    list.Convert(box.QuantityU, this.QuantityU);
                }
            }
            {
                Box5240673 box = invalidInput as Box5240673;
                if (box != null)
                {
                    list.Convert(box.QuantityT1, this.QuantityT2);
                    list.Convert(box.QuantityT2, this.QuantityT3);
                    list.Convert(box.QuantityDT, this.QuantityDT);
                }
            }
            {
                Box524452 box = invalidInput as Box524452;
                if (box != null)
                {
                    list.Convert(box.QuantityPH, this.QuantityPH);
                    list.Convert(box.QuantityU, this.QuantityU);
                }
            }
            {
                Box52815 box = invalidInput as Box52815;
                if (box != null)
                {
                    list.Convert(box.QuantityTC, this.QuantityT1);
                }
            }
            {
                Box52818 box = invalidInput as Box52818;
                if (box != null)
                {
                    list.Convert(box.QuantityPH, this.QuantityPH);
                    list.Convert(box.QuantityU, this.QuantityU);
                }
            }
        }

        /// <summary>
        /// Suspends hardware writes during the base pass, and the finally restores the flag even if
        /// the base pass throws. The combined register is then written once. If the base pass
        /// throws, that final write is skipped because the exception propagates past it.
        /// </summary>
        internal override void InitRanges()
        {
            try
            {
                updateRangeRegister = false;
                base.InitRanges();
            }
            finally
            {
                updateRangeRegister = true;
            }
            SetRangeRegister(RangeRegister);
        }
    }
}
