/*
 * Supplies helpers for a Xamarin.Forms UI: a tracker that removes disposed objects from registered
 * collections, a measured-value type, and a set of IValueConverter classes for bindings.
 * DisposedRemover hooks the Disposed event of every item in a watched observable collection, keeps
 * those hooks current through CollectionChanged, and removes a disposed sender from each
 * collection in Collections. ChannelValue stores a number in base units (seconds for Min and Hour,
 * plain units for MilliSec and Kilo). It parses text and XML into that form, converts it through
 * Conversion, and formats it back by TimeScale and decimals. ChannelValueConverter chains the
 * ChannelValue formatting and parsing paths for two-way text bindings, while the other converters
 * map bools, enums, interfaces and numbers for display.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Xml;
using WELVAVEX.Api.IOs;
using WELVAVEX.Api;

namespace PelvoTia
{
    /// <summary>
    /// Keeps Collections in step with the lifetime of the objects in Objects. Each item's Disposed
    /// event is hooked, and when it fires the sender is removed from every registered collection.
    /// </summary>
    public class DisposedRemover
    {
        List<IDisposedEvent> objectsCopy = new List<IDisposedEvent>();
        /// <summary>
        /// The watched collection is enumerated as ICollection and its items are cast to
        /// IDisposedEvent, so an assigned value must be both, or the setter's loops throw.
        /// </summary>
        INotifyCollectionChanged objects;

        public DisposedRemover()
        {
            // Starts empty; callers add the IDictionary or IList instances that must lose an
            // object when it is disposed.
            Collections = new List<ICollection>();
        }

        /// <summary>
        /// An IDictionary entry drops the key equal to the sender and an IList entry drops the
        /// first equal element; any other collection type makes object_Disposed throw
        /// ArgumentException.
        /// </summary>
        public List<ICollection> Collections { get; private set; }

        public INotifyCollectionChanged Objects
        {
            get
            {
                return objects;
            }
            set
            {
                // Unhooks the old collection and its items before the swap, so disposing an item
                // no longer in Objects removes nothing and later changes to that collection are
                // ignored.
                if (objects != null)
                {
                    foreach (IDisposedEvent o in objects as ICollection)
                        o.Disposed -= object_Disposed;
                    objects.CollectionChanged -= objects_CollectionChanged;
                }
                objectsCopy.Clear();
                objects = value;
                // Setting null only detaches; otherwise CollectionChanged is hooked first and then
                // each existing item.
                if (objects != null)
                {
                    objects.CollectionChanged += objects_CollectionChanged;
                    foreach (IDisposedEvent o in objects as ICollection)
                        o.Disposed += object_Disposed;
                }
            }
        }

        /// <summary>
        /// The sender is the disposed object. Collections are tried in order, and removing an
        /// absent key or element does nothing for IDictionary and IList. An ArgumentException from
        /// an unsupported type stops the loop, so later collections keep the object.
        /// </summary>
        void object_Disposed(object sender, EventArgs e)
        {
            foreach (ICollection collection in Collections)
            {
                if (collection is IDictionary)
                    ((IDictionary)collection).Remove(sender);
                else if (collection is IList)
                    ((IList)collection).Remove(sender);
                else
                    throw new ArgumentException("Wrong collection type, must be IDictionary or IList");
            }
        }

        /// <summary>
        /// Mirrors each change of the watched collection onto Disposed subscriptions, so current
        /// items are hooked and removed items stop triggering removals.
        /// </summary>
        void objects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IDisposedEvent o in e.NewItems)
                        o.Disposed += object_Disposed;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IDisposedEvent o in e.OldItems)
                        o.Disposed -= object_Disposed;
                    break;
                // Old items are unhooked before new ones are hooked, so an item present on both
                // sides ends up subscribed once.
                case NotifyCollectionChangedAction.Replace:
                    foreach (IDisposedEvent o in e.OldItems)
                        o.Disposed -= object_Disposed;
                    foreach (IDisposedEvent o in e.NewItems)
                        o.Disposed += object_Disposed;
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (IDisposedEvent o in objectsCopy)
                        o.Disposed -= object_Disposed;
                    foreach (IDisposedEvent o in objects as ICollection)
                        o.Disposed += object_Disposed;
                    throw new NotImplementedException();
                // Move changes only positions, so no subscription changes are needed.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// A numeric reading with display settings. val holds the value in base units, Dec is the
    /// decimals to show, TimeScale is the display unit or time format, and Conversion is a
    /// transform between the stored and the converted value.
    /// </summary>
    public class ChannelValue
    {
        int dec;
        double val;
        TimeScale timeScale;
        Conversion conversion;
        static int counter;

        public double Value { get { return val; } set { val = value; } }
        public double ConvertedValue { get { return GetConvertedValue(); } set { SetConvertedValue(value); } }
        /// <summary>
        /// For Log, gives log10 of ConvertedValue, which is NaN when val is at or below 1e-10;
        /// every other mode returns ConvertedValue unchanged.
        /// </summary>
        public double ConvertedLogValue { get { return this.Conversion == Conversion.Log ? Math.Log10(ConvertedValue) : ConvertedValue; } }
        public int Dec { get { return dec; } set { dec = value; } }
        public TimeScale TimeScale { get { return timeScale; } set { timeScale = value; } }
        /// <summary>
        /// Multiplier from the stored base value to the displayed unit; for example, MilliSec gives
        /// 1000, so a stored 0.25 reads as 250.
        /// </summary>
        public double TimeFactor { get { return GetTimeFactor(TimeScale); } }
        public Conversion Conversion { get { return conversion; } set { conversion = value; } }

        /// <summary>
        /// Takes Dec, TimeScale and Conversion from the channel, which must not be null here.
        /// </summary>
        public ChannelValue(double value, Channel channel)
            : this(value, channel.Dec, channel.TimeScale, channel.Conversion)
        {
        }
        /// <summary>
        /// Reuses this instance with the channel's settings and a new value, without touching
        /// counter.
        /// </summary>
        public void Reset(double value, Channel channel)
        {
            Reset(value, channel.Dec, channel.TimeScale, channel.Conversion);
        }
        /// <summary>
        /// Overrides the channel's decimals with dec while keeping its time scale and conversion.
        /// </summary>
        public ChannelValue(double value, int dec, Channel channel)
            : this(value, dec, channel.TimeScale, channel.Conversion)
        {
        }

        public ChannelValue(double value, int dec, TimeScale ts, Conversion conv)
        {
            val = value;
            this.dec = dec;
            timeScale = ts;
            conversion = conv;
            Interlocked.Increment(ref counter);
        }
        
        public void Reset(double value, int dec, TimeScale ts, Conversion conv)
        {
            val = value;
            this.dec = dec;
            timeScale = ts;
            conversion = conv;
        }

        /// <summary>
        /// Reads a value element at or after the reader's position. An empty element is skipped and
        /// yields null, matching WriteNull. Settings default to the channel's (0, None, None with
        /// no channel) and are overridden by the dec, timescale and conversion attributes, matching
        /// Write, which emits only differing attributes. For example, &lt;value
        /// dec="3"&gt;1.5&lt;/value&gt; with a channel of Dec 2 gives Dec 3.
        /// </summary>
        public static ChannelValue Create(XmlReader xml, Channel channel)
        {
            xml.MoveToContent();
            if (xml.IsEmptyElement)
            {
                xml.Skip();
                return null;
            }
            int dec = channel == null ? 0 : channel.Dec;
            TimeScale ts = channel == null ? TimeScale.None : channel.TimeScale;
            Conversion conv = channel == null ? Conversion.None : channel.Conversion;
            // Attributes with other names are ignored; timescale and conversion are read as
            // integers and cast directly to their enums.
            for (int i = 0; i < xml.AttributeCount; i++)
            {
                xml.MoveToAttribute(i);
                switch (xml.Name)
                {
                    case "dec":
                        dec = xml.ReadContentAsInt();
                        break;
                    case "timescale":
                        ts = (TimeScale)xml.ReadContentAsInt();
                        break;
                    case "conversion":
                        conv = (Conversion)xml.ReadContentAsInt();
                        break;
                }
            }
            // Returns to the element node so ReadElementContentAsDouble can read and consume it;
            // the element must be named value with no namespace.
            xml.MoveToElement();
            return new ChannelValue(xml.ReadElementContentAsDouble("value", ""), dec, ts, conv);
        }

        /// <summary>
        /// value can be in one of this formats:
        /// - x (TimeScale.None/MilliSec/Kilo)
        /// - -x:dd:ss or -x:dd (only min, hour and h+d format)
        /// - -x (only min and hour time scale)
        /// - x:yy (except h+d:yy:SS)
        /// - x+d:yy:SS (only hour time scale)
        /// </summary>
        public ChannelValue(string value, int dec, TimeScale ts, Conversion conv)
        {
            // factor becomes -1 when, for Min or Hour, a minus sign precedes the first colon. The
            // digits are then parsed as positive and the sign is applied at the end; for example,
            // "-1:30" in Min gives -(60*1+30) = -90. A minus sign with no colon stays in the text
            // and is parsed by ParseInside, so "-5" in Min gives -300.
            double factor = 1;
            this.dec = dec;
            if (ts == TimeScale.Min || ts == TimeScale.Hour)
            {
                int i = value.IndexOf('-');
                int j = value.IndexOf(':');
                if (i >= 0 && j > 0 && i < j)
                {
                    value = value.Substring(i + 1);
                    factor = -1;
                }
            }
            // Assigns timeScale while selecting the branch. val starts at 0 in a new instance, so
            // the += steps below accumulate from zero.
            switch ((timeScale = ts))
            {
                case TimeScale.MilliSec:
                    // MilliSec text is in milliseconds and Kilo text is in thousands, and both are
                    // stored in base units: "250" becomes 0.25 or 250000.
                    val = ParseInside(value) / 1000.0;
                    break;
                case TimeScale.Kilo:
                    val = ParseInside(value) * 1000.0;
                    break;
                // Hour accepts h:mm:ss, h:mm, d+h:mm:ss and plain hours, and peels fields off
                // right to left. For "1+2:03:04", the seconds give 4 and the minutes add 180; then
                // "1+2" adds 86400 and 7200, for a total of 93784.
                case TimeScale.Hour:
                    if (value.Contains(":"))
                    {
                        string h = value.Substring(value.IndexOf(':') + 1);
                        if (h.Contains(":"))
                        {
                            val = ParseInside(h.Substring(h.IndexOf(':') + 1));
                            // Keeps a seconds or minutes field below 100 by dividing by 10, so
                            // "345" counts as 34.5.
                            while (val >= 100)
                                val /= 10;
                            h = h.Substring(0, h.IndexOf(':'));
                        }
                        double min = ParseInside(h);
                        while (min >= 100)
                            min /= 10;
                        val += 60 * min;
                        value = value.Substring(0, value.IndexOf(':'));
                    }
                    if (value.Contains("+"))
                    {
                        val += 86400 * ParseInside(value.Substring(0, value.IndexOf('+')));
                        value = value.Substring(value.IndexOf('+') + 1);
                    }
                    val += 3600 * ParseInside(value);
                    break;
                // Min accepts m:ss or plain minutes, stored as seconds; "2:05" gives 125.
                case TimeScale.Min:
                    if (value.Contains(":"))
                    {
                        val = ParseInside(value.Substring(value.IndexOf(':') + 1));
                        while (val >= 100)
                            val /= 10;
                        value = value.Substring(0, value.IndexOf(':'));
                    }
                    val += 60 * ParseInside(value);
                    break;
                case TimeScale.None:
                    val = ParseInside(value);
                    break;
            }
            // The sign is applied last. Dec is the given value and is not derived from the text.
            val *= factor;
            conversion = conv;
        }

        ~ChannelValue()
        {
            Interlocked.Decrement(ref counter);
        }

        /// <summary>
        /// MilliSec gives 1000, Min 1/60, Hour 1/3600, Kilo 1/1000, and every other scale gives 1;
        /// multiplying a stored value by the result gives the displayed number.
        /// </summary>
        public static double GetTimeFactor(TimeScale timeScale)
        {
            switch (timeScale)
            {
                case TimeScale.MilliSec:
                    return 1000;
                case TimeScale.Min:
                    return 0.016666666666666666;
                case TimeScale.Hour:
                    return 0.0002777777777777778;
                case TimeScale.Kilo:
                    return 0.001;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Square gives val², Inv gives 1/val and InvSquare gives 1/val². Log passes val through
        /// only above 1e-10 and otherwise returns NaN, so Log10 in ConvertedLogValue never sees
        /// zero or a negative. With Inv and val 0 the result is infinity, which Valid rejects.
        /// </summary>
        double GetConvertedValue()
        {
            switch (Conversion)
            {
                case Conversion.Square: return val * val;
                case Conversion.Inv: return 1 / val;
                case Conversion.InvSquare: return 1 / val / val;
                case Conversion.Log: return val > 0.0000000001 ? val : double.NaN;
                default: return val;
            }
        }

        /// <summary>
        /// Inverts GetConvertedValue: Square with 9 stores 3, and InvSquare with 4 stores 0.5. Log
        /// and None store the value as given. A negative input to Square gives NaN through
        /// Math.Sqrt.
        /// </summary>
        void SetConvertedValue(double value)
        {
            switch (Conversion)
            {
                case Conversion.Square: val = Math.Sqrt(value); break;
                case Conversion.Inv: val = 1 / value; break;
                case Conversion.InvSquare: val = 1 / Math.Sqrt(value); break;
                default: val = value; break;
            }
        }

        /// <summary>
        /// True only for a non-null instance whose raw and converted values are both finite.
        /// </summary>
        public static bool Valid(ChannelValue value)
        { return value != null && !double.IsInfinity(value.Value) && !double.IsNaN(value.Value) && !double.IsInfinity(value.ConvertedValue) && !double.IsNaN(value.ConvertedValue); }

        public static bool Valid(ChannelValue value1, ChannelValue value2)
        { return Valid(value1) && Valid(value2); }

        /// <summary>
        /// Chooses decimals for a magnitude as -round(log10|v| - 0.3), clamped to -9..9, with 9 for
        /// zero. For 0.0123, log10 is about -1.91, and subtracting 0.3 gives -2.21, which rounds to
        /// -2, so the result is 2 decimals. For 1234 the result is -3, which makes ToString round
        /// to thousands.
        /// </summary>
        public static int Precision(double value)
        {
            int dec = 9;
            if (value != 0)
            {
                dec = -(int)Math.Round(Math.Log10(Math.Abs(value)) - 0.3);
                if (dec < -9)
                    dec = -9;
                if (dec > 9)
                    dec = 9;
            }
            return dec;
        }

        /// <summary>
        /// Writes the raw base-unit val. Attributes appear only where this instance differs from
        /// the channel (or from 0, None, None with no channel), so Create with the same channel
        /// restores identical settings.
        /// </summary>
        public void Write(XmlWriter xml, Channel channel)
        {
            xml.WriteStartElement("value");
            int dec = channel == null ? 0 : channel.Dec;
            TimeScale ts = channel == null ? TimeScale.None : channel.TimeScale;
            Conversion conv = channel == null ? Conversion.None : channel.Conversion;
            if (Dec != dec)
                xml.WriteAttributeString("dec", XmlConvert.ToString(Dec));
            if (TimeScale != ts)
                xml.WriteAttributeString("timescale", XmlConvert.ToString((int)TimeScale));
            if (Conversion != conv)
                xml.WriteAttributeString("conversion", XmlConvert.ToString((int)Conversion));
            xml.WriteValue(val);
            xml.WriteEndElement();
        }

        /// <summary>
        /// Writes an empty value element, which Create reads back as null.
        /// </summary>
        public static void WriteNull(XmlWriter xml)
        {
            xml.WriteElementString("value", null);
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool rounded)
        {
            return ToString(true, rounded);
        }

        /// <summary>
        /// With normalDec true, plain numbers use Dec and times show full h:mm:ss or m:ss. With
        /// false, the output is compact: G5 numbers, minutes without seconds and hours without
        /// seconds.
        /// </summary>
        public string ToString(bool normalDec, bool rounded)
        {
            // When a time scale is combined with a conversion, a None-scale copy holds val
            // multiplied by TimeFactor. The value is then shown as a plain number in the display
            // unit instead of a time format; for example, Min with 120 shows 2.
            if (TimeScale != TimeScale.None && Conversion != Conversion.None)
            {
                return new ChannelValue(val * TimeFactor, dec, TimeScale.None, Conversion).ToString(normalDec, rounded);
            }

            string s = "";
            int sec;
            switch (TimeScale)
            {
                case TimeScale.MilliSec:
                    // Dec counts decimals of the base unit, so milliseconds need dec-3: Dec 4 with
                    // val 0.0125 shows 12.5.
                    if (normalDec)
                        s = ToString(1000.0 * val, dec - 3, rounded);
                    else
                        s = Math.Abs(val) < 0.0000000001 ? "0" : (1000.0 * val).ToString("G5", CultureInfo.CurrentCulture);
                    break;
                case TimeScale.Kilo:
                    // Thousands shift the other way, so Dec 0 with val 2500 shows 2.500.
                    if (normalDec)
                        s = ToString(val / 1000.0, dec + 3, rounded);
                    else
                        s = Math.Abs(val) < 0.0000000001 ? "0" : (val / 1000.0).ToString("G5", CultureInfo.CurrentCulture);
                    break;
                case TimeScale.Min:
                    sec = 0;
                    // Values beyond ±2e9 seconds would not fit in an int, so they display as zero.
                    // Otherwise seconds are rounded, and the sign is written once before the
                    // absolute fields: -90 gives "-1:30", or "-1" in compact form.
                    if (Math.Abs(val) <= 2000000000)
                        sec = (int)Math.Round(val);
                    if (sec < 0)
                        s = "-";
                    if (normalDec)
                        s += string.Format(CultureInfo.CurrentCulture, "{0:D}:{1:D2}", Math.Abs(sec) / 60, Math.Abs(sec) % 60);
                    else
                        s += string.Format(CultureInfo.CurrentCulture, "{0:D}", Math.Abs(sec) / 60);
                    break;
                case TimeScale.Hour:
                    sec = 0;
                    if (Math.Abs(val) <= 2000000000)
                        sec = (int)Math.Round(val);
                    if (sec < 0)
                        s = "-";
                    int h = Math.Abs(sec) / 3600;
                    // Whole days are split off as "d+" once hours reach 24: 93784 seconds gives 26
                    // hours, shown as "1+2:03:04".
                    if (h >= 24)
                    {
                        s += (h / 24).ToString(CultureInfo.CurrentCulture) + "+";
                        h = h % 24;
                    }
                    if (normalDec)
                        s += string.Format(CultureInfo.CurrentCulture, "{0:D}:{1:D2}:{2:D2}", h, Math.Abs(sec) / 60 % 60, Math.Abs(sec) % 60);
                    else
                        s += string.Format(CultureInfo.CurrentCulture, "{0:D}:{1:D2}", h, Math.Abs(sec) / 60 % 60);
                    break;
                case TimeScale.None:
                    if (normalDec)
                        s = ToString(val, dec, rounded);
                    else
                        s = Math.Abs(val) < 0.0000000001 ? "0" : val.ToString("G5", CultureInfo.CurrentCulture);
                    break;
            }
            // Compact time formats can yield "-0", for example Min with -30 seconds, which is
            // shown as "0"; the full form keeps "-0:30".
            if (!normalDec && s == "-0")
                s = "0";
            return s;
        }

        /// <summary>
        /// Pads a non-negative value with a leading space so it aligns with negatives. A unit
        /// starting with "1/" loses the 1: a value shown as 2 with "1/s" gives " 2 /s".
        /// </summary>
        public string ToString(string unit)
        {
            StringBuilder sb = new StringBuilder();
            string v = ToString();
            if (v.Length > 0 && v[0] != '-')
                sb.Append(" ");
            sb.Append(v);
            if (!string.IsNullOrEmpty(unit))
            {
                sb.Append(" ");
                sb.Append(unit.StartsWith("1/", StringComparison.Ordinal) ? unit.Substring(1) : unit);
            }
            return sb.ToString();
        }

        /// <summary>
        /// With a symbol, prefixes "$symbol$ = " to the value and unit text.
        /// </summary>
        public string ToString(string symbol, string unit)
        {
            if (string.IsNullOrEmpty(symbol))
                return ToString(unit);
            else
                return "$" + symbol + "$ = " + ToString(unit);
        }

        /// <summary>
        /// Shows value to relative precision rel. The decimals are -floor(log10|value*rel|), capped
        /// at 9; the result is rounded and trailing zeros are trimmed. With 3.14159 and rel 0.001,
        /// log10 of 0.00314 is about -2.5, whose floor is -3, so 3 decimals give "3.142". With 2
        /// and rel 0.01, the result "2.00" trims to "2".
        /// </summary>
        public static string ToString(double value, double rel)
        {
            if (value == 0 || rel == 0)
                return "0";
            int dec = -(int)Math.Floor(Math.Log10(Math.Abs(value * rel)));
            if (dec > 9)
                dec = 9;

            string s = ToString(value, dec);
            // Trimming is skipped for exponent notation. It stops at the first non-zero digit, or
            // after removing a bare decimal separator.
            if (!s.Contains("E") && !s.Contains("e"))
                while (s.Contains(".") || s.Contains(","))
                {
                    if (s[s.Length - 1] == '0')
                        s = s.Remove(s.Length - 1);
                    else
                    {
                        if (s[s.Length - 1] == '.' || s[s.Length - 1] == ',')
                            s = s.Remove(s.Length - 1);
                        break;
                    }
                }
            return s;
        }

        public static string ToString(double value, int dec)
        { return ToString(value, dec, true); }

        /// <summary>
        /// NaN gives a single space. A negative dec rounds, or truncates when rounded is false, to
        /// a multiple of 10^-dec and prints no decimals, so 1234 with dec -2 gives "1200". A
        /// non-negative dec prints that many decimals in the current culture after optional
        /// truncation: 1.239 with dec 2 gives "1.24" rounded or "1.23" truncated.
        /// </summary>
        static string ToString(double value, int dec, bool rounded)
        {
            if (double.IsNaN(value))
                return " ";

            if (dec < 0)
            {
                double factor = 1;
                for (int i = dec; i < 0; i++)
                    factor *= 10;
                if (rounded)
                    value = Math.Round(value / factor) * factor;
                else
                    value = Math.Truncate(value / factor) * factor;
                dec = 0;
            }
            if (dec >= 0)
            {   // test rounding and proper toString
                if (!rounded)
                {
                    double factor = 1;
                    for (int i = dec; i > 0; i--)
                        factor *= 10;
                    value = Math.Truncate(value * factor) / factor;
                }
            }
            return value.ToString("F" + dec.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
        }

        public static string ToString(double value, int dec, string unit)
        {
            StringBuilder sb = new StringBuilder();
            // v is never empty, because the formatter returns either a single space or fixed-point
            // text; padding and unit handling match the instance ToString(unit).
            string v = ToString(value, dec);
            if (v[0] != '-')
                sb.Append(" ");
            sb.Append(v);
            if (!string.IsNullOrEmpty(unit))
            {
                sb.Append(" ");
                sb.Append(unit.StartsWith("1/", StringComparison.Ordinal) ? unit.Substring(1) : unit);
            }
            return sb.ToString();
        }

        public static string ToString(string symbol, double value, int dec, string unit)
        {
            // Adds the "$symbol$ = " prefix only when a symbol is given.
            if (string.IsNullOrEmpty(symbol))
                return ToString(value, dec, unit);
            else
                return "$" + symbol + "$ = " + ToString(value, dec, unit);
        }

        /// <summary>
        /// strict double.Parse: removes leading (and trailing) charachters not necessary for parsing
        /// </summary>
        public static double ParseInside(string s)
        {
            // Drops everything up to the first '=' so "x = 1.5" parses. Only the leading run of
            // spaces, signs, digits, separators and E characters is kept: "12.5 ms" parses as
            // 12.5. Text with no such leading run leaves an empty string, which Parse rejects with
            // FormatException.
            if (s.Contains("="))
                s = s.Remove(0, s.IndexOf('=') + 1);
            string remove = s.TrimStart(' ', '-', '+', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '.', 'E', 'e');
            return Parse(s.Substring(0, s.Length - remove.Length));
        }

        /// <summary>
        /// double.Parse: set InvariantCulture
        /// </summary>
        public static double Parse(string s)
        {
            try
            {
                // Commas become dots before invariant parsing, so "1,5" and "1.5" both give 1.5.
                // Overflow is rethrown as FormatException, so callers need to catch only one
                // exception type.
                return double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                throw new FormatException();
            }
        }
    }

    /// <summary>
    /// Maps true to TrueValue and false or null to FalseValue; ConvertBack returns true only when
    /// the value equals TrueValue.
    /// </summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { return value == null ? FalseValue : (bool)value ? TrueValue : FalseValue; }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return value == null ? false : value.Equals(TrueValue); }
    }

    /// <summary>
    /// Any value other than FalseValue, including null, becomes true, and ConvertBack maps true or
    /// null to TrueValue. For example, IntToBoolConverter with the default FalseValue 0 turns 0
    /// into false and 5 into true.
    /// </summary>
    public class ValueToBoolConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { return value == null ? true : !value.Equals(FalseValue); }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return value == null ? TrueValue : (bool)value ? TrueValue : FalseValue; }
    }

    /// <summary>
    /// Compares the value with FalseValue as object references, null by default, so any non-null
    /// binding becomes true; a parameter of "!" inverts both directions.
    /// </summary>
    public class ObjectToBoolConverter : IValueConverter
    {
        public ObjectToBoolConverter()
        { FalseValue = TrueValue = null; }

        public object FalseValue { get; set; }
        public object TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter is string && (string)parameter == "!" ? value == FalseValue : value != FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter is string && (string)parameter == "!" ? !(bool)value ? TrueValue : FalseValue : !(bool)value ? FalseValue : TrueValue;
        }
    }

    public class InterfaceToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            // The parameter names an interface in WELVAVEX.Api.IOs. A leading '!' inverts the result.
            // The name must be non-empty.
            bool not = ((string)parameter)[0] == '!';
            // Takes the second comma-separated part of CASSYIO's assembly-qualified name, which is
            // its assembly name, so Type.GetType searches the assembly that holds the
            // WELVAVEX.Api.IOs interfaces.
            string assemblyName = typeof(CASSYIO).AssemblyQualifiedName.Split(new char[] { ',' })[1];
            Type inter = Type.GetType("WELVAVEX.Api.IOs." + ((string)parameter).Substring(not ? 1 : 0) + "," + assemblyName);
            if (inter == null)
                return false;
            // True when the bound object's runtime type implements the named interface, flipped by
            // '!'. A name that does not resolve yields false whether or not '!' is given.
            return inter.GetTypeInfo().IsAssignableFrom(value.GetType().GetTypeInfo()) ? !not : not;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return null; }
    }

    public class BoolToStringConverter : BoolToValueConverter<string>
    { }

    public class BoolToColorConverter : BoolToValueConverter<Color>
    { }

    public class IntToBoolConverter : ValueToBoolConverter<int>
    { }

    /// <summary>
    /// Maps Origin to the int -1, 0 or 1, with unknown members also giving 0; ConvertBack uses only
    /// the sign of a double.
    /// </summary>
    public class OriginToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((Origin)value)
            {
                case Origin.Left:
                    return -1;
                case Origin.Center:
                    return 0;
                case Origin.Right:
                    return 1;
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = (double)value;
            return d < 0 ? Origin.Left : d > 0 ? Origin.Right : Origin.Center;
        }
    }

    /// <summary>
    /// Computes value × parameter × Factor − Offset, where the parameter string is parsed
    /// invariantly and counts as 1 when absent. For example, 10 with parameter "0.5", Factor 2 and
    /// Offset 1 gives 9. Sign "+" keeps positive results and replaces others with AbsMinimum; "-"
    /// keeps negatives and replaces others with 0.
    /// </summary>
    public class MultiplyConverter : IValueConverter
    {
        public MultiplyConverter()
        { Factor = 1; Offset = 0; Sign = string.Empty; AbsMinimum = 0; }

        public double Factor { get; set; }
        public double AbsMinimum { get; set; }
        public string Sign { get; set; }
        public double Offset { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double or int. A NaN double counts as 0, doubles return
            // doubles, and ints return the result rounded to int.
            bool @double = value is double;
            if (value is double && double.IsNaN((double)value))
                value = 0d;
            double val = ((@double ? (double)value : (int)value) * (parameter is string ? double.Parse(parameter as string, CultureInfo.InvariantCulture) : 1)) * Factor - Offset;
            if (Sign == "+")
                val = val > 0 ? Math.Abs(val) : AbsMinimum;
            else if (Sign == "-")
                val = val < 0 ? -Math.Abs(val) : 0;
            return @double ? val : (int)Math.Round(val);
        }

        /// <summary>
        /// Computes (value / parameter + Offset) / Factor from a double and does not reverse the
        /// Sign clamping.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return (((double)value) / (parameter is string ? double.Parse(parameter as string, CultureInfo.InvariantCulture) : 1) + Offset) / Factor; }
    }

    // multiplies with factor and returns base raised to power of value (or 0)
    public class PowerConverter : IValueConverter
    {
        public PowerConverter()
        { Factor = 1; Base = 0; }

        public double Factor { get; set; }
        public double Base { get; set; }

        /// <summary>
        /// Returns Factor × Base^value for int or double input: Base 10 with Factor 2 turns 3 into
        /// 2000, and ConvertBack, as log base Base of value/Factor, turns 2000 back into 3.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d;
            if (value is int)
                d = (int)value;
            else
                d = (double)value;
            return Factor * Math.Pow(Base, d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return Math.Log((double)value / Factor, Base); }
    }

    public class MeasurementToIntConverter : IValueConverter
    {
        /// <summary>
        /// Casts between Measurement and its underlying int in both directions.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { return (int)(Measurement)value; }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { return (Measurement)(int)value; }
    }

    /// <summary>
    /// Looks up the resource key TypeName_Member, so Origin.Left uses "Origin_Left". ConvertBack
    /// scans targetType's members for the one whose localized text equals the string and throws
    /// ArgumentException when none matches. The culture argument is unused;
    /// ResourceManager.GetString uses the current UI culture.
    /// </summary>
    public class EnumToLocalizedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            string s = value.GetType().Name + "_" + value.ToString();
            return PelvoTia.Languages.ResourceManager.GetString(s);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (string)value;
            foreach (object o in Enum.GetValues(targetType))
            {
                string ss = targetType.Name + "_" + o.ToString();
                if (s == PelvoTia.Languages.ResourceManager.GetString(ss))
                    return o;
            }
            throw new ArgumentException(null, "value");
        }
    }

    public class TriggerChoicesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true when the value's trimmed text equals one of the comma-separated,
            // trimmed entries in the parameter; for example, parameter "1, 2, 5" with value 2
            // gives true. Both value and parameter must be non-null.
            foreach (string s in ((string)parameter).Split(new char[] { ',' }))
                if (s.Trim() == value.ToString().Trim())
                    return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Formats a base-unit double as text through ChannelValue using this converter's TimeScale,
    /// and parses text back through ChannelValue's string constructor.
    /// </summary>
    public class ChannelValueConverter : IValueConverter
    {
        public ChannelValueConverter()
        { TimeScale = TimeScale.None; ZeroLeaveEmpty = false; }

        public TimeScale TimeScale { get; set; }
        public bool ZeroLeaveEmpty { get; set; }

        /// <summary>
        /// converts value to string;
        /// parameter must be int: number of decimals; optionally a second parameter can be added and set to "true" or "false" to force (or not) the usage of times in hh:mm:ss format 
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            bool zero = ZeroLeaveEmpty;
            int dec = 6;
            bool? normalDec = null;
            // The parameter is "dec" or "dec flag", split on a space; "2 false" gives 2 decimals
            // and compact output. A non-numeric dec or flag throws from int.Parse or bool.Parse.
            if (parameter is string)
            {
                string[] ss = ((string)parameter).Split(new char[] { ' ' });
                dec = int.Parse(ss[0]);
                if (ss.Length > 1)
                    normalDec = bool.Parse(ss[1]);
            }
            // Without a flag, Min and Hour use full time formats. Other scales get compact G5
            // output, which ignores dec for plain numbers.
            if (normalDec == null)
                normalDec = TimeScale == TimeScale.Min || TimeScale == TimeScale.Hour;
            ChannelValue cv = new ChannelValue(val, dec, TimeScale, Conversion.None);
            // With ZeroLeaveEmpty, an exact 0 becomes empty text instead of "0".
            return (val == 0 & zero) ? string.Empty : cv.ToString(normalDec.Value, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string s = (string)value;
            try
            {
                // Empty text reads as 0, and text that ParseInside rejects with FormatException
                // gives 0 instead of an exception; the decimals passed do not affect Value.
                ChannelValue cv = new ChannelValue(string.IsNullOrEmpty(s) ? "0" : s, 6, TimeScale, Conversion.None);
                return cv.Value;
            }
            catch (FormatException)
            { return 0; }
        }
    }

    public class CassyTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Delegates the text to CASSYTypeName.TypeToString, and ConvertBack is not supported.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        { return CASSYTypeName.TypeToString((CASSYTypes)value); }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        { throw new NotImplementedException(); }
    }
}
