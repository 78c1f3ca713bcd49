/*
 * Converts readings from a conductivity sensor box into a conductivity quantity and a companion
 * temperature quantity, which are registered as one configuration. The conductivity value is
 * compensated with the temperature from CT when CT is selected and valid, and with 25 otherwise.
 * There is no shared register here: the conductivity quantity writes its range code straight to
 * the hardware in InitRange. The box draws as a standard DIN sensor and can take over C and CT
 * from a Box524067.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Text;
using System.Drawing;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box5240671 : CASSYIO
    {
        #region Properties
        CASSYQuantity quantityC;
        CASSYQuantity quantityCT;
        public CASSYQuantity QuantityC { get { return quantityC; } }
        public CASSYQuantity QuantityCT { get { return quantityCT; } }
        #endregion
        #region Constructors
        public Box5240671(CASSY cassy, int ab)
            : base(cassy, ab, 5240671)
        {
            //define quantities and ranges
            quantityC = new C5240671(this);
            quantityCT = new CT5240671(this);

            //define input configurations
            AddConfiguration(quantityC, quantityCT);
        }
        #endregion
        #region Other methods
        /// <summary>
        /// Only CT is consulted. Without a valid CT value, 25 is used, which makes the compensation
        /// divisor exactly 1.
        /// </summary>
        double GetRefTemperature()
        {
            if (QuantityCT.Selected && QuantityCT.ValueValid)
                return QuantityCT.MeasuredValue;
            else
                return 25;
        }
        #endregion
        #region quantityC5240671 class
        /// <summary>
        /// The range table is identical to the conductivity quantity of Box524067, so range indexes
        /// carry over when converting between the two boxes.
        /// </summary>
        class C5240671 : CASSYQuantity<Box5240671>, IAutoRange
        {
            internal override CalibrationType CalibrationType { get { return CalibrationType.LF2; } }
            public override double DefaultFactor { get { return 0.58; } }

            public C5240671(Box5240671 input)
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
            /// For a selected quantity, first reads with the SD2 range, ignoring failure, then
            /// sends the range code and the code + 128 as two SPI bytes, swallowing CASSYException.
            /// Ranges 0 and 1 use code 1 here rather than 8. Example: RangeIndex 1 sends 1 then
            /// 129, and RangeIndex 9 sends 6 then 134.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    try { CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD2); }
                    catch (CASSYException) { }
                    int reg = 0;
                    switch (RangeIndex)
                    {
                        case 0:
                        case 1:
                            reg = 1;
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
                    try
                    {
                        CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, reg);
                        CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, reg + 128);
                    }
                    catch (CASSYException) { }
                }
            }

            /// <summary>
            /// Same compensation as in Box524067: divide by 1 + (T - 25)/45, then boost readings
            /// above 100 in the two top ranges. Example: 300 becomes 300·(1 + 0.05·200/400) =
            /// 307.5.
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
        #region quantityCT5240671 class
        /// <summary>
        /// Uses the SD210 input range, whereas the Box524067 counterpart uses SD10. Raw values
        /// above 1 give NaN instead of a PT220 conversion.
        /// </summary>
        class CT5240671 : CASSYQuantity, IRange, IOrigin
        {
            internal override bool DefaultOpen { get { return false; } }

            public CT5240671(CASSYIO input)
                : base(input, Resources.QuantityTemperature, "&J")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 1, -25, 100, 25, 1, Units.DegreeCelsius));
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                if (xValue > 1)
                    return double.NaN;
                return PT220.ToTemperature(xValue);
            }
        }
        #endregion

        internal override double DefaultOscilloscopeInterval { get { return 1; } }

        /// <summary>
        /// Combines SensorsPocketMobileCollection with UmiC.
        /// </summary>
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, new CASSYTypes[] { CASSYTypes.UmiC }); } }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DinSensorS);
        }

        /// <summary>
        /// Takes over only C and CT, and only when the other box is a Box524067; any other type
        /// converts nothing.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524067 box = invalidInput as Box524067;
            if (box != null)
            {
                list.Convert(box.QuantityC, QuantityC);
                list.Convert(box.QuantityCT, QuantityCT);
            }
        }
    }
}
