/*
 * Extends PanUpdatedEventArgs with the point where the pan started, and exposes origin and total
 * translation as a Point and a Size.
 */
using Xamarin.Forms;

namespace PelvoTia
{
    public class PannedEventArgs: PanUpdatedEventArgs
    {
        public PannedEventArgs (GestureStatus type, int gestureId, double totalx, double totaly, double originX, double originY): base(type, gestureId, totalx, totaly)
        {
            OriginX = originX;
            OriginY = originY;
        }

        public double OriginX { get; private set; }
        public double OriginY { get; private set; }

        public Point Origin {
            get{ return new Point (OriginX, OriginY); }
        }

        /// <summary>
        /// A pan with TotalX 30 and TotalY -10 gives Size(30, -10).
        /// </summary>
        public Size Total {
            get{ return new Size (TotalX, TotalY); }
        }
    }
}
