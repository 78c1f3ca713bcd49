using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Event args used in TouchBox.Tapped in order to determine the absolute position
    /// </summary>
    public class TappedPositionEventArgs
    {
        /// <summary>
        /// longPress defaults to false, so plain taps need only the position.
        /// </summary>
        public TappedPositionEventArgs (double originX, double originY, bool longPress = false)
        {
            OriginX = originX;
            OriginY = originY;
            LongPress = longPress;
        }

        public double OriginX { get; private set; }
        public double OriginY { get; private set; }
        public bool LongPress { get; private set; }
        /// <summary>
        /// Rebuilt on each read. The coordinates are fixed once the constructor has run.
        /// </summary>
        public Point Origin {
            get{ return new Point (OriginX, OriginY); }
        }
    }
}
