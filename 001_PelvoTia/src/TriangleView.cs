/*
 * Declares three bindable properties on a Forms view, each read and written by its CLR property
 * through GetValue and SetValue, so bindings, styles and the platform renderer all work on the one
 * stored value.
 */
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Triangle pointing down (turn it with Rotation), filled with FillColor and outlined with
    /// LineColor; the platform renderer draws it.
    /// </summary>
    public class TriangleView : View
    {
        public static readonly BindableProperty FillColorProperty =
            BindableProperty.Create("FillColor", typeof(Color), typeof(TriangleView), Color.Transparent);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create("LineColor", typeof(Color), typeof(TriangleView), Color.Black);

        /// <summary>
        /// The default is 1f because a bindable property's default must be of its declared type; a
        /// plain 1 would be an int and fail at creation.
        /// </summary>
        public static readonly BindableProperty LineWidthProperty =
            BindableProperty.Create("LineWidth", typeof(float), typeof(TriangleView), 1f);

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        public float LineWidth
        {
            get { return (float)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }
    }
}
