/*
 * Computes the mean of the valid YAxis values in the selected range and the standard error of that
 * mean, and draws the mean as a constant line. µ and σ hold the results, which are also saved to
 * XML as "m" and "s"; f returns µ for every x. Besides the Curves and XML constructors, one
 * constructor takes a curve and an index range directly.
 */
using System;
using System.Text;
using System.Xml;

namespace PelvoTia.Evaluations
{
	public abstract class MeanValues : RangeEvaluation
	{
		private double m;
		private double s;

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

		protected MeanValues (string xmlName, Curves curves) : base (xmlName, curves, true)
		{
		}

		protected MeanValues (string xmlName, Curve curve, int firstIndex, int lastIndex) : base (xmlName, curve, firstIndex, lastIndex)
		{
		}

		protected MeanValues (XmlReader xml, Curves curves) : base (xml, curves)
		{
			m = XmlConvert.ToDouble (xml.GetAttribute ("m"));
			s = XmlConvert.ToDouble (xml.GetAttribute ("s"));
		}

		protected override void Write (XmlWriter xml)
		{
			base.Write (xml);
			xml.WriteAttributeString ("m", XmlConvert.ToString (m));
			xml.WriteAttributeString ("s", XmlConvert.ToString (s));
		}

		internal override double f (double x)
		{
			return m;
		}

		protected override bool Calculate ()
		{
			int i;
			if (FirstIndex < 0) return false;
			double sum = 0;
			int n = 0;
			for (i = MinIndex; i <= MaxIndex; i++) {
				var y = YAxis [i];
				if (ChannelValue.Valid (y)) {
					sum += y.ConvertedValue;
					++n;
				}
			}
			// At least two valid values are needed, because the spread divides by n − 1.
			if (n <= 1) return false;
			m = sum / n;
			s = 0;
			for (i = MinIndex; i <= MaxIndex; i++) {
				var y = YAxis [i];
				if (ChannelValue.Valid (y)) {
					s += (m - y.ConvertedValue) * (m - y.ConvertedValue);
				}
			}
			// Standard error of the mean, sqrt(Σ(m − y)² / (n(n − 1))); for y = 1, 2, 3 this gives
			// m = 2 and s = sqrt(2/6) ≈ 0.577.
			s = Math.Sqrt (s / n / (n - 1));
			DrawStatusLine ();
			return true;
		}

		protected override bool LineAntiAlias
		{
			get { return Curve.Curves.Polar; }
		}

		protected override bool PaintAsSingleLine
		{
			get { return !Curve.Curves.Polar; }
		}

		protected override string GetStatusLine ()
		{
			// The decimal count derived from the scaled error s·YFactor/4.75 is used for both the
			// mean and its error.
			int decimals = ChannelValue.Precision (s * YFactor / 4.75);
			var b = new StringBuilder ();
			b.Append (ChannelValue.ToString (YSymbol, m * YFactor, decimals, YUnit));
			b.Append (" ± ");
			b.Append (ChannelValue.ToString (s * YFactor, decimals, YUnit));
			return b.ToString ();
		}
	}

	public class YMeanValue : MeanValues
	{
		public new const string XmlName = "ymeanvalue";

		public YMeanValue (Curves curves) : base (XmlName, curves)
		{
		}

		public YMeanValue (Curve curve, int firstIndex, int lastIndex)
			: base (XmlName, curve, firstIndex, lastIndex)
		{
		}

		public YMeanValue (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}
	}

	public class XMeanValue : MeanValues
	{
		public new const string XmlName = "xmeanvalue";

		public XMeanValue (Curves curves) : base (XmlName, curves)
		{
		}

		public XMeanValue (Curve curve, int firstIndex, int lastIndex)
			: base (XmlName, curve, firstIndex, lastIndex)
		{
		}

		public XMeanValue (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override bool PaintAgainstX
		{
			get { return false; }
		}
	}
}
