using System;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
	/// <summary>
	/// Least-squares fit of y = A*x² + B*x + C, or of y = A*x² through the origin.
	/// </summary>
	public abstract class ParabolaFits : RangeEvaluation
	{
		private double a;
		private double b;
		private double c;

		protected double A {
			get { return a; }
		}

		protected double B {
			get { return b; }
		}

		protected double C {
			get { return c; }
		}

		protected ParabolaFits (string xmlName, Curves curves) : base (xmlName, curves, true)
		{
		}

		protected ParabolaFits (XmlReader xml, Curves curves) : base (xml, curves)
		{
			a = XmlConvert.ToDouble (xml.GetAttribute ("a"));
			b = XmlConvert.ToDouble (xml.GetAttribute ("b"));
			c = XmlConvert.ToDouble (xml.GetAttribute ("c"));
		}

		protected override void Write (XmlWriter xml)
		{
			base.Write (xml);
			xml.WriteAttributeString ("a", XmlConvert.ToString (a));
			xml.WriteAttributeString ("b", XmlConvert.ToString (b));
			xml.WriteAttributeString ("c", XmlConvert.ToString (c));
		}

		internal override double f (double x)
		{
			return (a * x + b) * x + c;
		}

		protected override bool Calculate ()
		{
			if (FirstIndex < 0) return false;
			bool origin = this is OParabolaFit;
			// The free parabola is fitted around the mean x0 of x, which keeps the sums small.
			double x0 = 0, n = 0;
			if (!origin)
				for (int i = MinIndex; i <= MaxIndex; i++)
					if (ChannelValue.Valid (XAxis [i], YAxis [i])) {
						x0 += XAxis [i].ConvertedValue;
						n++;
					}
			if (n > 0) x0 /= n;
			// s[k] is the sum of (x-x0)^k, t[k] the sum of y*(x-x0)^k.
			var s = new double[5];
			var t = new double[3];
			for (int i = MinIndex; i <= MaxIndex; i++) {
				var x = XAxis [i];
				var y = YAxis [i];
				if (ChannelValue.Valid (x, y)) {
					double p = 1;
					for (int k = 0; k < 5; k++) {
						if (k < 3) t [k] += y.ConvertedValue * p;
						s [k] += p;
						p *= x.ConvertedValue - x0;
					}
				}
			}
			if (origin) {
				// Minimises Σ(y - A*x²)², so A = Σx²y / Σx⁴; x all zero fails.
				if (s [4] == 0) return false;
				a = t [2] / s [4];
				b = c = 0;
			} else {
				// Normal equations, solved by Cramer's rule; fewer than three distinct x give a zero
				// determinant and leave A, B and C unchanged.
				var det = Det (s [4], s [3], s [2], s [3], s [2], s [1], s [2], s [1], s [0]);
				if (det == 0) return false;
				var a0 = Det (t [2], s [3], s [2], t [1], s [2], s [1], t [0], s [1], s [0]) / det;
				var b0 = Det (s [4], t [2], s [2], s [3], t [1], s [1], s [2], t [0], s [0]) / det;
				var c0 = Det (s [4], s [3], t [2], s [3], s [2], t [1], s [2], s [1], t [0]) / det;
				// a0*(x-x0)² + b0*(x-x0) + c0 multiplied out.
				a = a0;
				b = b0 - 2 * a0 * x0;
				c = (a0 * x0 - b0) * x0 + c0;
			}
			DrawStatusLine ();
			return true;
		}

		static double Det (double a1, double a2, double a3, double b1, double b2, double b3, double c1, double c2, double c3)
		{
			return a1 * (b2 * c3 - b3 * c2) - a2 * (b1 * c3 - b3 * c1) + a3 * (b1 * c2 - b2 * c1);
		}

		protected string ATerm ()
		{
			return ChannelValue.ToString ("A", A * YFactor / XFactor / XFactor, ChannelValue.Precision (0.003 * YRange / XRange / XRange), Evaluation.DivUnits (YUnit, Evaluation.MulUnits (XUnit, XUnit)));
		}
	}

	public class YParabolaFit : ParabolaFits
	{
		public const string XmlName = "yparabolafit";

		public YParabolaFit (Curves curves) : base (XmlName, curves)
		{
		}

		public YParabolaFit (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			b.Append (ATerm ());
			b.Append (";   ");
			b.Append (ChannelValue.ToString ("B", B * YFactor / XFactor, ChannelValue.Precision (0.003 * YRange / XRange), Evaluation.DivUnits (YUnit, XUnit)));
			b.Append (";   ");
			b.Append (ChannelValue.ToString ("C", C * YFactor, YDec, YUnit));
			b.Append ("   ($A$*$x$^2+$B$*$x$+$C$)");
			return b.ToString ();
		}
	}

	public class OParabolaFit : ParabolaFits
	{
		public const string XmlName = "oparabolafit";

		public OParabolaFit (Curves curves) : base (XmlName, curves)
		{
		}

		public OParabolaFit (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override string GetStatusLine ()
		{
			return ATerm () + "   ($A$*$x$^2)";
		}
	}
}
