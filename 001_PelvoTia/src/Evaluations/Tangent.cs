/*
 * Fits a straight line through the valid neighbours of a selected point and draws it as a tangent,
 * working in log space on any axis whose Conversion is Log. Calculate takes the slope from the
 * nearest valid points on either side and places the line through the selected point. f maps x
 * through the same conversions, so the drawn line and the status formula agree.
 */
using System;
using System.Text;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
    public class Tangent : PointEvaluation
    {
        public const string XmlName = "tangent";

        /// <summary>
        /// a is the slope and b the intercept, both in ConvertedLogValue units, so f computes a·x +
        /// b only after converting x.
        /// </summary>
        private double a; // zeroth and first order fit parameter
        private double b; // zeroth and first order fit parameter

        protected override bool PaintAsSingleLine => !Curve.Curves.Polar;

        // --- general --------------------------------------------

        internal override double f(double x)
        {
            // For example, with both axes Log, a = 2 and b = 0, x = 10 becomes 1, then y = 2 and
            // finally 10² = 100.
            if (XAxis.Conversion == Conversion.Log)
                x = Math.Log10(x);

            double y = a * x + b;
            if (YAxis.Conversion == Conversion.Log)
                y = Math.Pow(10, y);

            return y;
        }

        protected override bool Calculate()
        {
            if (Index < 0) return false;

            int i = Index;
            ChannelValue x1, y1;
            // Steps left until a point valid on both axes is found or index 0 is reached; if none
            // is valid, the selected point stands in for that side.
            do
            {
                i--;
                x1 = XAxis[i]; y1 = YAxis[i];
            } while (i > 0 && !(ChannelValue.Valid(x1, y1)));
            if (!(ChannelValue.Valid(x1, y1)))
            {
                x1 = XAxis[Index]; y1 = YAxis[Index];
            }

            i = Index;
            ChannelValue x2, y2;
            // Steps right up to YAxis.ValueCount. If both sides fall back to the selected point,
            // x1 equals x2 and Calculate returns false below.
            do
            {
                i++;
                x2 = XAxis[i]; y2 = YAxis[i];
            } while (i < YAxis.ValueCount && !(ChannelValue.Valid(x2, y2)));
            if (!(ChannelValue.Valid(x2, y2)))
            {
                x2 = XAxis[Index]; y2 = YAxis[Index];
            }

            // Equal x values would make the slope a division by zero.
            if (x1 == null || x2 == null || y1 == null || y2 == null || x1.ConvertedLogValue == x2.ConvertedLogValue)
                return false;

            a = (y2.ConvertedLogValue - y1.ConvertedLogValue) / (x2.ConvertedLogValue - x1.ConvertedLogValue);
            // The intercept makes the line pass through the selected point rather than through its
            // neighbours.
            b = YAxis[Index].ConvertedLogValue - a * XAxis[Index].ConvertedLogValue;
            DrawStatusLine();
            return true;
        }

        protected override string GetStatusLine()
        {
            var sb = new StringBuilder();
            sb.Append(ChannelValue.ToString("A", a * YFactor / XFactor, ChannelValue.Precision(0.003 * YLogRange / XLogRange), Evaluation.DivUnits(YLogUnit, XLogUnit)));
            sb.Append(";   ");
            sb.Append(ChannelValue.ToString("B", b * YFactor, YLogDec, YLogUnit));
            sb.Append("   ");
            // Picks the formula text that matches f for the four combinations of linear and Log
            // axes.
            sb.Append(
                XAxis.Conversion == Conversion.Log ? (
                YAxis.Conversion == Conversion.Log ? "(x^A*10^B)" : "($A$*log$x$+$B$)") : (
                YAxis.Conversion == Conversion.Log ? "(10^(A*x+B))" : "($A$*$x$+$B$)"));
            return sb.ToString();
        }

        //--- xml

        protected override void Write(XmlWriter xml)
        {
            base.Write(xml);
            xml.WriteAttributeString("a", XmlConvert.ToString(a));
            xml.WriteAttributeString("b", XmlConvert.ToString(b));
        }

        // --- constructor(s) -------------------------------------

        public Tangent(Curves curves) : base(XmlName, curves, true)
        { }

        public Tangent(XmlReader xml, Curves curves) : base(xml, curves)
        {
            // Restores the fit from the attributes written by Write, so the names a and b must
            // match.
            a = XmlConvert.ToDouble(xml.GetAttribute("a"));
            b = XmlConvert.ToDouble(xml.GetAttribute("b"));
        }
    }
}
