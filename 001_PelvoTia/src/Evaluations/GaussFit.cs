/*
 * Models a histogram curve as a Gaussian: f returns N·BarWidth times the normal density with mean
 * µ and standard deviation σ for the shared PoissonGaussFit logic, and Calculate passes false
 * where PoissonFit passes true.
 */
using System;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
    public class GaussFit : PoissonGaussFit
    {
        public new const string XmlName = "gaussfit";

        // --- general --------------------------------------------

        internal override double f(double x)
        {
            return Curve.BarWidth * N / σ / Math.Sqrt(2 * Math.PI) * Math.Exp(-(x - µ) * (x - µ) / 2 / σ / σ);
        }

        protected override bool Calculate()
        {
            return Calculate(false);
        }

        // --- constructor(s) -------------------------------------

        public GaussFit(Curves curves) : base(XmlName, curves)
        {
        }

        public GaussFit(XmlReader xml, Curves curves) : base(xml, curves)
        {
        }
    }
}
