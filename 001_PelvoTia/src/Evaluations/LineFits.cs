/*
 * Fits a straight line y = a·x + b by least squares to the selected range, using ConvertedLogValue
 * so that log-scaled axes are fitted in log space. f maps the line back through log10 and 10^y for
 * whichever axis is logarithmic. OLineFit takes a branch for a line through the origin, while
 * YLineFit and XLineFit share the general fit and differ in how the status line reports it. a and
 * b round-trip through XML as attributes "a" and "b".
 */
using System;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
	public abstract class LineFits : RangeEvaluation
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

		protected LineFits (string xmlName, Curves curves) : base (xmlName, curves, true)
		{
		}

		protected LineFits (XmlReader xml, Curves curves) : base (xml, curves)
		{
			a = XmlConvert.ToDouble (xml.GetAttribute ("a"));
			b = XmlConvert.ToDouble (xml.GetAttribute ("b"));
		}

		protected override void Write (XmlWriter xml)
		{
			base.Write (xml);
			xml.WriteAttributeString ("a", XmlConvert.ToString (a));
			xml.WriteAttributeString ("b", XmlConvert.ToString (b));
		}

		internal override double f (double x)
		{
			// On a log x axis, x = 100 enters as 2; with a = 1, b = 0 and a log y axis, the result
			// is 10^2 = 100.
			if (XAxis.Conversion == Conversion.Log) x = Math.Log10 (x);
			double y = a * x + b;
			if (YAxis.Conversion == Conversion.Log) y = Math.Pow (10, y);
			return y;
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
					var xx = x.ConvertedLogValue;
					var yy = y.ConvertedLogValue;
					s1 += xx;
					s2 += yy;
					s11 += xx * xx;
					s22 += yy * yy;
					s12 += xx * yy;
					++n;
				}
			}
			// The origin line fit y = a*x by least squares, sum(x*y)/sum(x*x); all x zero fails.
			if (this is OLineFit) {
				if (s11 == 0) return false;
				// Example: points (1,1) and (2,3) give a = 7/5.
				a = s12 / s11;
				b = 0;
			} else {
				// Example: points (0,1), (1,3), (2,5) give n = 3, s1 = 3, s2 = 9, s11 = 5, s12 =
				// 13 and det = 6, so a = 2 and b = 1. det is zero for n < 2 or when all x are
				// equal, and a and b then keep their old values.
				var det = n * s11 - s1 * s1;
				if (det == 0) return false;
				a = (n * s12 - s1 * s2) / det;
				b = (s11 * s2 - s1 * s12) / det;
			}
			DrawStatusLine ();
			return true;
		}
	}

	public class YLineFit : LineFits
	{
		public new const string XmlName = "ylinefit";

		public YLineFit (Curves curves) : base (XmlName, curves)
		{
		}

		public YLineFit (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override bool PaintAsSingleLine
		{
			get { return !Curve.Curves.Polar; }
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			b.Append (ChannelValue.ToString ("A", A * YFactor / XFactor, ChannelValue.Precision (0.003 * YLogRange / XLogRange), Evaluation.DivUnits (YLogUnit, XLogUnit)));
			b.Append (";   ");
			b.Append (ChannelValue.ToString ("B", B * YFactor, YLogDec, YLogUnit));
			b.Append ("   ");
			// The formula text follows the axis conversions; for example, log x with log y reads
			// as a power law.
			b.Append (XAxis.Conversion == Conversion.Log ? (YAxis.Conversion == Conversion.Log ? "(x^A*10^B)" : "($A$*log$x$+$B$)") : (YAxis.Conversion == Conversion.Log ? "(10^(A*x+B))" : "($A$*$x$+$B$)"));
			return b.ToString ();
		}
	}

	public class OLineFit : LineFits
	{
		public new const string XmlName = "olinefit";

		public OLineFit (Curves curves) : base (XmlName, curves)
		{
		}

		public OLineFit (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override bool PaintAsSingleLine
		{
			get { return !Curve.Curves.Polar; }
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			b.Append (ChannelValue.ToString ("A", A * YFactor / XFactor, ChannelValue.Precision (0.003 * YLogRange / XLogRange), Evaluation.DivUnits (YLogUnit, XLogUnit)));
			b.Append ("   ");
			b.Append (XAxis.Conversion == Conversion.Log ? (YAxis.Conversion == Conversion.Log ? "(x^A)" : "($A$*log$x$)") : (YAxis.Conversion == Conversion.Log ? "(10^(A*x))" : "($A$*$x$)"));
			return b.ToString ();
		}
	}

	public class XLineFit : LineFits
	{
		public new const string XmlName = "xlinefit";

		public XLineFit (Curves curves) : base (XmlName, curves)
		{
		}

		public XLineFit (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override bool PaintAsSingleLine
		{
			get { return !Curve.Curves.Polar; }
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			// Reports the reciprocal slope with the x and y factors, range and units swapped, so
			// the A shown here is the change of x per unit of y.
			b.Append (ChannelValue.ToString ("A", 1 / A * XFactor / YFactor, ChannelValue.Precision (0.003 * XLogRange / YLogRange), Evaluation.DivUnits (XLogUnit, YLogUnit)));
			b.Append (";   ");
			b.Append (ChannelValue.ToString ("B", B * YFactor, YLogDec, YLogUnit));
			return b.ToString ();
		}

		protected override bool PaintAgainstX
		{
			get { return false; }
		}
	}
}
