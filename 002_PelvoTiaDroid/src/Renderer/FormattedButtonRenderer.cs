/*
 * Renders a FormattedButton as a native Android button. It creates the button once, turns off
 * all-caps, and sets the element's text as spannable text after passing it through
 * Graphics.StringFormatter.FormatSymbol.
 */
using Android.Content;
using Android.Text;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid.Renderer
{
    class FormattedButtonRenderer : ViewRenderer<FormattedButton, Android.Widget.Button>
    {
        public FormattedButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormattedButton> e)
        {
            base.OnElementChanged(e);

            // The control is built and its text set only on a first attach with a live element. A
            // replacement element (OldElement set) or a detach returns early and leaves the
            // existing button untouched.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            SetNativeControl(new Android.Widget.Button(Context));
            Control.SetAllCaps(false);
            Control.SetText(Graphics.StringFormatter.FormatSymbol(Element.Text), Android.Widget.TextView.BufferType.Spannable);
        }
    }
}
