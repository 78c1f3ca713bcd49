/*
 * Renders a TriangleView with a TriangleNative. It creates the native view once and gives it fill
 * and stroke paints built from the element's colours and line width. The stroke width is scaled by
 * the ratio of native pixels to Forms units. The paints are rebuilt whenever a colour or the line
 * width changes, and the width is adjusted again when the view is resized.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid
{
    // PelvoTia.Paint would be found before the Android one.
    using Paint = Android.Graphics.Paint;

    public class TriangleRenderer : ViewRenderer<TriangleView, TriangleNative>
    {
        public TriangleRenderer(Context context) : base(context)
        {
        }

        
        protected override void OnElementChanged(ElementChangedEventArgs<TriangleView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var nativeView = new TriangleNative(Context);

                    SetNativeControl(nativeView);
                }

                // Paints are set after the control exists because SetPaint writes straight onto
                // Control.
                SetPaint(e.NewElement);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                // All three properties feed the same paints, so each change rebuilds both of them.
                case "FillColor":
                case "LineColor":
                case "LineWidth":
                    SetPaint(Element);
                    break;
            }
        }

        
        /// <summary>
        /// Builds new fill and stroke paints from the element and asks the native view to redraw
        /// with them.
        /// </summary>
        private void SetPaint(TriangleView v)
        {
            Control.FillPaint = new Paint
            {
                Color = v.FillColor.ToAndroid(),
                AntiAlias = true
            };
            Control.FillPaint.SetStyle(Paint.Style.Fill);

            // raw strokeWidth means base.Control.Width != Element.Width and stroke is too thick
            Control.StrokePaint = new Paint
            {
                Color = v.LineColor.ToAndroid(),
                StrokeWidth = v.LineWidth * (float) (base.Width / v.Width),
                AntiAlias = true
            };
            Control.StrokePaint.SetStyle(Paint.Style.Stroke);
            Control.Invalidate();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Recomputes the stroke width once the real native width is known, using the same
            // ratio as SetPaint. The paint object itself is kept.
            Control.StrokePaint.StrokeWidth = Element.LineWidth * (float) (base.Width / Element.Width);
        }
    }
}
