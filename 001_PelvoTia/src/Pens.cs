/*
 * Each read of DarkGray builds a new gray one-unit Pen.
 */
using Xamarin.Forms;

namespace PelvoTia
{
    public static class Pens
    {
        public static Pen DarkGray { get { return new Pen (Color.Gray, 1); } }
    }
}
