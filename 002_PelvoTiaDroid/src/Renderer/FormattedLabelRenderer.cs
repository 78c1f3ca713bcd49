/*
 * Renders a FormattedLabel on Android as a FormattedLabelNative view. OnElementChanged creates the
 * native view once and copies italic, text, size, alignment and colour onto it.
 * OnElementPropertyChanged then copies single properties as they change. The two static helpers
 * turn the Forms horizontal and vertical text alignments into Android gravity flags, which are
 * OR-ed into one Gravity value.
 */
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid.Renderer
{
    internal class FormattedLabelRenderer : ViewRenderer<FormattedLabel, FormattedLabelNative>
    {
        public FormattedLabelRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The native view is reused across element changes; only the property copies run again for
        /// each new element.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<FormattedLabel> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var nativeView = new FormattedLabelNative(Context);

                    SetNativeControl(nativeView);
                }

                Control.IsItalic = Element.IsItalic;
                Control.SetText(Element.Text);
                // FontSize is applied in device-independent pixels, so a Forms size of 14 becomes
                // 14 dip whatever the screen density.
                Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float) Element.FontSize);
                // Gravity needs both axes at once, so the horizontal and vertical flags are
                // combined. For example, Center with End gives CenterHorizontal | Bottom.
                Control.Gravity = ConvertXAlignment(Element.HorizontalTextAlignment) |
                                  ConvertYAlignment(Element.VerticalTextAlignment);

                // A Default colour is skipped, so the native view keeps its own text colour
                // instead of receiving an undefined one.
                if (e.NewElement.TextColor != Xamarin.Forms.Color.Default)
                    Control.SetTextColor(Element.TextColor.ToAndroid());
            }
        }

        // this could/should be done via bindings
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Property names are matched as plain strings, so a renamed element property stops
            // updating here without any compile error.
            switch (e.PropertyName)
            {
                case "Text":
                    Control.SetText(Element.Text);
                    break;

                case "IsItalic":
                    Control.IsItalic = Element.IsItalic;
                    break;

                case "FontSize":
                    Control.SetTextSize(Android.Util.ComplexUnitType.Dip, (float) Element.FontSize);
                    break;

                case "TextColor":
                    // As on attach, switching back to Default does not reset the colour; the
                    // previously set native colour stays.
                    if (Element.TextColor != Xamarin.Forms.Color.Default)
                        Control.SetTextColor(Element.TextColor.ToAndroid());
                    break;

                case "HorizontalTextAlignment":
                // Either alignment change recomputes the full gravity, because assigning Gravity
                // replaces both axes.
                case "VerticalTextAlignment":
                    Control.Gravity = ConvertXAlignment(Element.HorizontalTextAlignment) |
                                      ConvertYAlignment(Element.VerticalTextAlignment);
                    break;
            }
        }

        /// <summary>
        /// Center maps to CenterHorizontal and End to End. Start and any other value fall through
        /// to Start, so the result always carries a horizontal flag.
        /// </summary>
        private static Android.Views.GravityFlags ConvertXAlignment(Xamarin.Forms.TextAlignment xAlign)
        {
            switch (xAlign)
            {
                case Xamarin.Forms.TextAlignment.Center:
                    return Android.Views.GravityFlags.CenterHorizontal;

                case Xamarin.Forms.TextAlignment.End:
                    return Android.Views.GravityFlags.End;

                default:
                    return Android.Views.GravityFlags.Start;
            }
        }

        /// <summary>
        /// Vertical End means the bottom edge. Start and any other value fall back to Top.
        /// </summary>
        private static Android.Views.GravityFlags ConvertYAlignment(Xamarin.Forms.TextAlignment yAlign)
        {
            switch (yAlign)
            {
                case Xamarin.Forms.TextAlignment.Center:
                    return Android.Views.GravityFlags.CenterVertical;

                case Xamarin.Forms.TextAlignment.End:
                    return Android.Views.GravityFlags.Bottom;

                default:
                    return Android.Views.GravityFlags.Top;
            }
        }
    }
}
