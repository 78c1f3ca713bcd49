/*
 * A Button subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace PelvoTia
{
    public class FormattedButton : Button
    {
        public FormattedButton()
        {

        }
    }
}
