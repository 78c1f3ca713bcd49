/*
 * Exposes one serial sensor box as five concentration quantities that differ only in the index
 * they send, each labelled with an altitude and an air pressure. Each quantity polls the box
 * through a ten-step cycle of SetMeasuredValue calls, sending SPI command bytes and building a
 * signed 16-bit reading from two user-data bytes. InitRange restarts the cycle, and DoTare sends a
 * fixed command sequence under the shared measurement mutex before restarting it.
 */
using WELVAVEX.Components;
using System;
using System.Drawing;
using System.Threading;
// 524083

namespace WELVAVEX.Api.IOs {
    public class Box524083 : CASSYIO, ISensorQuantities {
        // MARK: - Felder
        private readonly SensorQuantities sensorQuantities = new SensorQuantities();

        // MARK: - CASSY-Größen
        private CASSYQuantity quantityC0;

        public CASSYQuantity QuantityC0
        {
            get { return quantityC0; }
        }

        private CASSYQuantity quantityC500;

        public CASSYQuantity QuantityC500
        {
            get { return quantityC500; }
        }

        private CASSYQuantity quantityC1000;

        public CASSYQuantity QuantityC1000
        {
            get { return quantityC1000; }
        }

        private CASSYQuantity quantityC1500;

        public CASSYQuantity QuantityC1500
        {
            get { return quantityC1500; }
        }

        private CASSYQuantity quantityC2000;

        public CASSYQuantity QuantityC2000
        {
            get { return quantityC2000; }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities); }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            // Compatible units are the mobile pocket collection plus UmiC and UmiB.
            get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiC, CASSYTypes.UmiB); }
        }

        internal override double DefaultOscilloscopeInterval
        {
            get { return 1; }
        }

        // MARK: - Konstruktor
        public Box524083(CASSY cassy, int ab) : base(cassy, ab, 524083) {
            CASSYQuantity quantity;
            // The second argument is added to 0x1E in the commands, so each quantity sends a
            // different command byte.
            sensorQuantities.Add(quantity = quantityC0 = new c524083(this, 0, "0 m, 1013 hPa"));
            sensorQuantities.Add(quantity = quantityC500 = new c524083(this, 1, "500 m, 942 hPa"));
            sensorQuantities.Add(quantity = quantityC1000 = new c524083(this, 2, "1000 m, 890 hPa"));
            sensorQuantities.Add(quantity = quantityC1500 = new c524083(this, 3, "1500 m, 845 hPa"));
            sensorQuantities.Add(quantity = quantityC2000 = new c524083(this, 4, "2000 m, 795 hPa"));

            AddConfiguration(quantityC0);
            AddConfiguration(quantityC500);
            AddConfiguration(quantityC1000);
            AddConfiguration(quantityC1500);
            AddConfiguration(quantityC2000);
        }

        // MARK: - Öffentliche Methoden
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        // MARK: - Verwaltete Klassen
        private class c524083 : CASSYQuantity, IRange, ICalibration, ITare {
            /// <summary>
            /// Position in the ten-step poll cycle; it is 0 right after InitRange.
            /// </summary>
            private int counts;
            private int nnIndex;

            /// <summary>
            /// Holds the single-measurement mutex for the whole sequence, including the one-second
            /// wait, so other users of that mutex wait until it ends. Only CASSYException is
            /// caught, and the finally block releases the mutex either way.
            /// </summary>
            public void DoTare()
            {
                try
                {
                    CASSYIOs.SingleMeasurementMutex.WaitOne();
                    CASSY.GetInput(AB, Range.Range1);
                    CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, 0x1E + nnIndex);
                    Thread.Sleep(10);
                    CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, 0x29);
                    Thread.Sleep(10);
                    CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, 0x11);
                    Thread.Sleep(1000);
                    InitRange();
                }
                catch (CASSYException) { }
                finally
                {
                    CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
                }
            }

            public WELVAVEX.Api.IOs.Tare Tare
            {
                get { return WELVAVEX.Api.IOs.Tare.To370Ppm; }
            }

            public c524083(CASSYIO input, int nnIndex, string comment) : base(input, Properties.Resources.QuantityConcentration, "c", comment) {
                this.nnIndex = nnIndex;
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 0.01, 0, 5, 1, 2, WELVAVEX.Api.Units.Percent));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 0.001, 0, 1, 0.5, 3, WELVAVEX.Api.Units.Percent));
            }

            /// <summary>
            /// Only restarts the poll cycle; the next SetMeasuredValue call is step 1, which sends
            /// the request.
            /// </summary>
            internal override void InitRange()
            {
                counts = 0;
            }

            /// <summary>
            /// Each call advances one step out of ten, so a new value appears only once per cycle
            /// and MeasuredValue stays unchanged on the other steps; steps 6 to 9 have no case and
            /// do nothing.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                counts++;
                if (counts >= 10) {
                    counts = 0;
                }
                switch (counts) {
                    case 0:
                        CASSY.GetInput(AB, Range.Range1);
                        break;
                    case 1:
                        // Requests a reading for the selected range as RangeIndex + 1, sent once
                        // with the high bit set and once plain.
                        CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, 0x80 | (RangeIndex + 1));
                        CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, (RangeIndex + 1));
                        break;
                    case 2:
                        // The first user-data byte is the high byte, and the byte read after the
                        // index command is sent is the low byte.
                        var messwert = (CASSY.GetUserData(-2) & 255) << 8;
                        CASSY.SendSerialSensorData(AB, SerialMode.Spi8Bits, 0x1E + nnIndex);
                        messwert |= (CASSY.GetUserData(-2) & 255);
                        // Either raw value throws, so nothing is stored for that cycle, although
                        // the step counter has already moved on.
                        if (messwert == 32000 || messwert == 65535)
                        {
                            throw new CASSYException("Value not valid");
                        }
                        // Sign-extends bit 15 into a negative int; for example, 0xFFF6 (65526)
                        // becomes -10.
                        if ((messwert & 0x8000) == 0x8000)
                        {
                            messwert |= unchecked((int)0xffff0000);
                        }
                        // Scaled by the selected range's BoxScale.
                        MeasuredValue = messwert * Range.BoxScale;
                        break;
                    case 3:
                    case 4:
                        break;
                    case 5:
                        CASSY.GetInput(AB, Range.Range1);
                        break;
                }
            }
        }
    }
}
