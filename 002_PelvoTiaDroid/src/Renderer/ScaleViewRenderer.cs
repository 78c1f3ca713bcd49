/*
 * Renders a ScaleView with a ScaleViewNative. On attach it creates the native view once and copies
 * all scale settings inside a DisableUpdate bracket. Later element property changes are forwarded
 * one by one, and each may trigger its own label rebuild in the native view. When the native size
 * changes, the ratio of native pixels to Forms units is passed on as the control's ScalingFactor.
 */
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid.Renderer
{
    public class ScaleViewRenderer : ViewRenderer<ScaleView, ScaleViewNative>
    {
        public ScaleViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ScaleView> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means a detach; nothing is copied then.
            if (e.NewElement != null)
            {
                // setup the native control if necessary
                if (Control == null)
                {
                    SetNativeControl(new ScaleViewNative(Context));
                }

                // Holds text rebuilds while the nine properties are copied, so the labels are
                // rebuilt once when updates are re-enabled.
                Control.DisableUpdate(true);

                // Setting Parameters also pushes them to the inner tick view before the labels are
                // rebuilt.
                Control.Parameters = Element.Parameters;
                Control.StrokeWidth = (float) Element.LineWidth;
                Control.ScaleToTextRatio = Element.ScaleToTextRatio;
                Control.SymbolUnit = Element.SymbolUnit;
                Control.Mirror = Element.Mirror;
                Control.Orientation = Element.Orientation;
                Control.ShowAxis = Element.ShowAxis;
                // The StringFormatter is copied here and again on each later property change.
                Control.StringFormatter = Element.StringFormatter;
                Control.FontSize = (float) Element.FontSize;

                // Re-enabling runs MakeText only if at least one setter asked for it while updates
                // were held.
                Control.DisableUpdate(false);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Each case is a single setter call, so a change to several properties in a row
            // rebuilds the labels once per changed property.
            switch (e.PropertyName)
            {
                case "Parameters":
                    Control.Parameters = Element.Parameters;
                    break;
                case "LineWidth":
                    Control.StrokeWidth = (float) Element.LineWidth;
                    break;
                case "ScaleToTextRatio":
                    Control.ScaleToTextRatio = Element.ScaleToTextRatio;
                    break;
                case "SymbolUnit":
                    Control.SymbolUnit = Element.SymbolUnit;
                    break;
                case "Mirror":
                    Control.Mirror = Element.Mirror;
                    break;
                case "Orientation":
                    Control.Orientation = Element.Orientation;
                    break;
                case "ShowAxis":
                    Control.ShowAxis = Element.ShowAxis;
                    break;
                case "FontSize":
                    Control.FontSize = (float) Element.FontSize;
                    break;
                case "StringFormatter":
                    Control.StringFormatter = Element.StringFormatter;
                    break;
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Converts from Forms units to native pixels. For example, w = 1080 with Element.Width
            // = 360 gives 3, which the tick view and label margins use to scale.
            Control.ScalingFactor = (float) (w / Element.Width);
        }
    }
}
