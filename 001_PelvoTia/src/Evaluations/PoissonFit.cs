/*
 * Models a histogram curve as a Poisson distribution with mean µ/BarWidth, scaled by N. f caches
 * the probability at the count below x and a forward slope in fields, recomputes them only when
 * that count, N or the mean changes, and interpolates linearly between counts.
 */
using System;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
    public class PoissonFit : PoissonGaussFit
    {
        public new const string XmlName = "poissonfit";

        internal override double f(double x)
        {
            if (x < 0)
                return double.NaN;

            x /= Curve.BarWidth;

            if (x0 != (int)Math.Floor(x) || n != N || m != µ / Curve.BarWidth)
            {
                n = N;
                m = µ / Curve.BarWidth;
                x0 = (int)Math.Floor(x);
                double dx = 0;
                // dx = ln(x0!); for x0 of 0 or 1 the loop does not run and dx stays 0.
                for (int i = 2; i <= x0; i++)
                    dx += Math.Log(i);
                // For x0 of 0 the x0·ln m term is skipped, which avoids 0·ln 0 = NaN when m is 0.
                p0 = n * Math.Exp((x0 == 0 ? 0 : x0 * Math.Log(m)) - dx - m);
                // Uses P(x0+1) = P(x0)·m/(x0+1), so dp is the step to the next count; for example
                // m = 2 and x0 = 1 give dp = 0, a flat peak.
                dp = p0 * (m / (x0 + 1) - 1);
            }

            return p0 + (x - x0) * dp;
        }

        protected override bool Calculate()
        {
            return Calculate(true);
        }

        //--- save

        private int x0;
        private double n, m, p0, dp;

        // --- constructor(s) -------------------------------------

        public PoissonFit(Curves curves) : base(XmlName, curves)
        {
        }

        public PoissonFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
        }
    }
}
