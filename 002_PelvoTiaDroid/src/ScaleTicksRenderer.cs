/*
 * Renders a ScaleTicksView with a ScaleTicksNative. The native view is created once. Parameters,
 * Orientation and ShowLine are copied between DisableUpdate(true) and DisableUpdate(false), so the
 * native view can defer its work until all three are set. Later property changes are copied one at
 * a time.
 */
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid
{
    public class ScaleTicksRenderer : ViewRenderer<ScaleTicksView, ScaleTicksNative>
    {
        public ScaleTicksRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ScaleTicksView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // setup the native control if necessary
                if (Control == null)
                {
                    SetNativeControl(new ScaleTicksNative(Context));
                }

                // and update the native control
                Control.DisableUpdate(true);
                // Values are read from e.NewElement, which at this point is the same element as
                // Element.
                Control.Parameters = e.NewElement.Parameters;
                Control.Orientation = e.NewElement.Orientation;
                Control.ShowLine = e.NewElement.ShowLine;

                // Turning updates back on lets the native view act once on whatever the three
                // setters changed.
                Control.DisableUpdate(false);
            }
        }

        // this could/should be done via bindings
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "Parameters":
                    Control.Parameters = Element.Parameters;
                    break;
                case "Orientation":
                    Control.Orientation = Element.Orientation;
                    break;
                case "ShowLine":
                    Control.ShowLine = Element.ShowLine;
                    break;
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Same pixel-per-Forms-unit ratio as the scale renderer, e.g. 720 px over 240 units
            // gives 3.
            Control.ScalingFactor = (float)(w / Element.Width);
        }
    }
}
