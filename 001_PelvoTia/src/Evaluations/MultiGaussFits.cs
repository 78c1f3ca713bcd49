using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
    /// <summary>
    /// Fit of several Gauss peaks at once, e.g. the lines of a spectrum: every local maximum of at
    /// least a fifth of the highest one starts a peak. Each peak k is the expected count per bar
    /// as in GaussFit, with N_k events, centre µ_k and width σ_k; the subclasses tie these
    /// parameters together. Powell's method (FreeFitCalculator) does the fit.
    /// </summary>
    public abstract class MultiGaussFits : RangeEvaluation
    {
        /// <summary>
        /// N, µ and σ of every peak, in this order per peak.
        /// </summary>
        private double[] peaks = new double[0];

        public int PeakCount
        {
            get { return peaks.Length / 3; }
        }

        public double N(int k) { return peaks[3 * k]; }

        public double µ(int k) { return peaks[3 * k + 1]; }

        public double σ(int k) { return peaks[3 * k + 2]; }

        protected MultiGaussFits(string xmlName, Curves curves) : base(xmlName, curves, true)
        {
        }

        protected MultiGaussFits(XmlReader xml, Curves curves) : base(xml, curves)
        {
            peaks = new double[3 * XmlConvert.ToInt32(xml.GetAttribute("count"))];
            for (int i = 0; i < peaks.Length; i++)
                peaks[i] = XmlConvert.ToDouble(xml.GetAttribute("nms"[i % 3].ToString() + (i / 3)));
        }

        protected override void Write(XmlWriter xml)
        {
            base.Write(xml);
            xml.WriteAttributeString("count", XmlConvert.ToString(PeakCount));
            for (int i = 0; i < peaks.Length; i++)
                xml.WriteAttributeString("nms"[i % 3].ToString() + (i / 3), XmlConvert.ToString(peaks[i]));
        }

        /// <summary>
        /// Width of peak k from the parameters p (N, µ, σ per peak); each peak has its own.
        /// </summary>
        protected virtual double Width(Func<int, double> p, int k)
        {
            return p(3 * k + 2);
        }

        /// <summary>
        /// Whether parameter i (N, µ, σ per peak) keeps its start value.
        /// </summary>
        protected virtual bool IsFixed(int i)
        {
            return false;
        }

        double Sum(double x, Func<int, double> p, int count)
        {
            double sum = 0;
            for (int k = 0; k < count; k++)
            {
                double s = Width(p, k), d = x - p(3 * k + 1);
                sum += Curve.BarWidth * p(3 * k) / s / Math.Sqrt(2 * Math.PI) * Math.Exp(-d * d / 2 / s / s);
            }
            return sum;
        }

        internal override double f(double x)
        {
            return Sum(x, i => peaks[i], PeakCount);
        }

        protected override bool Calculate()
        {
            if (FirstIndex < 0) return false;
            var xs = new List<double>();
            var ys = new List<double>();
            for (int i = MinIndex; i <= MaxIndex; i++)
                if (ChannelValue.Valid(XAxis[i], YAxis[i]))
                {
                    xs.Add(XAxis[i].ConvertedValue);
                    ys.Add(YAxis[i].ConvertedValue);
                }
            if (xs.Count < 3) return false;
            double top = ys.Max();
            if (top <= 0) return false;
            // A peak is the highest value within w points on either side; on a plateau the first.
            int w = Math.Max(1, xs.Count / 20);
            var start = new List<double>();
            for (int i = 0; i < xs.Count; i++)
            {
                if (ys[i] < top / 5) continue;
                bool highest = true;
                for (int j = Math.Max(0, i - w); j <= Math.Min(xs.Count - 1, i + w) && highest; j++)
                    highest = j < i ? ys[j] < ys[i] : ys[j] <= ys[i];
                if (!highest) continue;
                // The half width at half height is 1.1774 σ.
                int l = i, r = i;
                while (l > 0 && ys[l] > ys[i] / 2) l--;
                while (r < xs.Count - 1 && ys[r] > ys[i] / 2) r++;
                double s = Math.Max(Math.Abs(xs[r] - xs[l]) / 2 / 1.1774, Math.Abs(xs[Math.Min(i + 1, xs.Count - 1)] - xs[Math.Max(i - 1, 0)]) / 2);
                start.AddRange(new[] { ys[i] * s * Math.Sqrt(2 * Math.PI) / Curve.BarWidth, xs[i], s });
            }
            var parser = new GaussParser(this, start.Count / 3);
            var calculator = new FreeFitCalculator(parser, start.ToArray());
            var result = calculator.Calculate(XAxis, YAxis, MinIndex, MaxIndex, 1000);
            if (result == FreeFitResult.BadValue) return false;
            // After a timeout the start values are kept, as ExpFit does.
            double[] p = result == FreeFitResult.Ok ? calculator.ActualValues : start.ToArray();
            var fitted = new double[p.Length];
            for (int k = 0; k < p.Length / 3; k++)
            {
                fitted[3 * k] = p[3 * k];
                fitted[3 * k + 1] = p[3 * k + 1];
                fitted[3 * k + 2] = Math.Abs(Width(i => p[i], k));
                if (!(fitted[3 * k + 2] > 0)) return false;
            }
            peaks = fitted;
            DrawStatusLine();
            return true;
        }

        protected override string GetStatusLine()
        {
            var b = new StringBuilder();
            for (int k = 0; k < PeakCount; k++)
            {
                if (k > 0) b.Append(";   ");
                b.Append(ChannelValue.ToString("µ_" + (k + 1), µ(k) * XFactor, XDec, XUnit));
                b.Append(";   ");
                b.Append(ChannelValue.ToString("σ_" + (k + 1), σ(k) * XFactor, XDec, XUnit));
            }
            return b.ToString();
        }

        /// <summary>
        /// The sum of the peaks over channel 0 (x); channels 1 on hold N, µ and σ of each peak.
        /// </summary>
        class GaussParser : Parser
        {
            readonly MultiGaussFits fit;
            readonly int count;

            public GaussParser(MultiGaussFits fit, int count)
            {
                this.fit = fit;
                this.count = count;
            }

            public override double this[int index]
            {
                get { return fit.Sum(AllChannels[0][index].ConvertedValue, i => AllChannels[i + 1].Value, count); }
            }

            public override bool IsFitParameter(Channel channel)
            {
                int i = AllChannels.IndexOf(channel);
                return i > 0 && !fit.IsFixed(i - 1);
            }
        }
    }

    /// <summary>
    /// Every peak has its own N, µ and σ.
    /// </summary>
    public class MultiGaussFit : MultiGaussFits
    {
        public const string XmlName = "mgaussfit";

        public MultiGaussFit(Curves curves) : base(XmlName, curves)
        {
        }

        public MultiGaussFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
        }
    }

    /// <summary>
    /// All peaks have the width of the first.
    /// </summary>
    public class MultiGaussWidthFit : MultiGaussFits
    {
        public const string XmlName = "wgaussfit";

        public MultiGaussWidthFit(Curves curves) : base(XmlName, curves)
        {
        }

        protected MultiGaussWidthFit(string xmlName, Curves curves) : base(xmlName, curves)
        {
        }

        public MultiGaussWidthFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
        }

        protected override double Width(Func<int, double> p, int k)
        {
            return p(2);
        }

        protected override bool IsFixed(int i)
        {
            return i % 3 == 2 && i > 2;
        }
    }

    /// <summary>
    /// All peaks have the relative width σ/µ of the first.
    /// </summary>
    public class MultiGaussRelWidthFit : MultiGaussWidthFit
    {
        public new const string XmlName = "rgaussfit";

        public MultiGaussRelWidthFit(Curves curves) : base(XmlName, curves)
        {
        }

        public MultiGaussRelWidthFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
        }

        protected override double Width(Func<int, double> p, int k)
        {
            return p(2) * p(3 * k + 1) / p(1);
        }
    }

    /// <summary>
    /// The centres (energies) keep the positions of the maxima; N and σ are fitted.
    /// </summary>
    public class MultiGaussConstEnergyFit : MultiGaussFits
    {
        public const string XmlName = "egaussfit";

        public MultiGaussConstEnergyFit(Curves curves) : base(XmlName, curves)
        {
        }

        public MultiGaussConstEnergyFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
        }

        protected override bool IsFixed(int i)
        {
            return i % 3 == 1;
        }
    }
}
