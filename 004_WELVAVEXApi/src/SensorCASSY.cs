/*
 * Models a two-input sensor device with a relay and an adjustable source, built on the shared
 * oscilloscope/timer base. Relay and Source are stored in fields and also sent to the device at
 * once through commands 43 and 44. On new hardware, InitializeNewHardware switches on the
 * watchdog, stops the oscilloscope and turns both timers off. It then reassigns MeanTime, Relay
 * and Source so the cached values are written to the new unit. The IO list holds inputs 0 and 1
 * plus a RelaySource, and DrawGraphic draws them into their areas of the device picture.
 */
using System;
using System.ComponentModel;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Superclass of all CASSYDevice classes for SensorCASSY like devices. 
    /// </summary>
    public class SensorCASSY : OscTimerCASSY, IRelay, ISource, IRateSound, IOscilloscope, ITimer, IDemoCounter, ISerialNumber, IFirmware
    {
        private bool relay;
        /// <summary>
        /// Starts at 1, so a new unit gets full source output from InitializeNewHardware unless the
        /// value was changed before.
        /// </summary>
        private double source = 1;

        // CASSY properties
        /// <summary>
        /// Returns a string describing this device
        /// </summary>
        [Browsable(false)]
        public override string Text
        {
            get { return Properties.Resources.DeviceSensorCASSY; }
        }

        /// <summary>
        /// Returns the type of CASSY device
        /// </summary>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType
        {
            get { return CASSYTypes.Sensor; }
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
            get { return 10E-6; }
        }

        /// <summary>
        /// Maximal number of measurements stored in memory
        /// </summary>
        [Browsable(false)]
        public override int MaxOscilloscopeCount
        {
            get { return 16001; }
        }

        /// <summary>
        /// Has the measuring time to be transfered  during start and state changed
        /// </summary>
        [Browsable(false)]
        public override bool VariableMeanTime
        {
            get { return true; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Relay
        {
            get { return relay; }
            set { SetRelay(value); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual double Source
        {
            get { return source; }
            set { SetSource(value); }
        }

        public SensorCASSY()
            : this(null, null)
        {
        }

        public SensorCASSY(IContainer container)
            : this(container, null)
        {
        }

        public SensorCASSY(CASSY leftCASSY)
            : this(null, leftCASSY)
        {
        }

        private SensorCASSY(IContainer container, CASSY leftCASSY)
            : this(container, Pids.CASSY, leftCASSY)
        {
        }

        protected SensorCASSY(IContainer container, Pids pid, CASSY leftCASSY)
            : base(container, pid, leftCASSY, 1)
        {
        }

        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();
            SetWatchdog(Watchdog.On);
            StopOscilloscope(false);
            ResetTimer(0, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
            ResetTimer(1, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
            // Assigning each property to itself runs its setter again and sends the cached value
            // to the new hardware; Source is virtual, so a subclass override is used.
            MeanTime = MeanTime;
            Relay = Relay; // values of setter must be set explicitly!
            Source = Source; // values of setter must be set explicitly!
        }

        private void SetRelay(bool value)
        {
            // The cache is updated before the send and keeps the new value even if the exception
            // follows.
            relay = value;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 43, 1))
            {
                buffer.AddByte(value ? 1 : 0);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidRelay);
            }
        }
        
        private void SetSource(double value)
        {
            // Values within 0.05 of either end snap to the end: 0.03 becomes 0 and 0.97 becomes 1,
            // while 0.5 is kept.
            if (value < 0.05)
                value = 0;
            if (value > 0.95)
                value = 1;
            source = value;

            using (CASSYBuffer buffer = new CASSYBuffer(this, 44, 1))
            {
                // Sent as a whole percentage, for example 0.5 becomes 50.
                buffer.AddByte((int)Math.Round(100 * value));
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidSource);
            }
        }

        public void SetSourceRateSound(int ab, bool value)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 7, 1))
            {
                // Command 7 takes a subcommand byte first: 4 for even ab and 5 for odd ab, then 1
                // or 0 for on or off.
                buffer.AddByte(4 + (ab & 1));
                buffer.AddByte(value ? 1 : 0);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidSource);
            }
        }

        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1));
            // Three entries: the two inputs first, then the relay/source IO.
            cassyios.Insert(indexCASSY, new RelaySource(this));
        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawBackground();

            g.DrawBackgroundRectangle(g.InputA);
            g.DrawBackgroundRectangle(g.InputB);
            g.DrawBackgroundRectangle(g.RelaySource);

            CASSYIO io1 = cassyios[this, 0];
            CASSYIO io2 = cassyios[this, 1];
            // Index 2 is drawn into the relay/source area, after the two inputs at 0 and 1.
            CASSYIO io3 = cassyios[this, 2];
            if (io1 != null)
                io1.DrawGraphic(g, g.InputA);
            if (io2 != null)
                io2.DrawGraphic(g, g.InputB);
            if (io3 != null)
                io3.DrawGraphic(g, g.RelaySource);

            g.DrawBaseLine("524 010");

            if (!Valid)
            {
                g.DrawInvalid(g.FullRect);
            }
        }
    }
}
