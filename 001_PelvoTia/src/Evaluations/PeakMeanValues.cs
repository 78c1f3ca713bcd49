using System;
using System.Xml;

namespace PelvoTia.Evaluations
{
	/// <summary>
	/// Centre µ and width σ of a peak: the mean x weighted by the height of the curve above the
	/// chord that joins the ends of the range (as PeakIntegral measures the area). Painted as a
	/// vertical line at µ.
	/// </summary>
	public class PeakMeanValue : MeanValues
	{
		public const string XmlName = "peakmeanvalue";

		public PeakMeanValue (Curves curves) : base (XmlName, curves)
		{
		}

		protected PeakMeanValue (string xmlName, Curves curves) : base (xmlName, curves)
		{
		}

		public PeakMeanValue (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		/// <summary>
		/// Painted against y, so YAxis is the curve's x and XAxis its y.
		/// </summary>
		protected override bool PaintAgainstX {
			get { return false; }
		}

		/// <summary>
		/// Whether the weights are the heights above the chord or the y values themselves.
		/// </summary>
		protected virtual bool AboveChord {
			get { return true; }
		}

		protected virtual double Spread (double mean, double variance)
		{
			return Math.Sqrt (variance);
		}

		protected override bool Calculate ()
		{
			if (FirstIndex < 0) return false;
			int first = -1, last = -1;
			for (int i = MinIndex; i <= MaxIndex; i++)
				if (ChannelValue.Valid (XAxis [i], YAxis [i])) {
					if (first < 0) first = i;
					last = i;
				}
			if (first < 0) return false;
			double x0 = YAxis [first].ConvertedValue, y0 = XAxis [first].ConvertedValue;
			double x1 = YAxis [last].ConvertedValue, y1 = XAxis [last].ConvertedValue;
			// Example: ends (0, 1) and (4, 3) put the chord at 2 for x = 2.
			Func<double, double> chord = x => !AboveChord ? 0 : x1 == x0 ? y0 : y0 + (y1 - y0) * (x - x0) / (x1 - x0);
			double weights = 0, sum = 0;
			for (int i = first; i <= last; i++)
				if (ChannelValue.Valid (XAxis [i], YAxis [i])) {
					double x = YAxis [i].ConvertedValue, w = XAxis [i].ConvertedValue - chord (x);
					weights += w;
					sum += w * x;
				}
			if (weights == 0) return false;
			double mean = sum / weights, squares = 0;
			for (int i = first; i <= last; i++)
				if (ChannelValue.Valid (XAxis [i], YAxis [i])) {
					double x = YAxis [i].ConvertedValue;
					squares += (XAxis [i].ConvertedValue - chord (x)) * (x - mean) * (x - mean);
				}
			double spread = Spread (mean, squares / weights);
			if (double.IsNaN (spread)) return false;
			µ = mean;
			σ = spread;
			DrawStatusLine ();
			return true;
		}
	}

	/// <summary>
	/// Mean µ of a Poisson distribution, y counting the events at x, and its spread
	/// σ = √(µ·BarWidth), since the variance equals the mean counted in bars.
	/// </summary>
	public class PoissonMeanValue : PeakMeanValue
	{
		public new const string XmlName = "poissonmeanvalue";

		public PoissonMeanValue (Curves curves) : base (XmlName, curves)
		{
		}

		public PoissonMeanValue (XmlReader xml, Curves curves) : base (xml, curves)
		{
		}

		protected override bool AboveChord {
			get { return false; }
		}

		protected override double Spread (double mean, double variance)
		{
			return Math.Sqrt (mean * Curve.BarWidth);
		}
	}
}
