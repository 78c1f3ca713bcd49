/*
 * Draws shapes on a wrapped Android canvas that exists only between Begin and End, while the view
 * draws; outside that window every drawing call returns without effect. The Paint setter turns one
 * shared paint into separate Android stroke and fill paints. The X and Y helpers multiply each
 * coordinate by Scale, which is the screen density under AutoScale and 1 otherwise.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using APaint = Android.Graphics.Paint;
using Point = Xamarin.Forms.Point;
using Rectangle = Xamarin.Forms.Rectangle;
using View = Android.Views.View;


namespace PelvoTia.Droid
{
    /// <summary>
    /// ICanvas over the Android canvas of a view while the view draws. With AutoScale, coordinates and line
    /// widths are Forms units, scaled to pixels; without, they are pixels.
    /// </summary>
    internal class AndroidCanvas : ICanvas
    {
        private readonly View view;
        private Android.Graphics.Canvas canvas;
        private APaint stroke, fill;

        public AndroidCanvas(View view)
        {
            this.view = view;
            Paint = new Paint(Xamarin.Forms.Color.Black, 1);
        }

        public bool AutoScale { get; set; }

        /// <summary>
        /// Stroke, fill, or both, as the paint's FillStyle says.
        /// </summary>
        public Paint Paint
        {
            set
            {
                // Fill style drops the stroke and Stroke style drops the fill; any other style
                // keeps both. The width is scaled here, e.g. LineWidth 2 at density 3 with
                // AutoScale gives 6 pixels, so a later AutoScale change reaches it only when Paint
                // is set again.
                stroke = value.FillStyle == Paint.Style.Fill ? null : new APaint { Color = value.StrokeColor.ToAndroid(), StrokeWidth = (float)(value.LineWidth * Scale), AntiAlias = true };
                stroke?.SetStyle(APaint.Style.Stroke);
                fill = value.FillStyle == Paint.Style.Stroke ? null : new APaint { Color = value.FillColor.ToAndroid(), AntiAlias = true };
                fill?.SetStyle(APaint.Style.Fill);
            }
        }

        public double ScalingFactor => view.Context.Resources.DisplayMetrics.Density;

        private double Scale => AutoScale ? ScalingFactor : 1;

        /// <summary>
        /// Example: a 1080-pixel-wide view at density 3 with AutoScale reports a width of 360.
        /// </summary>
        public Size Size => new Size(view.Width / Scale, view.Height / Scale);

        public bool Disposed => false;

        /// <summary>
        /// Drawing reaches the screen only while the view draws.
        /// </summary>
        public bool Valid => canvas != null;

        internal void Begin(Android.Graphics.Canvas canvas) => this.canvas = canvas;

        internal void End() => canvas = null;

        public void Clear() => canvas?.DrawColor(Android.Graphics.Color.Transparent);

        public void DrawEllipse(Rectangle r) => Draw(p => canvas.DrawOval(X(r.Left), Y(r.Top), X(r.Right), Y(r.Bottom), p));

        public void DrawLine(Point p1, Point p2) => DrawLines(new[] { p1, p2 });

        public void DrawLines(Point[] p) => DrawLines(p, 0, p.Length);

        public void DrawLines(Point[] p, int offset, int count)
        {
            // Lines need two points and a stroke paint, so a Fill-only paint draws no lines.
            if (canvas != null && stroke != null && count > 1)
                canvas.DrawPath(Path(p.Skip(offset).Take(count).ToArray(), false), stroke);
        }

        public void DrawPolygon(Point[] p)
        {
            // Path reads the first point, so an empty array must not reach it.
            if (p.Length > 1)
                Draw(paint => canvas.DrawPath(Path(p, true), paint));
        }

        public void DrawRectangle(Rectangle r) => Draw(p => canvas.DrawRect(X(r.Left), Y(r.Top), X(r.Right), Y(r.Bottom), p));

        public void StartDraw()
        {
        }

        public void FinishDraw()
        {
        }

        public void Invalidate() => view.Invalidate();

        /// <summary>
        /// A closed shape: filled first, then stroked.
        /// </summary>
        private void Draw(System.Action<APaint> shape)
        {
            if (canvas == null)
                return;
            // The fill goes first so the outline stays visible on top of it.
            if (fill != null)
                shape(fill);
            if (stroke != null)
                shape(stroke);
        }

        private float X(double x) => (float)(x * Scale);

        private float Y(double y) => (float)(y * Scale);

        /// <summary>
        /// Starts at the first point and joins the rest in order; close adds the segment back to
        /// the start.
        /// </summary>
        private Android.Graphics.Path Path(Point[] points, bool close)
        {
            var path = new Android.Graphics.Path();
            path.MoveTo(X(points[0].X), Y(points[0].Y));
            foreach (Point point in points.Skip(1))
                path.LineTo(X(point.X), Y(point.Y));
            if (close)
                path.Close();
            return path;
        }
    }
}
