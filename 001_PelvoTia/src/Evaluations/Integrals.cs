/*
 * Computes areas and sums over the selected range of a curve and shows them as a filled polygon
 * instead of a function line. The base Calculate walks the valid points once and keeps several
 * running quantities: the sum of y, the trapezoid area, origin terms and end-point baselines. Each
 * subclass calls it, picks or combines those into A, and redraws its status line. GetPolygon
 * chooses the outline that DrawBackground fills and IsSelectedBackground hit-tests, built from
 * GetPPolygon or GetXPolygon. Selection works only on that area, since IsSelected returns false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
	public abstract class Integrals : RangeEvaluation
	{
		/// <summary>
		/// Results of Calculate: fy is the sum of y and fxy the signed trapezoid area under the
		/// polyline down to y = 0. fxy0 holds the origin triangles x0·y0/2 − xn·yn/2, uy is n times
		/// the mean of the first and last y, and uxy is the signed trapezoid under the straight
		/// chord from the last point back to the first.
		/// </summary>
		private double fy;
		private double fxy0;
		private double fxy;
		private double uy;
		private double uxy;
		private double a;

		public double A
		{
			get { return a; }
			protected set { a = value; }
		}

		protected double FY
		{
			get { return fy; }
		}

		protected double Fxy0
		{
			get { return fxy0; }
		}

		protected double Fxy
		{
			get { return fxy; }
		}

		protected double UY
		{
			get { return uy; }
		}

		protected double Uxy
		{
			get { return uxy; }
		}

		protected Integrals (string xmlName, Curves curves) : base (xmlName, curves, true)
		{
		}

		protected Integrals (XmlReader xml, Curves curves) : base (xml, curves)
		{
			a = XmlConvert.ToDouble (xml.GetAttribute ("a"));
		}

		protected override void Write (XmlWriter xml)
		{
			base.Write (xml);
			xml.WriteAttributeString ("a", XmlConvert.ToString (a));
		}

		protected abstract Point[] GetPolygon (Metric2D m);

		/// <summary>
		/// Integrals show an area (DrawBackground), no function line, so f is not a number
		/// anywhere.
		/// </summary>
		internal override double f (double x)
		{
			return double.NaN;
		}

		internal override void DrawGraphic (ICanvas g, Metric2D m)
		{
		}

		internal override void DrawBackground (ICanvas g, Metric2D m)
		{
			if (!Visible || !m.Valid) return;
			g.StartDraw ();
			var canvas = g as IOpenGLCanvas;
			if (canvas != null) canvas.SetObject (this);
			DrawPolygon (g, Pen, GetPolygon (m));
			g.FinishDraw ();
		}

		internal override bool IsSelected (Point pos)
		{
			return false;
		}

		internal override bool IsSelectedBackground (Point pos)
		{
			var metric = Curve.ScreenMetric;
			return metric.Valid && PointInPolygon (pos, GetPolygon (metric), MinSelectDistance);
		}

		internal List<Point> GetPPolygon (Metric2D m)
		{
			var pointList = new List<Point> ();
			for (int i = MinIndex; i <= MaxIndex; i++) {
				var x = XAxis [i];
				var y = YAxis [i];
				if (ChannelValue.Valid (x, y)) pointList.Add (m.GetLocation (x.ConvertedValue, y.ConvertedValue));
			}
			return pointList;
		}

		/// <summary>
		/// Closes the point list down to y = 0 with one point below the first point and one below
		/// the last, at the screen Y that GetLocation gives for (0,0). The polygon then encloses
		/// the area between the curve and the x axis. An empty list stays empty.
		/// </summary>
		internal List<Point> GetXPolygon (Metric2D m)
		{
			var xPolygon = GetPPolygon (m);
			if (xPolygon.Count > 0) {
				var x0Point = m.GetLocation (0, 0);
				xPolygon.Insert (0, new Point (xPolygon [0].X, x0Point.Y));
				xPolygon.Add (new Point (xPolygon [xPolygon.Count - 1].X, x0Point.Y));
			}
			return xPolygon;
		}

		protected override bool Calculate ()
		{
			int i;
			if (FirstIndex < 0) return false;
			double x0 = 0, y0 = 0, xo = 0, yo = 0;
			int n = 0;
			// All sums restart here. With no valid point they stay zero, and Calculate still
			// returns true with n = 0.
			fy = fxy = fxy0 = 0;
			bool first = true;
			for (i = MinIndex; i <= MaxIndex; i++) {
				var x = XAxis [i];
				var y = YAxis [i];
				if (ChannelValue.Valid (x, y)) {
					var xx = x.ConvertedValue;
					var yy = y.ConvertedValue;
					if (first) {
						first = false;
						x0 = xx;
						y0 = yy;
						fy = yy;
						// The first point only opens the origin triangle x0·y0/2; no trapezoid
						// exists yet.
						fxy0 = xx * yy / 2;
					} else {
						fy += yy;
						// Adds the trapezoid between the previous and the current point; for
						// points (0,0), (1,2), (2,0) this gives fxy = 1 + 1 = 2.
						fxy += (xx - xo) * (yy + yo) / 2;
					}
					xo = xx;
					yo = yy;
					++n;
				}
			}
			// For those points uy = 0 and uxy = (0 − 2)·0/2 = 0, so PeakIntegral also gives 2.
			uy = (y0 + yo) / 2 * n;
			uxy = (x0 - xo) * (y0 + yo) / 2;
			// Subtracting the last point's triangle makes fxy0 + fxy the signed area of the
			// polygon origin, first point, …, last point, origin.
			fxy0 -= xo * yo / 2;
			return true;
		}

		internal static void DrawPolygon (ICanvas g, Pen pen, Point[] polygon)
		{
			// Fewer than three points enclose no area. The fill uses the stroke colour at alpha
			// 0.25.
			if (polygon.Length <= 2) return;
			var paint = new Paint (pen.StrokeColor, pen.LineWidth);
			paint.FillColor = Color.FromRgba (pen.StrokeColor.R, pen.StrokeColor.G, pen.StrokeColor.B, 0.25);
			paint.FillStyle = Paint.Style.FillStroke;
			g.Paint = paint;
			g.DrawPolygon (polygon);
		}

		internal static bool PointInPolygon (Point pos, Point[] polygon, int minPixelDistance)
		{
			// A point counts as a hit if it is inside, or within minPixelDistance of any edge; the
			// modulo includes the closing edge from the last point to the first.
			if (PointInPolygon (pos, polygon)) return true;
			for (int i = 0; i < polygon.Length; i++) {
				if (Curve.GetSquaredDistance (pos, polygon [i], polygon [(i + 1) % polygon.Length]) < minPixelDistance * minPixelDistance) return true;
			}
			return false;
		}

		/// <summary>
		/// Even–odd crossing test. For each edge from lp to p1, the first part of the condition
		/// holds when pos.X lies in the edge's half-open x span, so a shared vertex counts once.
		/// The cross product then checks that pos.Y is smaller than the edge's Y at pos.X, and an
		/// odd count of such edges means inside.
		/// </summary>
		internal static bool PointInPolygon (Point pos, Point[] polygon)
		{
			if (polygon.Length < 3) return false;
			bool c = false;
			Point p1, lp = polygon [polygon.Length - 1];
			for (int i = 0; i < polygon.Length; ++i) {
				p1 = polygon [i];
				var p1m = p1.X > lp.X ? lp : p1;
				var p1p = p1.X > lp.X ? p1 : lp;
				bool pl = p1.X < pos.X;
				if (pl == (pos.X <= lp.X) && (pos.Y - p1m.Y) * (p1p.X - p1m.X) < (p1p.Y - p1m.Y) * (pos.X - p1m.X)) c = !c;
				lp = p1;
			}
			return c;
		}
	}

	public class XIntegral : Integrals
	{
		public new const string XmlName = "xintegral";

		public XIntegral (Curves curves)
			: base (XmlName, curves)
		{
		}

		public XIntegral (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override Point[] GetPolygon (Metric2D m)
		{
			return GetXPolygon (m).ToArray ();
		}

		protected override bool Calculate ()
		{
			bool result = base.Calculate ();
			if (result) {
				A = Fxy;
				DrawStatusLine ();
			}
			return result;
		}

		protected override string GetStatusLine ()
		{
			return ChannelValue.ToString ("A", A * YFactor * XFactor, ChannelValue.Precision (0.0001 * YRange * XRange), Evaluation.MulUnits (YUnit, XUnit));
		}
	}

	public class PeakIntegral : Integrals
	{
		public new const string XmlName = "peakintegral";

		public PeakIntegral (Curves curves)
			: base (XmlName, curves)
		{
		}

		public PeakIntegral (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override Point[] GetPolygon (Metric2D m)
		{
			return GetPPolygon (m).ToArray ();
		}

		protected override bool Calculate ()
		{
			bool result = base.Calculate ();
			if (result) {
				// Area between the polyline and the straight chord joining the first and last
				// point, taken unsigned.
				A = Math.Abs (Fxy + Uxy);
				DrawStatusLine ();
			}
			return result;
		}

		protected override string GetStatusLine ()
		{
			return ChannelValue.ToString ("A", A * YFactor * XFactor, ChannelValue.Precision (0.0001 * YRange * XRange), Evaluation.MulUnits (YUnit, XUnit));
		}
	}

	public class OriginIntegral : Integrals
	{
		public new const string XmlName = "originintegral";

		public OriginIntegral (Curves curves)
			: base (XmlName, curves)
		{
		}

		public OriginIntegral (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override Point[] GetPolygon (Metric2D m)
		{
			var p = GetPPolygon (m);
			// Closing through (0,0) gives the same origin polygon whose area Calculate produces as
			// Fxy0 + Fxy.
			p.Add (m.GetLocation (0, 0));
			return p.ToArray ();
		}

		protected override bool Calculate ()
		{
			bool result = base.Calculate ();
			if (result) {
				A = Math.Abs (Fxy0 + Fxy);
				DrawStatusLine ();
			}
			return result;
		}

		protected override string GetStatusLine ()
		{
			return ChannelValue.ToString ("A", A * YFactor * XFactor, ChannelValue.Precision (0.0001 * YRange * XRange), Evaluation.MulUnits (YUnit, XUnit));
		}
	}

	public class XSum : Integrals
	{
		public new const string XmlName = "xsum";

		public XSum (Curves curves)
			: base (XmlName, curves)
		{
		}

		public XSum (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override Point[] GetPolygon (Metric2D m)
		{
			return GetXPolygon (m).ToArray ();
		}

		protected override bool Calculate ()
		{
			bool result = base.Calculate ();
			if (result) {
				A = FY;
				DrawStatusLine ();
			}
			return result;
		}

		protected override string GetStatusLine ()
		{
			return ChannelValue.ToString ("&S", A * YFactor, YDec, YUnit);
		}
	}

	public class PeakSum : Integrals
	{
		public new const string XmlName = "peaksum";

		public PeakSum (Curves curves)
			: base (XmlName, curves)
		{
		}

		public PeakSum (XmlReader xml, Curves curves)
			: base (xml, curves)
		{
		}

		protected override Point[] GetPolygon (Metric2D m)
		{
			return GetPPolygon (m).ToArray ();
		}

		protected override bool Calculate ()
		{
			bool result = base.Calculate ();
			if (result) {
				// Sum of y above a flat baseline at the mean of the first and last y, counted once
				// per point; for y = 1, 4, 1 this is 6 − 3 = 3.
				A = FY - UY;
				DrawStatusLine ();
			}
			return result;
		}

		protected override string GetStatusLine ()
		{
			return ChannelValue.ToString ("&S", A * YFactor, YDec, YUnit);
		}
	}
}
