/*
 * Extends the sensor device with a faster model that has split inputs, LEDs and a log-off command.
 * Each input gets two IOs, created with the flag false and true, and DrawGraphic decides from the
 * drawn size of the true one whether the false one is shown. LED scheme and brightness are not
 * cached: every get or set is a command-7 exchange with the device, using subcommand 2 or 3 and -1
 * as the value for a read. LedsVisible is cached, set from the detected LED scheme after
 * new-hardware setup, and changes the layout and label of the device picture. Source is overridden
 * with its own field and clamping, and the base setup sends it through the virtual property.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    public class SensorCASSY2 : SensorCASSY, IOscilloscope2, IOscilloscope, ITimer2, ITimer, ILeds, ILogOff
    {
        private bool ledsVisible = true;
        /// <summary>
        /// Separate from the private field in SensorCASSY; the overridden Source reads and writes
        /// only this one.
        /// </summary>
        private double source = 1;

        // CASSY properties

        /// <summary>
        /// Returns a string describing this device
        /// </summary>
        [Browsable(false)]
        public override string Text
        {
            get { return Properties.Resources.DeviceSensorCASSY2; }
        }

        /// <summary>
        /// Returns the type of CASSY device
        /// </summary>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType
        {
            get { return CASSYTypes.Sensor2; }
        }

        /// <summary>
        /// Is it possible to cascade two or more devices of this type
        /// </summary>
        [Browsable(false)]
        public override bool IsCascadeable
        {
            get { return true; }
        }

        /// <summary>
        /// Minimal time interval between two measurements
        /// </summary>
        [Browsable(false)]
        public override double MinIntervalTime
        {
            get { return 1E-6; }
        }

        /// <summary>
        /// Maximal number of measurements stored in memory
        /// </summary>
        [Browsable(false)]
        public override int MaxOscilloscopeCount
        {
            // Int32.MaxValue means the count puts no practical limit here, unlike the 16001 of the
            // other devices.
            get { return Int32.MaxValue; }
        }

        /// <summary>
        /// Maximal number of measurements before the trigger is unarmed
        /// </summary>
        [Browsable(false)]
        public override int MaxPretriggerCount
        {
            // Up to 50000 measurements can be taken before the trigger is disarmed.
            get { return 50000; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool LedsVisible
        {
            get { return ledsVisible; }
            set { SetLedsVisible(value); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LedScheme LedScheme
        {
            get { return GetLedScheme(); }
            set { SetLedScheme(value); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LedBrightness
        {
            get { return GetLedBrightness(); }
            set { SetLedBrightness(value); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override double Source
        {
            get { return source; }
            set { SetSource(value); }
        }

        protected override int TxdDelay
        {
            get { return base.TxdDelay; }
            // Any value assigned is ignored and 0 is stored in the base instead.
            set { base.TxdDelay = 0; }
        }

        public SensorCASSY2()
            : this(null, null)
        {
        }

        public SensorCASSY2(CASSY leftCASSY)
            : this(null, leftCASSY)
        {
        }

        public SensorCASSY2(IContainer container)
            : this(container, null)
        {
        }

        private SensorCASSY2(IContainer container, CASSY leftCASSY)
            : base(container, Pids.CASSY2, leftCASSY)
        {
        }

        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            // Each input gets a pair of IOs (flag false, then true), followed by the relay/source
            // IO.
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0, false));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0, true));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1, false));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1, true));
            cassyios.Insert(indexCASSY, new RelaySource(this));
        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawBackground();

            g.DrawBackgroundRectangle(g.InputA1);
            g.DrawBackgroundRectangle(g.InputA2);

            g.DrawBackgroundRectangle(g.InputB1);
            g.DrawBackgroundRectangle(g.InputB2);

            // Without LEDs, a smaller box is drawn inside the relay/source area, plus a narrow box
            // at the left edge.
            if (LedsVisible)
            {
                g.DrawBackgroundRectangle(g.RelaySource);
            }
            else
            {
                // Both shrink amounts come from the width. For width 77: width drops by 7 to 70,
                // height by 22, and the box moves by (3, 11) to stay centred.
                Rectangle r1 = g.RelaySource;
                r1.Width -= g.RelaySource.Width / 11;
                r1.Height -= 2 * g.RelaySource.Width / 7;
                r1.Location = r1.Location + new Size((g.RelaySource.Width / 11) / 2, (2 * g.RelaySource.Width / 7) / 2);
                g.DrawBackgroundRectangle(r1);

                Rectangle r2 = r1;
                r2.Width = g.RelaySource.Width / 4;
                // The second box is a quarter of the area's width wide, at x = 2, at the same top
                // as the inner box.
                r2.Location = new Point(2, r2.Top);
                g.DrawBackgroundRectangle(r2);
            }

            CASSYIO io1n = cassyios[this, 0, false];
            CASSYIO io1p = cassyios[this, 0, true];

            CASSYIO io2n = cassyios[this, 1, false];
            CASSYIO io2p = cassyios[this, 1, true];

            CASSYIO io3 = cassyios[this, 2];

            if (io1n != null && io1p != null)
            {
                // The true IO is drawn over the whole input area first; the false IO is shown only
                // if that drawing starts to the right of the area's left edge, that is, if it left
                // room.
                io1n.Visible = (io1p.DrawGraphic(g, g.InputA).Left > g.InputA.Left);
                io1n.DrawGraphic(g, g.InputA1);
            }

            if (io2n != null && io2p != null)
            {
                io2n.Visible = (io2p.DrawGraphic(g, g.InputB).Left > g.InputB.Left);
                io2n.DrawGraphic(g, g.InputB1);
            }

            if (io3 != null)
                io3.DrawGraphic(g, g.RelaySource);

            // The label gets a " K" suffix when no LEDs are present.
            g.DrawBaseLine(LedsVisible ? "524 013" : "524 013 K");

            if (!Valid)
            {
                g.DrawInvalid(g.FullRect);
            }
        }

        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();
            // Runs after the base setup and asks the device for its LED scheme; LedScheme.Missing
            // hides the LEDs.
            LedsVisible = LedScheme != LedScheme.Missing;
        }

        private void SetSource(double value)
        {
            // Clamped to 0..1 with no snapping, so 0.97 is sent as 97, unlike the base class.
            if (value < 0) value = 0;
            if (value > 1d) value = 1;
            source = value;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 44, 1))
            {
                buffer.AddByte((int)Math.Round(100 * value));
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidSource);
            }
        }

        // ILogOff

        public override void LogOff()
        {
            // Command 7 with subcommand 0 and value 0.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 1))
            {
                buffer.AddByte(0);
                buffer.AddByte(0);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidLogOff);
            }
        }

        // ILeds

        private void SetLedsVisible(bool value)
        {
            // Events are raised only on a real change, first for this device and then for the
            // CASSYs collection if there is one.
            if (ledsVisible != value)
            {
                ledsVisible = value;
                OnDeviceChanged();
                if (CASSYs != null)
                    CASSYs.OnDeviceChanged();
            }
        }

        private LedScheme GetLedScheme()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                // -1 as the value requests the current setting; reply byte 1 holds it.
                buffer.AddByte(-1);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidLeds);

                return (LedScheme)buffer.GetByte(1);
            }
        }

        private void SetLedScheme(LedScheme value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(2);
                buffer.AddByte((int)value);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidLeds);
            }
        }

        private double GetLedBrightness()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(3);
                buffer.AddByte(-1);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidLeds);

                // The device reports a percentage, for example 75 becomes 0.75.
                return buffer.GetByte(1) / 100d;
            }
        }

        private void SetLedBrightness(double value)
        {
            if (value < 0) value = 0;
            if (value > 1d) value = 1;

            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 2))
            {
                buffer.AddByte(3);
                buffer.AddByte((int)Math.Round(100 * value));
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidLeds);
            }
        }

        public int GetSensorBox(int ab, int expectedSensorBox)
        {
            // Stays 0xFF if the send fails.
            int sensorBox = 0xFF; // 0xFF if no answer
            // Command 126 for even ab and 127 for odd ab, carrying the expected sensor box code as
            // Int32.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 126 + (ab & 1), 2))
            {
                buffer.AddInt32(expectedSensorBox);
                if (buffer.Send())
                {
                    sensorBox = buffer.GetByte(1);
                }
            }

            // The reply byte or 0xFF is passed to SetSensorBox, and its result is returned.
            return SetSensorBox(ab, sensorBox);
        }
    }
}
