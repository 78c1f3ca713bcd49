/*
 * Fits y = A·g(x) + B by linear least squares, where each subclass supplies g through RecalcX (1/x
 * or 1/x²), so a hyperbola is fitted as a straight line in the transformed x. Calculate fills a
 * and b from the valid points of the selected range, and f evaluates the fitted curve from them.
 * The XML constructor and Write carry both coefficients as attributes "a" and "b". GetPaintRange
 * keeps the painted x range off the pole at zero.
 */
using System;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
	public abstract class HyperbolaFits : RangeEvaluation
	{
		private double a;
		private double b;

		protected double A
		{
			get { return a; }
		}

		protected double B
		{
			get { return b; }
		}

		protected HyperbolaFits (string xmlName, Curves curves) : base (xmlName, curves, true)
		{
		}

		protected HyperbolaFits (XmlReader xml, Curves curves) : base (xml, curves)
		{
			a = System.Xml.XmlConvert.ToDouble (xml.GetAttribute ("a"));
			b = System.Xml.XmlConvert.ToDouble (xml.GetAttribute ("b"));
		}

		protected override void Write (XmlWriter xml)
		{
			base.Write (xml);
			xml.WriteAttributeString ("a", XmlConvert.ToString (a));
			xml.WriteAttributeString ("b", XmlConvert.ToString (b));
		}

		/// <summary>
		/// On non-log x axes, pulls a range that spans zero back to one side of zero and keeps each
		/// end at least 2·dx from zero, where g has its pole. For example, x1 = -5, x2 = 5, dx =
		/// 0.1 first becomes x1 = 0 and then x1 = 0.2, with x2 = 5.
		/// </summary>
		protected override void GetPaintRange (out double x1, out double x2, out double dx)
		{
			base.GetPaintRange (out x1, out x2, out dx);
			if (XAxis.Conversion != Conversion.Log) {
				if (x1 < 0 && x2 > 0) x1 = 0;
				if (x1 > 0 && x2 < 0) x2 = 0;
				if (x1 >= 0 && x1 < 2 * dx || x1 <= 0 && x1 > 2 * dx) x1 = 2 * dx;
				if (x2 <= 0 && x2 > -2 * dx || x2 >= 0 && x2 < -2 * dx) x2 = -2 * dx;
			}
		}

		protected abstract double RecalcX (double x);

		internal override double f (double x)
		{
			return a * RecalcX (x) + b;
		}

		protected override bool Calculate ()
		{
			int i;
			if (FirstIndex < 0) return false;
			int n = 0;
			double s1 = 0;
			double s2 = 0;
			double s11 = 0;
			double s22 = 0;
			double s12 = 0;
			for (i = MinIndex; i <= MaxIndex; i++) {
				var x = XAxis [i];
				var y = YAxis [i];
				if (ChannelValue.Valid (x, y)) {
					var xx = RecalcX (x.ConvertedValue);
					// A point with x = 0 maps to infinity and is skipped here, so it enters
					// neither the sums nor n.
					if (Double.IsInfinity (xx) || Double.IsNaN (xx)) continue;
					var yy = y.ConvertedValue;
					s1 += xx;
					s2 += yy;
					s11 += xx * xx;
					s22 += yy * yy;
					s12 += xx * yy;
					++n;
				}
			}
			// These are the normal equations for a line in xx. det is zero when n < 2 or when all
			// transformed x are equal; the fit then fails and a and b keep their previous values.
			var det = n * s11 - s1 * s1;
			if (det == 0) return false;
			a = (n * s12 - s1 * s2) / det;
			b = (s11 * s2 - s1 * s12) / det;
			DrawStatusLine ();
			return true;
		}
	}

	public class Hyperbola1Fit : HyperbolaFits
	{
		public new const string XmlName = "hyperbola1fit";

		public Hyperbola1Fit (Curves curves)
			: base (XmlName, curves)
		{
		}

		public Hyperbola1Fit (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override double RecalcX (double x)
		{
			return 1 / x;
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			// A in A/x carries y·x units, so it is scaled by both factors; the 1/x² form scales by
			// x twice.
			b.Append (ChannelValue.ToString ("A", A * YFactor * XFactor, ChannelValue.Precision (0.003 * YRange * XRange), Evaluation.MulUnits (YUnit, XUnit)));
			b.Append (";   ");
			b.Append (ChannelValue.ToString ("B", B * YFactor, YDec, YUnit));
			b.Append ("   ($A$/$x$+$B$)");
			return b.ToString ();
		}
	}

	public class Hyperbola2Fit : HyperbolaFits
	{
		public new const string XmlName = "hyperbola2fit";

		public Hyperbola2Fit (Curves curves)
			: base (XmlName, curves)
		{
		}

		public Hyperbola2Fit (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override double RecalcX (double x)
		{
			return 1 / (x * x);
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			b.Append (ChannelValue.ToString ("A", A * YFactor * XFactor * XFactor, ChannelValue.Precision (0.003 * YRange * XRange * XRange), Evaluation.MulUnits (Evaluation.MulUnits (YUnit, XUnit), XUnit)));
			b.Append (";   ");
			b.Append (ChannelValue.ToString ("B", B * YFactor, YDec, YUnit));
			b.Append ("   ($A$/$x$^2+$B$)");
			return b.ToString ();
		}
	}
}
