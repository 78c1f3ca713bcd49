/*
 * Finds the lowest and highest converted y over the valid points of the range and writes both to
 * the XML as min and max. The two lines are painted and hit-tested by running the base code twice.
 * atMin switches f from the maximum to the minimum between the passes and is reset afterwards.
 */
using System;
using System.Text;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
	/// <summary>
	/// Smallest and largest y over the range, painted as two horizontal lines.
	/// </summary>
	public class MinMaxValue : RangeEvaluation
	{
		public const string XmlName = "minmaxvalue";

		private double min;
		private double max;
		/// <summary>
		/// Set while the line of the minimum is painted or hit-tested; f gives the maximum else.
		/// </summary>
		private bool atMin;

		public double Min {
			get { return min; }
		}

		public double Max {
			get { return max; }
		}

		public MinMaxValue (Curves curves) : base (XmlName, curves, true)
		{
		}

		public MinMaxValue (XmlReader xml, Curves curves) : base (xml, curves)
		{
			min = XmlConvert.ToDouble (xml.GetAttribute ("min"));
			max = XmlConvert.ToDouble (xml.GetAttribute ("max"));
		}

		protected override void Write (XmlWriter xml)
		{
			base.Write (xml);
			xml.WriteAttributeString ("min", XmlConvert.ToString (min));
			xml.WriteAttributeString ("max", XmlConvert.ToString (max));
		}

		internal override double f (double x)
		{
			return atMin ? min : max;
		}

		internal override void DrawGraphic (ICanvas g, Metric2D m)
		{
			// The first pass paints the maximum and the second the minimum; resetting atMin keeps
			// f at the maximum outside drawing.
			base.DrawGraphic (g, m);
			atMin = true;
			base.DrawGraphic (g, m);
			atMin = false;
		}

		internal override bool IsSelected (Point pos)
		{
			// The maximum line is tested first; the minimum is tested only on a miss.
			if (base.IsSelected (pos)) return true;
			atMin = true;
			bool selected = base.IsSelected (pos);
			atMin = false;
			return selected;
		}

		protected override bool Calculate ()
		{
			if (FirstIndex < 0) return false;
			double lowest = double.PositiveInfinity, highest = double.NegativeInfinity;
			for (int i = MinIndex; i <= MaxIndex; i++) {
				var y = YAxis [i];
				if (ChannelValue.Valid (XAxis [i], y)) {
					lowest = Math.Min (lowest, y.ConvertedValue);
					highest = Math.Max (highest, y.ConvertedValue);
				}
			}
			// With no valid point, lowest stays +∞ and highest −∞, so the old values are kept. For
			// valid ys 2, −1 and 5, the result is min −1 and max 5.
			if (lowest > highest) return false;
			min = lowest;
			max = highest;
			DrawStatusLine ();
			return true;
		}

		protected override bool LineAntiAlias {
			get { return Curve.Curves.Polar; }
		}

		protected override bool PaintAsSingleLine {
			get { return !Curve.Curves.Polar; }
		}

		protected override string GetStatusLine ()
		{
			var b = new StringBuilder ();
			b.Append (ChannelValue.ToString (YSymbol + "_min", min * YFactor, YDec, YUnit));
			b.Append (";   ");
			b.Append (ChannelValue.ToString (YSymbol + "_max", max * YFactor, YDec, YUnit));
			return b.ToString ();
		}
	}
}
