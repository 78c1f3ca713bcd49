using System;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// A box that supports the gesture events Panned and Pinched.
    /// </summary>
    public class TouchBox: ContentView
    {
        /// <summary>
        /// Nothing in this class raises its events by itself. Each event fires only when a caller
        /// invokes the matching On method.
        /// </summary>
        public TouchBox () : base()
        {
        }

        /// <summary>
        /// Occurs when simultaneously two-finger panning and pinching occurs.
        /// </summary>
        public event EventHandler<Tuple<PinchGestureUpdatedEventArgs, PannedEventArgs>> PinchedPanned;

        /// <summary>
        /// Occurs when pinching occurs (in dedicated direction and fingers are not panning).
        /// </summary>
        public event EventHandler<PinchGestureUpdatedEventArgs> Pinched;

        /// <summary>
        /// Occurs when analogous to Pinched (extended arguments).
        /// </summary>
        public event EventHandler<PannedEventArgs> Panned;

        /// <summary>
        /// Occurs when the TouchBox object in touched.
        /// </summary>
        public event EventHandler<TappedPositionEventArgs> Tapped;

        /// <summary>
        /// Raises the Panned event
        /// </summary>
        public void OnPanned (PannedEventArgs e)
        {
            // Reading the event into a local means a concurrent unsubscribe cannot turn the
            // checked handler null before the call.
            EventHandler<PannedEventArgs> handler = Panned;
            if (handler != null) {
                handler (this, e);
            }
        }

        /// <summary>
        /// Raises the Pinched event.
        /// </summary>
        public void OnPinched (PinchGestureUpdatedEventArgs e)
        {
            EventHandler<PinchGestureUpdatedEventArgs> handler = Pinched;
            if (handler != null) {
                handler (this, e);
            }
        }

        /// <summary>
        /// Raises the PinchedPanned event.
        /// </summary>
        public void OnPinchedPanned (Tuple<Xamarin.Forms.PinchGestureUpdatedEventArgs, PannedEventArgs> e)
        {
            // Pinch and pan data arrive together as one tuple. Handlers receive it unchanged and
            // decide which part to use.
            EventHandler<Tuple<PinchGestureUpdatedEventArgs, PannedEventArgs>> handler = PinchedPanned;
            if (handler != null) {
                handler (this, e);
            }
        }

        /// <summary>
        /// Raises the Tapped event.
        /// </summary>
        public void OnTapped (TappedPositionEventArgs e)
        {
            // The same args object goes to every subscriber, including the long-press flag.
            EventHandler<TappedPositionEventArgs> handler = Tapped;
            if (handler != null) {
                handler (this, e);
            }
        }
    }
}
