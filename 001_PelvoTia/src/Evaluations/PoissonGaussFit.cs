using System;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
    /// <summary>
    /// Base of the Gauss and Poisson fits of a frequency distribution: y counts the events in the
    /// bar at x. N is the number of events, µ their mean x and σ the spread, measured for Gauss
    /// and √(µ·BarWidth) for Poisson, where the variance equals the mean counted in bars.
    /// </summary>
    public abstract class PoissonGaussFit : RangeEvaluation
    {
        private double n, m, s;

        public double N
        {
            get { return n; }
            protected set { n = value; }
        }

        public double µ
        {
            get { return m; }
            protected set { m = value; }
        }

        public double σ
        {
            get { return s; }
            protected set { s = value; }
        }

        // --- constructor(s) -------------------------------------

        protected PoissonGaussFit(string xmlName, Curves curves) : base(xmlName, curves, true)
        {
        }

        protected PoissonGaussFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
            n = XmlConvert.ToDouble(xml.GetAttribute("n"));
            m = XmlConvert.ToDouble(xml.GetAttribute("m"));
            s = XmlConvert.ToDouble(xml.GetAttribute("s"));
        }

        protected override void Write(XmlWriter xml)
        {
            base.Write(xml);
            xml.WriteAttributeString("n", XmlConvert.ToString(n));
            xml.WriteAttributeString("m", XmlConvert.ToString(m));
            xml.WriteAttributeString("s", XmlConvert.ToString(s));
        }

        // --- calculation ----------------------------------------

        /// <summary>
        /// Example: 10 events at x = 1 and 30 at x = 3 give N = 40, µ = 2.5 and, for Gauss,
        /// σ = √(10·1.5² + 30·0.5²)/√40 ≈ 0.87. Fails without events or with no spread.
        /// </summary>
        protected bool Calculate(bool poisson)
        {
            if (FirstIndex < 0) return false;
            double count = 0, sum = 0;
            for (int i = MinIndex; i <= MaxIndex; i++)
            {
                ChannelValue x = XAxis[i], y = YAxis[i];
                if (ChannelValue.Valid(x, y))
                {
                    count += y.ConvertedValue;
                    sum += x.ConvertedValue * y.ConvertedValue;
                }
            }
            if (count <= 0) return false;
            double mean = sum / count, squares = 0;
            for (int i = MinIndex; i <= MaxIndex; i++)
            {
                ChannelValue x = XAxis[i], y = YAxis[i];
                if (ChannelValue.Valid(x, y))
                    squares += (x.ConvertedValue - mean) * (x.ConvertedValue - mean) * y.ConvertedValue;
            }
            double spread = poisson ? Math.Sqrt(mean * Curve.BarWidth) : Math.Sqrt(squares / count);
            // f divides by σ; a negative mean has no Poisson spread (NaN).
            if (!(spread > 0)) return false;
            n = count;
            m = mean;
            s = spread;
            DrawStatusLine();
            return true;
        }

        protected override string GetStatusLine()
        {
            var b = new StringBuilder();
            b.Append(ChannelValue.ToString("µ", µ * XFactor, XDec, XUnit));
            b.Append(";   ");
            b.Append(ChannelValue.ToString("σ", σ * XFactor, XDec, XUnit));
            b.Append(";   ");
            b.Append(ChannelValue.ToString("N", N, 0, ""));
            return b.ToString();
        }
    }
}
