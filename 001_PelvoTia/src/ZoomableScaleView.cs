/*
 * Adds touch zooming and panning to a ScaleView by turning pinch and pan gestures into calls to
 * Quantity.Zoom with a zoom factor, an origin and an offset. The pinch handler and OnPinchedPanned
 * share pinchOrigin and pinchScale, which are reset when a gesture starts or completes. Bottom and
 * Top orientations work along X; other orientations work along Y, counted from the bottom. On UWP
 * no recognizers are attached.
 */
using System;
using Xamarin.Forms;

namespace PelvoTia
{
  public class ZoomableScaleView : ScaleView
  {
    /// <summary>
    /// Pinch state for the current gesture: the scale origin captured at its start, and the product
    /// of every Scale increment since then.
    /// </summary>
    private Point pinchOrigin;
    private double pinchScale;

    public ZoomableScaleView()
    {
      if (Device.RuntimePlatform != Device.UWP)
      {
        PinchGestureRecognizer pinch = new PinchGestureRecognizer();
        pinch.PinchUpdated += pinch_PinchUpdated;
        GestureRecognizers.Add(pinch);

        PanGestureRecognizer pan = new PanGestureRecognizer();
        pan.PanUpdated += pan_PanUpdated;
        GestureRecognizers.Add(pan);
      }
    }

    private void pan_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
      System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
      sw.Start();
      // Turns the total drag into a fraction of the view's size; for example, TotalX 50 on a
      // 200-wide horizontal scale gives an offset of -0.25. Passing a factor of 1.0 pans without
      // zooming.
      double offset = Orientation == ScaleOrientation.Bottom || Orientation == ScaleOrientation.Top ? -e.TotalX / Width : e.TotalY / Height;
      Quantity.Zoom(1.0, 0.0, offset, e.StatusType == GestureStatus.Started || e.StatusType == GestureStatus.Completed);
      sw.Stop();
    }

    private void pinch_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
      if (e.Status == GestureStatus.Started || e.Status == GestureStatus.Completed)
      {
        pinchOrigin = e.ScaleOrigin;
        pinchScale = 1.0;
      }

      // Increments multiply, so updates of 1.1 and then 1.2 give 1.32, which reaches Zoom as
      // 1/1.32, or about 0.76.
      pinchScale *= e.Scale;

      double offset = Orientation == ScaleOrientation.Bottom || Orientation == ScaleOrientation.Top ? pinchOrigin.X - e.ScaleOrigin.X : e.ScaleOrigin.Y - pinchOrigin.Y;
      // A vertical origin of Y 0.3 becomes 0.7, measured from the bottom edge.
      double origin = Orientation == ScaleOrientation.Bottom || Orientation == ScaleOrientation.Top ? pinchOrigin.X : 1.0 - pinchOrigin.Y;

      Quantity.Zoom(1.0 / pinchScale, origin, offset, e.Status == GestureStatus.Started || e.Status == GestureStatus.Completed);
    }

    /// <summary>
    /// Repeats the pinch handler's computation on pinch data passed in from outside, reading only
    /// Item1 and updating the same shared pinch state.
    /// </summary>
    public void OnPinchedPanned(Tuple<PinchGestureUpdatedEventArgs, PanUpdatedEventArgs> e)
    {
      if (e.Item1.Status == GestureStatus.Started || e.Item1.Status == GestureStatus.Completed)
      {
        pinchOrigin = e.Item1.ScaleOrigin;
        pinchScale = 1.0;
      }

      pinchScale *= e.Item1.Scale;

      // As in pinch_PinchUpdated, the vertical offset and origin are flipped to count from the bottom edge.
      double offset = Orientation == ScaleOrientation.Bottom || Orientation == ScaleOrientation.Top ? pinchOrigin.X - e.Item1.ScaleOrigin.X : e.Item1.ScaleOrigin.Y - pinchOrigin.Y;
      double origin = Orientation == ScaleOrientation.Bottom || Orientation == ScaleOrientation.Top ? pinchOrigin.X : 1.0 - pinchOrigin.Y;

      Quantity.Zoom(1.0 / pinchScale, origin, offset, e.Item1.Status == GestureStatus.Started || e.Item1.Status == GestureStatus.Completed);
    }
  }
}
