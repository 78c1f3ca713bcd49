/*
 * Defines the microCASSY device family: an abstract base that fixes the settings shared by all
 * four variants, and four concrete sensor types. The variants differ only in display color, label
 * text, type tag, minimum interval and the fixed sensor box code they report. The base constructor
 * sets both USB report sizes to 64. Each device registers a single I/O channel at index 0, and
 * drawing paints the device body before delegating to that channel. Every variant returns 0 from
 * GetSensorBox while the device is not open, so callers see the fixed code only once the device is
 * open.
 */
using System;

using WELVAVEX.Api.Properties;


using System.ComponentModel;
using System.Drawing;
using WELVAVEX.Api.IOs;
#pragma warning disable 1591

namespace WELVAVEX.Api
{
    #region Klassendefinitionen

    /// <summary>
    /// Shared base for the microCASSY variants; subclasses override only display and timing
    /// properties plus GetSensorBox, and inherit channel setup and drawing from here.
    /// </summary>
    public abstract class MicroCASSY : OscTimerCASSY
    {
        protected override int TxdDelay
        {
            get { return base.TxdDelay; }
            // The assigned value is discarded, so any assignment through this property stores 0 in
            // the base delay.
            set { base.TxdDelay = 0; }
        }

        /// <summary>
        /// White is only a fallback for DrawGraphic; each concrete variant below overrides it with
        /// its own color.
        /// </summary>
        [Browsable(false)]
        protected virtual Color Color { get { return Color.White; } }

        [Browsable(false)]
        public override bool VariableMeanTime { get { return true; } }



        #region Dev. spec. data

        /// <summary>
        /// Reserved user data begins at 0 for these devices.
        /// </summary>
        [Browsable(false)]
        protected override int ReservedUserDataStart { get { return 0; } }

        #endregion



        /// <remarks>
        /// ATTN: Verwendet newWhenAdded = 2 um fuer jeden newWhenAdded CASSYIOs einen 
        /// neuen Block zuzulegen.
        /// Inkompatibel waechst dann aber auch das CASSY-File mit jedem Eintrag um 8kB. 
        /// Deshalb z.Z. verwendung von statischem CASSYIOs.
        /// </remarks>
        internal MicroCASSY(IContainer container, Pids pid) : base(container, pid, null, 1)
        {
            // The chained assignment sets both the USB input and output report sizes to 64.
            UsbInReportSize = UsbOutReportSize = 64;
        }



        #region Metoden

        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            // Exactly one channel, index 0, is inserted at the position given by indexCASSY, which
            // is why DrawGraphic looks up only index 0.
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            // The body is drawn before the channel so the channel graphic is painted over it.
            g.DrawMicroCASSY(Color, Valid);
            CASSYIO cs = cassyios[this, 0];
            // If no channel 0 is registered for this device in the given collection, the lookup is
            // null and only the body is drawn.
            if (cs != null)
                cs.DrawGraphic(g, g.InputB);
        }

