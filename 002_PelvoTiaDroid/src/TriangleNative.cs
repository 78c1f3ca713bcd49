using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;


namespace PelvoTia.Droid
{
    // PelvoTia.Paint would be found before the Android one.
    using Paint = Android.Graphics.Paint;

    /// <summary>
    /// This class is used internally in the renderer. You should not use it. Like ever.
    /// </summary>
    public class TriangleNative : View
    {
        public TriangleNative(Context context) : base(context)
        {
        }

        public Paint FillPaint { get; set; }

        public Paint StrokePaint { get; set; }

        /// <summary>
        /// Draws a downward triangle filled with FillPaint and outlined by StrokePaint; both paints
        /// have to be set before the first draw.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            DrawBackground(canvas);
        }

        private void DrawBackground(Canvas canvas)
        {
            var path = new Path();
            // The corners are inset by the stroke width so the outline is not clipped at the view
            // edges.
            path.MoveTo(StrokePaint.StrokeWidth, StrokePaint.StrokeWidth); // left corner
            path.LineTo(Width - StrokePaint.StrokeWidth, StrokePaint.StrokeWidth); // right corner
            path.LineTo((float) (Width / 2), Height - StrokePaint.StrokeWidth); // bottom corner
            path.Close(); // and back from bottom corner to top corner

            canvas.DrawPath(path, FillPaint);
            canvas.DrawPath(path, StrokePaint);
        }
    }
}
