/*
 * Provides a Xamarin.Forms view that holds an ICanvas and keeps the canvas's AutoScale in step
 * with its own bindable AutoScale property, which defaults to true. Assigning Canvas copies the
 * current value, and later changes reach the canvas through the property-changed callback. The
 * redraw, pinch-pan and tap events fire only when RequestRedraw, OnPinchedPanned or OnTapped are
 * called from outside.
 */
using System;
using Xamarin.Forms;
using PelvoTia;

namespace PelvoTia
{
    public class Panel : View, IPanel
    {
        public static readonly BindableProperty AutoScaleProperty =
            BindableProperty.Create("AutoScale", typeof(bool), typeof(Panel), true, propertyChanged: OnAutoScaleChanged);

        public Panel () : base()
        {
            // Gives the view a 100 by 100 size request until layout or the caller sets another.
            this.WidthRequest = 100;
            this.HeightRequest = 100;
        }

        private ICanvas canvas;

        public event EventHandler RedrawRequested;

        public event EventHandler<Tuple<PinchGestureUpdatedEventArgs, PannedEventArgs>> PinchedPanned;

        public event EventHandler<TappedPositionEventArgs> Tapped;

        public bool AutoScale {
            get {
                return (bool)GetValue (AutoScaleProperty);
            }
            set {
                SetValue (AutoScaleProperty, value);
            }
        }

        public ICanvas Canvas {
            get {
                return canvas;
            }
            // Copies AutoScale at assignment, so the canvas matches even when AutoScale was set
            // before the canvas existed.
            set {
                canvas = value;               
                canvas.AutoScale = AutoScale;
            }
        }
        /// <summary>
        /// Called when the user has set the autoscale property
        /// </summary>
        private static void OnAutoScaleChanged (BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as Panel).OnAutoScaleChanged ((bool)oldValue, (bool)newValue);
        }

        /// <summary>
        /// Called when the user has set the autoscale property
        /// </summary>
        private void OnAutoScaleChanged (bool oldValue, bool newValue)
        {
            // AutoScale can change before any canvas is assigned; the value then reaches the
            // canvas later through the Canvas setter.
            if (Canvas != null)
                Canvas.AutoScale = newValue;
        }

        public void RequestRedraw ()
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null to invoke.
            EventHandler handler = RedrawRequested;

            if (handler != null) {
                handler (this, EventArgs.Empty);
            }
        }

        public void OnPinchedPanned (Tuple<Xamarin.Forms.PinchGestureUpdatedEventArgs, PannedEventArgs> e)
        {
            EventHandler<Tuple<PinchGestureUpdatedEventArgs, PannedEventArgs>> handler = PinchedPanned;
            if (handler != null) {
                handler (this, e);
            }
        }

        public void OnTapped (TappedPositionEventArgs e)
        {
            EventHandler<TappedPositionEventArgs> handler = Tapped;
            if (handler != null) {
                handler (this, e);
            }
        }

        #region IPanel implementation

        /// <summary>
        /// Exposes the view's layout rectangle, as positioned by its parent, through the interface.
        /// </summary>
        Rectangle IPanel.Bounds {
            get {
                return this.Bounds; 
            }
        }

        #endregion
    }
}
