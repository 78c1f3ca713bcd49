/*
 * Event data holding one pointer position, set only through the constructor.
 */
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
    public class MouseEventArgs
    {
        public Point Location { get; private set; }

        public MouseEventArgs(Point location) { Location = location; }
    }
}
