/*
 * A Label subclass that adds a bindable IsItalic flag, false by default. The shown code only
 * stores the flag and applies no italic styling itself.
 */
using Xamarin.Forms;

namespace PelvoTia
{
    public class FormattedLabel : Label
    {
        public static readonly BindableProperty IsItalicproperty =
            BindableProperty.Create(nameof(IsItalic), typeof(bool), typeof(FormattedLabel), false, BindingMode.OneWay);

        public bool IsItalic
        {
            get { return (bool)this.GetValue(IsItalicproperty); }
            set { this.SetValue(IsItalicproperty, value); }
        }

        public FormattedLabel()
        {

        }
    }
}
