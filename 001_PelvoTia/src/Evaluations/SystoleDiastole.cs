/*
 * Finds two x positions on a curve segment, stored as systole and diastole, and draws each as a
 * vertical line across the y range. Calculate runs only when the x unit is Milli plus
 * MeterMercury. It takes the midpoint of the y range as a mean level and subtracts a baseline that
 * GetYShift lays between local minima found by GetMinimum and GetNextMinimum. Get60PercentMaximum
 * then scans from each end toward the highest shifted value for peaks. The minima fields are
 * shared by these calls, so Calculate resets them before scanning.
 */
using System;
using System.Text;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
    public class SystoleDiastole : RangeEvaluation
    {
        public const string XmlName = "systolediastole";

        /// <summary>
        /// Both are x values; Write stores them as XML attributes and the XmlReader constructor
        /// reads them back under the same names.
        /// </summary>
        private double systole, diastole;
        /// <summary>
        /// Baseline cache: GetYShift reuses these while i stays within [lMinIndex, rMinIndex] and
        /// searches again only when i leaves that span.
        /// </summary>
        private int lMinIndex, rMinIndex;
        private double lMin, rMin;

        public SystoleDiastole(Curves curves) : base(XmlName, curves, true) { }
        public SystoleDiastole(Curve curve, int firstIndex, int lastIndex) : base(XmlName, curve, firstIndex, lastIndex) { }

        protected override void Write(XmlWriter xml)
        {
            base.Write(xml);
            xml.WriteAttributeString("systole", XmlConvert.ToString(systole));
            xml.WriteAttributeString("diastole", XmlConvert.ToString(diastole));
        }

        internal override double f(double x)
        {
            return double.NaN;
        }


        internal override void DrawGraphic(ICanvas g, Metric2D m)
        {
            if (Visible && m.Valid)
            {
                g.StartDraw();
                // Only an OpenGL canvas is told which evaluation it is drawing; other canvases
                // skip this step.
                if (g is IOpenGLCanvas)
                    ((IOpenGLCanvas)g).SetObject(this);
                g.Paint = Pen;
                // The four endpoints go in one array: bottom then top at systole, then bottom then
                // top at diastole.
                g.DrawLines(new Point[] {
                    m.GetLocation(systole, YAxis.Range.Min),
                    m.GetLocation(systole, YAxis.Range.Max),
                    m.GetLocation(diastole, YAxis.Range.Min),
                    m.GetLocation(diastole, YAxis.Range.Max)});
                g.FinishDraw();
            }
        }

        internal override bool IsSelected(Point pos)
        {
            var a = Curve.ScreenMetric;
            if (a.Valid)
            {
                // The squared distance is compared with 25, so pos counts as a hit within 5 screen
                // units of either line.
                if (Curve.GetSquaredDistance(pos, a.GetLocation(systole, YAxis.Range.Min), a.GetLocation(systole, YAxis.Range.Max)) < 25) return true;
                if (Curve.GetSquaredDistance(pos, a.GetLocation(diastole, YAxis.Range.Min), a.GetLocation(diastole, YAxis.Range.Max)) < 25) return true;
            }
            return false;
        }

        /// <summary>
        /// find the minimum
        /// </summary>
        /// <param name="i"></param>
        /// <param name="sign">searching to the left or to the right</param>
        /// <param name="mean"></param>
        /// <param name="minimum"></param>
        /// <returns>index of minimum</returns>
        private int GetMinimum(int i, int sign, double mean, out double minimum)
        {
            // Because minimum starts at mean, only values below the mean level can become a
            // minimum; if none does, -1 is returned and minimum stays equal to mean.
            minimum = mean;
            int minIndex = -1;
            // Rightward, a value up to 1e-8 above the current minimum still replaces it, so the
            // last point of a flat bottom wins; leftward, only smaller values count, so the first
            // point met wins. Both directions therefore settle on the right end of a plateau.
            double extra = sign > 0 ? 1e-8 : 0;
            bool overMean = false;
            // The bounds are exclusive, so MinIndex and MaxIndex are never examined; the scan ends
            // early once a value climbs back to the mean after a minimum.
            while (i > MinIndex && i < MaxIndex)
            {
                ChannelValue y = YAxis[i];
                if (ChannelValue.Valid(y))
                {
                    if (y.ConvertedValue < minimum + extra)
                    { // extra ignores miniscule changes before the minimum in the right direction
                        minIndex = i;
                        minimum = y.ConvertedValue;
                        overMean = true;
                    }
                    else if (y.ConvertedValue >= mean && overMean)
                        return minIndex;
                }
                i += sign;
            }
            return minIndex;
        }

        /// <summary>
        /// find the minimum after passing the mean (used after maximum is passed)
        /// </summary>
        /// <param name="i"></param>
        /// <param name="sign">searching to the left or to the right</param>
        /// <param name="mean"></param>
        /// <param name="minimum"></param>
        /// <returns>index of minimum</returns>
        private int GetNextMinimum(int i, int sign, double mean, out double minimum)
        {
            // No minimum is taken until a value above mean has been seen, so the first dip is
            // skipped. Since i advances before each read, the start index is skipped and the last
            // step can read MinIndex or MaxIndex.
            minimum = mean;
            int minIndex = -1;
            double extra = sign > 0 ? 1e-8 : 0;
            bool overFirstMean = false, overSecondMean = false;
            while (i > MinIndex && i < MaxIndex)
            {
                i += sign;
                ChannelValue y = YAxis[i];
                if (ChannelValue.Valid(y))
                {
                    if (y.ConvertedValue > mean)
                        overFirstMean = true;

                    if (overFirstMean)
                    {
                        if (y.ConvertedValue < minimum + extra)
                        { // extra ignores miniscule changes before the minimum in the right direction
                            minIndex = i;
                            minimum = y.ConvertedValue;
                            overSecondMean = true;
                        }
                        else if (y.ConvertedValue >= mean && overSecondMean)
                            return minIndex;
                    }
                }
            }
            return minIndex;
        }

        private double GetYShift(int i, double mean)
        {
            if (i < lMinIndex || i > rMinIndex)
            {
                lMinIndex = GetMinimum(i, -1, mean, out lMin);
                rMinIndex = GetMinimum(i, 1, mean, out rMin);
                // When i itself lies below the mean and has minima on both sides, the higher of
                // the two is replaced by the next minimum further out on that side.
                if (lMinIndex >= 0 && rMinIndex >= 0 && YAxis[i].ConvertedValue < mean)
                { // i is between two minima that are both under the mean level
                    if (lMin < rMin)
                        rMinIndex = GetNextMinimum(i, 1, mean, out rMin);
                    else
                        lMinIndex = GetNextMinimum(i, -1, mean, out lMin);
                }
                // A side without a minimum falls back to the segment end at the mean level. If
                // both sides lack one, both stay -1, so the cache test fails for every i and the
                // search runs again on each call.
                if (lMinIndex < 0 && rMinIndex >= 0)
                {
                    lMinIndex = MinIndex;
                    lMin = mean;
                }
                if (rMinIndex < 0 && lMinIndex >= 0)
                {
                    rMinIndex = MaxIndex;
                    rMin = mean;
                }
            }

            ChannelValue y = YAxis[i];
            if (!ChannelValue.Valid(y))
                return 0;
            // Otherwise the baseline is the straight line through (lMinIndex, lMin) and
            // (rMinIndex, rMin); for example lMin 10 at 0, rMin 20 at 10 and y 30 at i 5 give 20 -
            // 1·5 = 15.
            if (lMinIndex == rMinIndex)
                return y.ConvertedValue - lMin;
            else
                return (y.ConvertedValue - lMin) - (rMin - lMin) / (rMinIndex - lMinIndex) * (i - lMinIndex);
        }


        private int Get60PercentMaximum(int i, int i1, int sign, double ymaxValue, double mean)
        {
            // Index 0 doubles as the marker for no peak, so a peak at index 0 is never recorded.
            int maxIndex = 0, baseData = 0;
            double max = 0.3 * ymaxValue;
            // Multiplying by sign lets one test stop before i1 in either direction; i1 itself is
            // not examined.
            while (sign * i < sign * i1)
            {
                double shifteddata = GetYShift(i, mean);
                // A peak must exceed 30 percent of the maximum and ends at the first value that
                // does not rise above it.
                if (shifteddata > max)
                {
                    maxIndex = i;
                    max = shifteddata;
                }
                else if (maxIndex > 0)
                {
                    // When a peak above 60 percent ends after an earlier peak, the search stops.
                    // Rightward it returns the earlier peak and leftward the current one, so in
                    // both directions the lower-indexed of the two is returned.
                    if (baseData > 0 && max > 0.6 * ymaxValue)
                        return sign > 0 ? baseData : maxIndex;
                    baseData = maxIndex;
                    maxIndex = 0;
                    max = 0.3 * ymaxValue;
                }
                i += sign;
            }
            return -1;
        }

        // --- general --------------------------------------------

        protected override bool Calculate()
        {
            if (FirstIndex < 0)
                return false;

            if (XUnit != WELVAVEX.Api.Units.Milli + WELVAVEX.Api.Units.MeterMercury)
                return false;

            double minYVal = double.PositiveInfinity, maxYVal = double.NegativeInfinity;
            for (int i = MinIndex; i <= MaxIndex; i++)
            {
                ChannelValue x = XAxis[i];
                ChannelValue y = YAxis[i];
                if (ChannelValue.Valid(x, y))
                {
                    double yVal = y.ConvertedValue;
                    minYVal = Math.Min(minYVal, yVal);
                    maxYVal = Math.Max(maxYVal, yVal);
                }
            }

            // Midpoint of the valid y values; for example y from 40 to 120 gives a mean of 80.
            double mean = (maxYVal + minYVal) / 2;
            // With both indices -1, the cache test in GetYShift holds for no i ≥ 0, so the first
            // call searches afresh instead of reusing minima from an earlier run.
            lMinIndex = rMinIndex = -1;
            lMin = rMin = 0;
            int maxIndex = -1;
            double yMaxValue = double.NegativeInfinity;
            for (int i = MinIndex; i <= MaxIndex; i++)
            {
                double shiftedData = GetYShift(i, mean);
                if (shiftedData > yMaxValue)
                {
                    yMaxValue = shiftedData;
                    maxIndex = i;
                }
            }

            // x1 comes from the scan rightward from MinIndex up to the peak, and x2 from the scan
            // leftward from MaxIndex down to it.
            ChannelValue x1 = XAxis[Get60PercentMaximum(MinIndex, maxIndex, 1, yMaxValue, mean)];
            ChannelValue x2 = XAxis[Get60PercentMaximum(MaxIndex, maxIndex, -1, yMaxValue, mean)];
            if (!ChannelValue.Valid(x1, x2)) return false;

            systole = x1.ConvertedValue; diastole = x2.ConvertedValue;
            DrawStatusLine();
            return true;
        }

        protected override string GetStatusLine()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Languages.Systole);
            sb.Append(" = ");
            // Both values are printed with 0 decimals in the x unit.
            sb.Append(ChannelValue.ToString(systole, 0, XUnit));
            sb.Append(";   ");
            sb.Append(Languages.Diastole);
            sb.Append(" = ");
            sb.Append(ChannelValue.ToString(diastole, 0, XUnit));
            return sb.ToString();
        }

        // --- constructor(s) -------------------------------------

        public SystoleDiastole(XmlReader xml, Curves curves) : base(xml, curves)
        {
            // The attribute names must match those written by Write.
            systole = XmlConvert.ToDouble(xml.GetAttribute("systole"));
            diastole = XmlConvert.ToDouble(xml.GetAttribute("diastole"));
        }
    }
}