        #endregion
    }



    /// <summary>
    ///  Virtuelle Klasse eines microCASSY Spannung 
    /// </summary>
    public class MicroCASSYVoltage : MicroCASSY
    {
        #region Properties

        [Browsable(false)]
        protected override Color Color { get { return Color.FromArgb(0, 0, 180); } }

        [Browsable(false)]
        public override string Text { get { return Resources.DeviceMicroVoltage; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.MicroVoltage; } }


        /// <summary>
        /// 0.01 / 1000.0 evaluates to 0.00001 (1e-5); the current variant uses the same value.
        /// </summary>
        [Browsable(false)]
        public override double MinIntervalTime { get { return 0.01 / 1000.0; } }


        /// <summary>
        /// The oscilloscope count is effectively unlimited through Int32.MaxValue, while the
        /// pretrigger count below is capped at 5000.
        /// </summary>
        [Browsable(false)] //!!ATTN: hier  Workaround
        public override int MaxOscilloscopeCount { get { return Int32.MaxValue; } }


        [Browsable(false)] //!!ATTN: hier  Workaround
        public override int MaxPretriggerCount { get { return 5000; } }



        #endregion


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        public MicroCASSYVoltage()
            : this(null)
        {
        }


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        /// <param name="container">container</param> 
        public MicroCASSYVoltage(IContainer container)
            : base(container, Pids.MicroCASSYVoltage)
        {
        }


        /// <summary>
        /// The ab argument is ignored: a closed device reports 0, an open one always the fixed code
        /// below.
        /// </summary>
        public override int GetSensorBox(int ab)
        {
            if (!IsOpen) return 0;

            return 52811;
        }
    }


    /// <summary>
    ///  Virtuelle Klasse eines microCASSY Strom
    /// </summary>
    public class MicroCASSYCurrent : MicroCASSY
    {
        #region Properties

        [Browsable(false)]
        protected override Color Color { get { return Color.FromArgb(200, 0, 0); } }

        [Browsable(false)]
        public override string Text { get { return Resources.DeviceMicroCurrent; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.MicroCurrent; } }


        [Browsable(false)]
        public override double MinIntervalTime { get { return 0.01 / 1000.0; } }


        [Browsable(false)] //!!ATTN: hier  Workaround
        public override int MaxOscilloscopeCount { get { return Int32.MaxValue; } }


        [Browsable(false)] //!!ATTN: hier  Workaround
        public override int MaxPretriggerCount { get { return 5000; } }

        #endregion


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        public MicroCASSYCurrent()
            : this(null)
        {
        }


        /// <summary>
        /// Konstruktor
        /// </summary> 
        /// <param name="container">container</param> 
        public MicroCASSYCurrent(IContainer container)
            : base(container, Pids.MicroCASSYCurrent)
        {
        }


        /// <summary>
        /// Same pattern as the voltage variant: ab is unused, 0 while closed, otherwise a fixed
        /// code distinct from the other variants.
        /// </summary>
        public override int GetSensorBox(int ab)
        {
            if (!IsOpen) return 0;

            return 52812;
        }
    }


    /// <summary>
    ///  Virtuelle Klasse eines microCASSY Temperatur
    /// </summary> 
    public class MicroCASSYTemperature : MicroCASSY
    {
        #region Properties

        [Browsable(false)]
        protected override Color Color { get { return Color.FromArgb(240, 255, 70); } }

        [Browsable(false)]
        public override string Text { get { return Resources.DeviceMicroTemperature; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.MicroTemperature; } }



        /// <summary>
        /// 100 / 1000.0 evaluates to 0.1, ten thousand times the 1e-5 minimum of the voltage and
        /// current variants; the pH variant uses the same value.
        /// </summary>
        [Browsable(false)]
        public override double MinIntervalTime { get { return 100 / 1000.0; } }

        #endregion


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        public MicroCASSYTemperature()
            : this(null)
        {
        }


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        /// <param name="container">container</param> 
        public MicroCASSYTemperature(IContainer container)
            : base(container, Pids.MicroCASSYTemperature)
        {
        }


        /// <summary>
        /// As in the other variants, ab is not used and 0 is returned until the device is open.
        /// </summary>
        public override int GetSensorBox(int ab)
        {
            if (!IsOpen) return 0;

            //ATTN: Hier ist die Galvanik noch besonder.
            return 52815;
        }
    }


    /// <summary>
    ///  Virtuelle Klasse eines microCASSY pH-Wert
    /// </summary>
    /// <remarks>
    /// ATTN: Im Treiber gibt es in Teilen widersprüchliche Aussagen (u.a. zu zusätzliche Channels.
    ///       Sollte aber aktuell noch egal sein.
    /// </remarks>
    public class MicroCASSYPH : MicroCASSY
    {
        #region Properties

        /// <summary>
        /// Light gray distinguishes this variant from the blue, red and yellow colors of the other
        /// three in DrawGraphic.
        /// </summary>
        [Browsable(false)]
        protected override Color Color { get { return Color.FromArgb(200, 200, 200); } }

        [Browsable(false)]
        public override string Text { get { return Resources.DeviceMicroPH; } }

        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.MicroPH; } }


        [Browsable(false)]
        public override double MinIntervalTime { get { return 100 / 1000.0; } }

        #endregion


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        public MicroCASSYPH()
            : this(null)
        {
        }


        /// <summary>
        ///  Konstruktor
        /// </summary> 
        /// <param name="container">container</param> 
        public MicroCASSYPH(IContainer container)
            : base(container, Pids.MicroCASSYPH)
        {
        }


        /// <summary>
        /// ab is ignored here too; the result depends only on whether the device is open.
        /// </summary>
        public override int GetSensorBox(int ab)
        {
            if (!IsOpen) return 0;

            return 52818;
        }
    }


    #endregion
}
