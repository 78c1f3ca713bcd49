/*
 * Finds the steepest section of a curve inside the evaluation range and estimates the equivalence
 * volume as the slope-weighted centroid of that section. It can also find a second point midway
 * back toward the previous steep section. Calculate sets x1/y1, x2/y2 and the pksValid flag.
 * DrawGraphic, IsSelected, GetStatusLine and Write then use these fields, and the parsing
 * constructor restores them from XML attributes. GetSlope supplies central-difference slopes and
 * GetpHValue supplies linear interpolation, both reading the XAxis and YAxis channels by index.
 */
using System;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
    public class EquivalencePoint : RangeEvaluation
    {
        /// <summary>
        /// Element name passed to the base constructors to identify this evaluation in XML.
        /// </summary>
        public const string XmlName = "equivalencepoint";

        /// <summary>
        /// The equivalence point (x1, y1) and the optional second point (x2, y2), in converted
        /// channel units, are set by Calculate or read from XML.
        /// </summary>
        double x1, y1, x2, y2;
        /// <summary>
        /// True when x2 and y2 hold a usable second point; it gates drawing, hit testing, writing
        /// and the status line suffix.
        /// </summary>
        bool pksValid;

        // Constructor:
        public EquivalencePoint(Curves curves) : base(XmlName, curves, true) { }
        public EquivalencePoint(Curve curve, int firstIndex, int lastIndex) : base(XmlName, curve, firstIndex, lastIndex) { }

        // Parsing: Read X, Y, X2, Y2 from XML:
        public EquivalencePoint(XmlReader xml, Curves curves) : base(xml, curves) {
            // Attributes other than the four coordinates are ignored here. Either x2 or y2 alone
            // sets pksValid, leaving the other coordinate at 0.
            for (int i = 0; i < xml.AttributeCount; i++) {
                xml.MoveToAttribute(i);
                switch (xml.Name) {
                    case "x1": x1 = xml.ReadContentAsDouble(); break;
                    case "y1": y1 = xml.ReadContentAsDouble(); break;
                    case "x2": pksValid = true; x2 = xml.ReadContentAsDouble(); break;
                    case "y2": pksValid = true; y2 = xml.ReadContentAsDouble(); break;
                }
            }
        }

        // Write X, Y, X2, Y2 to XML:
        protected override void Write(XmlWriter xml) {
            // Base attributes are written before the coordinates. x2 and y2 are omitted when
            // pksValid is false, so reloading leaves pksValid false.
            base.Write(xml);
            xml.WriteAttributeString("x1", XmlConvert.ToString(x1));
            xml.WriteAttributeString("y1", XmlConvert.ToString(y1));
            if (pksValid) {
                xml.WriteAttributeString("x2", XmlConvert.ToString(x2));
                xml.WriteAttributeString("y2", XmlConvert.ToString(y2));
            }
        }

        internal override void DrawGraphic(ICanvas g, Metric2D m) {
            if (this.Visible && m.Valid) {
                g.StartDraw();
                g.Paint = Pen;
                // Each point is marked by two segments: a horizontal one at height y1 from the X
                // axis minimum to the point, then a vertical one down to the Y axis minimum.
                g.DrawLines(new Xamarin.Forms.Point[] { m.GetLocation(XAxis.Range.Min, y1), m.GetLocation(x1, y1), m.GetLocation(x1, YAxis.Range.Min) });
                if (pksValid) {
                    g.DrawLines(new Xamarin.Forms.Point[] { m.GetLocation(XAxis.Range.Min, y2), m.GetLocation(x2, y2), m.GetLocation(x2, YAxis.Range.Min) });
                }
                g.FinishDraw();
            }
        }

        internal override bool IsSelected(Xamarin.Forms.Point pos) {
            Metric2D m = Curve.ScreenMetric;
            if (m.Valid) {
                // A squared distance below 25 means the position lies within 5 units of a marker
                // segment; these are the same segments DrawGraphic draws.
                if (Curve.GetSquaredDistance(pos, m.GetLocation(XAxis.Range.Min, y1), m.GetLocation(x1, y1)) < 25.0) { return true; }
                if (Curve.GetSquaredDistance(pos, m.GetLocation(x1, y1), m.GetLocation(x1, YAxis.Range.Min)) < 25.0) { return true; }
                if (pksValid) {
                    if (Curve.GetSquaredDistance(pos, m.GetLocation(XAxis.Range.Min, y2), m.GetLocation(x2, y2)) < 25.0) { return true; }
                    if (Curve.GetSquaredDistance(pos, m.GetLocation(x2, y2), m.GetLocation(x2, YAxis.Range.Min)) < 25.0) { return true; }
                }
            }
            return false;
        }



        /// <summary>
        /// Central difference: the slope at i comes from neighbours i-1 and i+1, though i must be
        /// valid too. For example, X 1.0 and 3.0 with Y 4.0 and 8.0 at the neighbours give m = 2.0.
        /// It returns false with m = 0 when any point is invalid or the result is infinite or NaN,
        /// such as when both neighbours share one X.
        /// </summary>
        bool GetSlope(int i, out double m) {
            m = 0.0; // Slope == 0 at index i:
            // Current point must be valid:
            if (!ChannelValue.Valid(XAxis[i])) { return false; }
            // Preceding and following points must be valid:
            ChannelValue cv1 = XAxis[i - 1], cv2 = XAxis[i + 1];
            if (!ChannelValue.Valid(cv1, cv2)) { return false; }
            ChannelValue ch1 = YAxis[i - 1], ch2 = YAxis[i + 1];
            if (!ChannelValue.Valid(ch1, ch2)) { return false; }
            // Calculate derivative, return validation result:
            m = (ch2.ConvertedValue - ch1.ConvertedValue) / (cv2.ConvertedValue - cv1.ConvertedValue);
            return !Double.IsInfinity(m) && !Double.IsNaN(m);
        }

        /// <summary>
        /// The titration curve itself, interpolated between its points.
        /// </summary>
        internal override double f(double x) {
            return GetpHValue(x);
        }

        /// <summary>
        /// Interpolates on the first segment between MinIndex and MaxIndex whose X values bracket
        /// v, in either direction; for example, X 1→2 with Y 4→6 gives 5 at v = 1.5. It returns NaN
        /// when no valid segment brackets v.
        /// </summary>
        double GetpHValue(double v) {
            for (int i = MinIndex; i < MaxIndex; i++) {
                ChannelValue xc1 = XAxis[i], xc2 = XAxis[i + 1];
                if (ChannelValue.Valid(xc1, xc2)) {
                    ChannelValue yc1 = YAxis[i], yc2 = YAxis[i + 1];
                    if (ChannelValue.Valid(yc1, yc2)) {
                        if ((xc1.ConvertedValue <= v) && (xc2.ConvertedValue > v) || (xc1.ConvertedValue >= v) && (xc2.ConvertedValue < v)) {
                            return yc1.ConvertedValue + (yc2.ConvertedValue - yc1.ConvertedValue) / (xc2.ConvertedValue - xc1.ConvertedValue) * (v - xc1.ConvertedValue);
                        }
                    }
                }
            }
            return Double.NaN;
        }

        protected override bool Calculate() {
            if(FirstIndex < 0) { return false; }
            // First step: Find first valid index < MinIndex:
            int minValidIndex = MinIndex;
            double curvature = 0.0;
            // Walks back from MinIndex while both channels are valid. minValidIndex ends at the
            // start of that contiguous run, and curvature holds the Y value there, later compared
            // with 0.5 and 13.5.
            for (int index = minValidIndex; index >= 0; index--) {
                ChannelValue cv = XAxis[index], ch = YAxis[index];
                if (!ChannelValue.Valid(cv, ch)) { break; }
                minValidIndex = index; curvature = ch.ConvertedValue;
            }

            // Find maximum slope:
            double maxSlope = 0.0;
            // Largest absolute slope over the valid run; a third of it is the threshold separating
            // steep regions from flat ones.
            for (int index = minValidIndex; index <= MaxIndex; index++) {
                double slope;
                if (GetSlope(index, out slope) && Math.Abs(slope) > maxSlope) {
                    maxSlope = Math.Abs(slope);
                }
            }

            // Find two bow regions near USP:
            pksValid = false;
            double precedingVolume = 0.0;
            // Each pass isolates one steep region: it skips points that are below the threshold or
            // have no slope, then takes the following run at or above it. A run of one point is
            // stepped over.
            while (minValidIndex <= MaxIndex) {
                // Skip invalid area:
                for (; minValidIndex <= MaxIndex && (!GetSlope(minValidIndex, out double slope) || Math.Abs(slope) < maxSlope / 3.0); minValidIndex++) { }

                // Get index range of non-flat slope:
                int first = minValidIndex;
                for (; minValidIndex <= MaxIndex && (!GetSlope(minValidIndex, out double slope) || Math.Abs(slope) >= maxSlope / 3.0); minValidIndex++) { }
                int last = minValidIndex - 1;
                if (last <= first) { minValidIndex++; continue; }

                // Widen range with small slopes (valid = defined and different from current calculation range):
                for (; !GetSlope(last, out double slope); last--) { }
                if (GetSlope(first - 1, out double s)) { first--; }
                if (GetSlope(first - 1, out s)) { first--; }
                if (GetSlope(last + 1, out s)) { last++; }
                if (GetSlope(last + 1, out s)) { last++; }

                if (first < last) {
                    // Interpolate slope over valid range:
                    double m = 0.0;
                    // m is the change of slope per unit X between the region's ends. It defines a
                    // linear baseline through the end slopes, which is subtracted below; equal end
                    // X values leave m at 0.
                    if (XAxis[first].ConvertedValue != XAxis[last].ConvertedValue) {
                        GetSlope(first, out double firstSlope);
                        GetSlope(last, out double lastSlope);
                        m = (lastSlope - firstSlope) / (XAxis[last].ConvertedValue - XAxis[first].ConvertedValue);
                    }

                    // Numerical integration of m1 + (x-xmin1)*m to get area sum:
                    double sum = 0.0, valueSum = 0.0;
                    double x0 = XAxis[first].ConvertedValue, d0;
                    GetSlope(first, out d0);
                    double xStart = x0, dPrev = 0.0;
                    // Trapezoidal integration of the baseline-corrected slope: sum is its area and
                    // valueSum its first moment in X, so x1 is the area's centroid. Points without
                    // a slope are bridged by the next trapezoid. The corrected value at first is
                    // 0, matching the initial dPrev.
                    for (int index = first + 1; index <= last; index++) {
                        double dy;
                        if (GetSlope(index, out dy)) {
                            double x = XAxis[index].ConvertedValue;
                            dy -= d0 + (x - x0) * m;
                            sum += (dy + dPrev) / 2.0 * (x - xStart);
                            valueSum += (xStart + x) / 2.0 * (dy + dPrev) / 2.0 * (x - xStart);

                            xStart = x;
                            dPrev = dy;
                        }
                    }
                    // A zero area would make the centroid a division by zero, so the evaluation
                    // fails instead.
                    if (sum == 0.0) { return false; }
                    x1 = valueSum / sum;

                    // Check for valid 2nd pk value:
                    if (first > MinIndex && last < MaxIndex) {
                        y1 = GetpHValue(x1);
                        bool valid = !Double.IsNaN(y1);
                        // The second point lies midway between x1 and the previous region's x1, or
                        // 0 if there is none; x1 = 10 alone gives x2 = 5. It counts only if y2
                        // interpolates, x2 is not left of X at MinIndex, and either y2 < y1 with
                        // curvature >= 0.5 or y2 > y1 with curvature <= 13.5.
                        x2 = (x1 + precedingVolume) / 2.0;
                        y2 = GetpHValue(x2);
                        pksValid = !Double.IsNaN(y2) && XAxis[MinIndex].ConvertedValue <= x2 && ((y2 < y1 && curvature >= 0.5) || (y2 > y1 && curvature <= 13.5));
                        // Success depends only on y1; an invalid second point merely clears
                        // pksValid.
                        if (valid) {
                            DrawStatusLine();
                            return true;
                        }
                        return false;
                    }
                    else { precedingVolume = x1; }
                }
            }
            return false;
        }

        protected override string GetStatusLine() {
            StringBuilder statusLine = new StringBuilder();
            statusLine.Append(ChannelValue.ToString(XSymbol, x1, XDec, XUnit));
            statusLine.Append(";   ");
            statusLine.Append(ChannelValue.ToString(YSymbol, y1, YDec, YUnit));
            if (pksValid) {
                // The label follows direction: pKa when the second point lies below y1, otherwise
                // pKb.
                if (y2 < y1) {
                    statusLine.Append("    (pKa: ");
                }
                else {
                    statusLine.Append("    (pKb: ");
                }
                statusLine.Append(ChannelValue.ToString(XSymbol, x2, XDec, XUnit));
                statusLine.Append(";   ");
                statusLine.Append(ChannelValue.ToString(YSymbol, y2, YDec, YUnit));
                statusLine.Append(")");
            }
            return statusLine.ToString();
        }
    }
}
