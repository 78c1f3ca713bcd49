using System;
using System.Globalization;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Unit and prefix texts of the quantities. A prefix is put in front of a unit, e.g. Milli + Volt
    /// gives "mV". A text in brackets after a space, e.g. " (20 ms)", is a range comment, not part of
    /// the unit (see CASSYRange).
    /// </summary>
    public static class Units
    {
        public const string None = "";

        // Prefixes
        public const string Nano = "n";
        public const string Micro = "µ";
        public const string Milli = "m";
        public const string Centi = "c";
        public const string Hecto = "h";
        public const string Kilo = "k";

        // Units
        public const string Ampere = "A";
        public const string Decibel = "dB";
        public const string DecibelA = "dB(A)";
        public const string DecibelMilliWatt = "dBm";
        public const string Degree = "°";
        public const string DegreeCelsius = "°C";
        public const string ElectronVolt = "eV";
        public const string FormazineAttenuationUnits = "FAU";
        public const string Gram = "g";
        public const string GramPerLiter = "g/l";
        public const string Hertz = "Hz";
        public const string Hour = "h";
        public const string Joule = "J";
        public const string Kelvin = "K";
        public const string Liter = "l";
        public const string LiterPerSecond = "l/s";
        public const string Lux = "lx";
        public const string Meter = "m";
        public const string Meter20MS = "m (20 ms)";
        public const string Meter40MS = "m (40 ms)";
        public const string Meter100MS = "m (100 ms)";
        public const string Meter200MS = "m (200 ms)";
        public const string MeterMercury = "mHg";
        public const string MeterPerSecond = "m/s";
        public const string MeterPerSecond2 = "m/s²";
        public const string Minute = "min";
        public const string MolPerLiter = "mol/l";
        public const string Newton = "N";
        public const string Ohm = "Ω";
        public const string Pascal = "Pa";
        public const string Percent = "%";
        public const string PerMinute = "1/min";
        public const string PerSecond = "1/s";
        public const string Radian = "rad";
        public const string RadianPerSecond2 = "rad/s²";
        public const string Second = "s";
        public const string Siemens = "S";
        public const string SiemensPerCentiMeter = "S/cm";
        public const string Tesla = "T";
        public const string Volt = "V";
        public const string Watt = "W";
        public const string WattPerMeter2 = "W/m²";

        /// <summary>
        /// Factor that turns a value in unit <paramref name="from"/> into the same value in unit
        /// <paramref name="to"/> when both differ only by a prefix: ("mV", "V") gives 0.001, ("J", "mJ")
        /// 1000 and ("mm", "cm") 0.1. Units that are not related by a prefix give 1.
        /// </summary>
        public static double GetUnitFactor(string from, string to)
        {
            if (from == null || to == null || from == to) return 1;
            // One unit is the other with one prefix in front, e.g. "mV" and "V".
            if (from.Length == to.Length + 1 && from.EndsWith(to, StringComparison.Ordinal))
                return GetPrefixFactor(from[0]);
            if (to.Length == from.Length + 1 && to.EndsWith(from, StringComparison.Ordinal))
                return 1 / GetPrefixFactor(to[0]);
            // Both carry a prefix in front of the same unit, e.g. "mm" and "cm".
            if (from.Length == to.Length && from.Length > 1 && string.CompareOrdinal(from, 1, to, 1, from.Length) == 0)
                return GetPrefixFactor(from[0]) / GetPrefixFactor(to[0]);
            return 1;
        }

        /// <summary>
        /// Scale of a prefix character; 1 when the character is no prefix.
        /// </summary>
        private static double GetPrefixFactor(char prefix)
        {
            switch (prefix.ToString())
            {
                case Nano: return 1e-9;
                case Micro: return 1e-6;
                case Milli: return 1e-3;
                case Centi: return 1e-2;
                case Hecto: return 1e2;
                case Kilo: return 1e3;
                default: return 1;
            }
        }

        /// <summary>
        /// Value and unit as shown: "10 V", "90°", or the bare value without a unit.
        /// </summary>
        public static string ConcatValueUnit(string value, string unit)
        {
            if (string.IsNullOrEmpty(unit)) return value;
            return unit == Degree ? value + unit : value + " " + unit;
        }

        public static string ConcatValueUnit(double value, string unit)
        {
            return ConcatValueUnit(value.ToString(CultureInfo.CurrentCulture), unit);
        }
    }
}
