using System;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Point = Xamarin.Forms.Point;


namespace PelvoTia.Droid
{
    /// <summary>
    /// Gives a Panel its canvas (drawn whenever the native view draws) and raises its tap and pinch/pan
    /// events from the touches on the native view.
    /// </summary>
    public class PanelRenderer : ViewRenderer<Panel, PanelNative>
    {
        public PanelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Panel> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new PanelNative(Context));
                }

                Control.Panel = e.NewElement;
                e.NewElement.Canvas = Control.Canvas;
            }
        }
    }

    public class PanelNative : Android.Views.View
    {
        // Longer presses are long presses; moves up to the slop (in dp) are still a tap.
        private const long LongPressMillis = 500;
        private const float TouchSlop = 8;

        private Point origin;
        private double distance;
        private bool moved;

        public PanelNative(Context context) : base(context)
        {
            Canvas = new AndroidCanvas(this);
        }

        internal Panel Panel { get; set; }

        internal AndroidCanvas Canvas { get; }

        private float Density => Context.Resources.DisplayMetrics.Density;

        /// <summary>
        /// The panel's owners draw on the canvas while the view draws.
        /// </summary>
        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
            Canvas.Begin(canvas);
            try
            {
                Panel?.RequestRedraw();
            }
            finally
            {
                Canvas.End();
            }
        }

        /// <summary>
        /// One finger that stays put is a tap (long after 500 ms); one that moves pans; two pinch and pan
        /// about their middle. Positions are in Forms units, the pinch origin relative to the view's size.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Panel == null)
                return false;
            var middle = new Point(0, 0);
            for (int i = 0; i < e.PointerCount; i++)
                middle = new Point(middle.X + e.GetX(i) / e.PointerCount / Density, middle.Y + e.GetY(i) / e.PointerCount / Density);
            double spread = e.PointerCount > 1 ? Math.Sqrt(Math.Pow(e.GetX(1) - e.GetX(0), 2) + Math.Pow(e.GetY(1) - e.GetY(0), 2)) : 0;

            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    origin = middle;
                    moved = false;
                    break;
                case MotionEventActions.PointerDown:
                    distance = spread;
                    break;
                case MotionEventActions.Move:
                    if (!moved && Math.Abs(middle.X - origin.X) <= TouchSlop && Math.Abs(middle.Y - origin.Y) <= TouchSlop && e.PointerCount == 1)
                        break;
                    GestureStatus status = moved ? GestureStatus.Running : GestureStatus.Started;
                    double scale = e.PointerCount > 1 && distance > 0 ? spread / distance : 1;
                    distance = spread;
                    moved = true;
                    RaisePinchedPanned(status, scale, middle);
                    break;
                case MotionEventActions.Up:
                    if (moved)
                        RaisePinchedPanned(GestureStatus.Completed, 1, middle);
                    else
                        Panel.OnTapped(new TappedPositionEventArgs(middle.X, middle.Y, e.EventTime - e.DownTime >= LongPressMillis));
                    break;
                case MotionEventActions.Cancel:
                    if (moved)
                        RaisePinchedPanned(GestureStatus.Canceled, 1, middle);
                    break;
            }
            return true;
        }

        private void RaisePinchedPanned(GestureStatus status, double scale, Point middle)
        {
            double width = Width / Density, height = Height / Density;
            var pinch = new PinchGestureUpdatedEventArgs(status, scale, new Point(width > 0 ? middle.X / width : 0, height > 0 ? middle.Y / height : 0));
            var pan = new PannedEventArgs(status, 0, middle.X - origin.X, middle.Y - origin.Y, origin.X, origin.Y);
            Panel.OnPinchedPanned(Tuple.Create(pinch, pan));
        }
    }
}
