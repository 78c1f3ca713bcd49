using System;
using System.ComponentModel;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Hand-held unit with the U and I inputs (AB 0 and 1, which also take sensor boxes), a type K
    /// thermocouple socket (AB 4) and timers for its boxes.
    /// </summary>
    public class MobileCASSY2 : OscTimerCASSY, ITimer, INiCrNi, IFirmware, IScl
    {
        /// <summary>
        /// The type K socket; its readings go through the mean-value command with the type K and
        /// NTC range codes.
        /// </summary>
        private const int TypeKAB = 4;

        /// <summary>
        /// Turns the amplified volts of the type K ranges into thermo millivolts. The amplifier is
        /// the one of the micro temperature unit (Box52815), whose five ranges the type K input
        /// repeats.
        /// </summary>
        private const double TypeKScale = (3.3 + 2.244) / 1.011 / 2.0 / 1.024 / 28.906976744186046 * 1000;

        // CASSY properties
        /// <summary>
        /// Returns a string describing this device
        /// </summary>
        [Browsable(false)]
        public override string Text
        {
            get { return Properties.Resources.DeviceMobileCASSY2; }
        }

        /// <summary>
        /// Returns the type of CASSY device
        /// </summary>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType
        {
            get { return CASSYTypes.Mobile2; }
        }

        // INiCrNi

        /// <summary>
        /// Reference-junction temperature in °C, from the 22 kΩ NTC at the type K socket.
        /// </summary>
        [Browsable(false)]
        public double NtcTemperature
        {
            get { return CASSYQuantity.Thermistor22K.ToTemperature52815(GetMinMaxMeanInput(TypeKAB, CASSYRanges.Ntc).Mean); }
        }

        /// <summary>
        /// Fine type K reading in °C, up to about 200 °C.
        /// </summary>
        [Browsable(false)]
        public double NiCrNiLowTemperature
        {
            get { return GetNiCrNiTemperature(CASSYRanges.TypeK0V1); }
        }

        /// <summary>
        /// Coarse type K reading in °C, up to 1200 °C.
        /// </summary>
        [Browsable(false)]
        public double NiCrNiHighTemperature
        {
            get { return GetNiCrNiTemperature(CASSYRanges.TypeK1V); }
        }

        public MobileCASSY2()
            : base(null, Pids.MobileCASSY2, null, 1)
        {
        }

        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 1));
            // The type K input is chosen by the rule of NoTypeKInput524005.SetSensorBoxValid: a
            // probe is there unless the reading is 0 or below with over-range. A device that does
            // not answer counts as without probe.
            bool probe;
            try
            {
                probe = NiCrNiLowTemperature > 0 || !OverRange;
            }
            catch (CASSYException)
            {
                probe = false;
            }
            cassyios.Insert(indexCASSY, probe ? new TypeKInput524005(this) : new NoTypeKInput524005(this));
        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawMobileCASSY2(Valid);

            CASSYIO io1 = cassyios[this, 0];
            CASSYIO io2 = cassyios[this, 1];
            if (io1 != null)
                io1.DrawGraphic(g, g.MobileInputA);
            if (io2 != null)
                io2.DrawGraphic(g, g.MobileInputB);
        }

        /// <summary>
        /// The SCL line of a box socket follows the range of a reading: the MiniDin range with SCL 0
        /// pulls it low, the plain one lets it high.
        /// </summary>
        public void SetScl(int ab, bool value)
        {
            GetInput(ab, value ? CASSYRanges.MiniDin3V3 : CASSYRanges.MiniDin3V3Scl0);
        }

        /// <summary>
        /// The thermo voltage is read last, so OverRange and UnderRange belong to it.
        /// </summary>
        private double GetNiCrNiTemperature(CASSYRanges range)
        {
            double ntc = NtcTemperature;
            double voltage = GetMinMaxMeanInput(TypeKAB, range).Mean;
            return CASSYQuantity.Thermoelement.ToTemperature(voltage * TypeKScale, ntc);
        }
    }
}
