using System;
using System.Xml;

namespace PelvoTia
{
    /// <summary>
    /// Value-axis interval of a channel. A value type, so a copy read from a channel can be
    /// changed (Min, Max, -=) without changing the channel's own range.
    /// </summary>
    public struct Range : IEquatable<Range>
    {
        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// Reads the attributes min and max of the element name and moves past that element.
        /// </summary>
        public Range(XmlReader xml, string name)
        {
            xml.MoveToContent();
            Min = XmlConvert.ToDouble(xml.GetAttribute("min"));
            Max = XmlConvert.ToDouble(xml.GetAttribute("max"));
            if (xml.Name == name)
                xml.Skip();
            xml.MoveToContent();
        }

        public double Min { get; set; }

        public double Max { get; set; }

        public double Width { get { return Max - Min; } }

        /// <summary>
        /// Ratio of the bounds, the width of a log axis: 1 to 1000 gives 1000.
        /// </summary>
        public double RelWidth { get { return Max / Min; } }

        /// <summary>
        /// An empty channel has the bounds +∞ and -∞, so it has no range.
        /// </summary>
        public bool IsInfinity { get { return double.IsInfinity(Min) || double.IsInfinity(Max); } }

        /// <summary>
        /// Widens both ends by factor of the width, or with Log by factor of the decades: 0..10
        /// with 0.05 gives -0.5..10.5, 1..100 with Log gives 0.79..126. A single value (width 0)
        /// is widened by factor of its amount (of a decade with Log), or by factor when it is 0.
        /// </summary>
        public Range Extend(double factor, RangeExtend extend)
        {
            if (extend == RangeExtend.Log)
            {
                double k = Math.Pow(Min == Max ? 10 : RelWidth, factor);
                return new Range(Min / k, Max * k);
            }
            double d = Width != 0 ? Width * factor : Min != 0 ? Math.Abs(Min) * factor : factor;
            return new Range(Min - d, Max + d);
        }

        /// <summary>
        /// True when this range reaches beyond range at either end.
        /// </summary>
        public bool OutOfRange(Range range)
        {
            return Min < range.Min || Max > range.Max;
        }

        /// <summary>
        /// Position of value as a fraction of this range: 0 at Min, 1 at Max.
        /// </summary>
        public double Normalize(double value)
        {
            return (value - Min) / Width;
        }

        /// <summary>
        /// The value at the fraction relative of range, the inverse of Normalize: 0.5 of 2..6
        /// gives 4.
        /// </summary>
        public static double Relative(Range range, double relative)
        {
            return range.Min + range.Width * relative;
        }

        public static Range operator +(Range range, double offset)
        {
            return new Range(range.Min + offset, range.Max + offset);
        }

        public static Range operator -(Range range, double offset)
        {
            return new Range(range.Min - offset, range.Max - offset);
        }

        /// <summary>
        /// The part range relative to the whole range: zoom 2..6 of range 0..10 gives 0.2..0.6.
        /// </summary>
        public static Range operator /(Range part, Range whole)
        {
            return new Range(whole.Normalize(part.Min), whole.Normalize(part.Max));
        }

        public static bool operator ==(Range left, Range right)
        {
            return left.Min == right.Min && left.Max == right.Max;
        }

        public static bool operator !=(Range left, Range right)
        {
            return !(left == right);
        }

        public bool Equals(Range other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Range && this == (Range)obj;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }
    }
}
