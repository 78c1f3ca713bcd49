/*
 * Keeps a canvas-drawn diagram in step with a bound Curves object and turns touches on it into
 * selection, dragging and zooming. Setting Curves subscribes the view to that object's change
 * events and links the object back to the view through Curves.Diagram. Every change only
 * invalidates the panel's canvas; the drawing itself happens when the panel raises
 * RedrawRequested. That redraw draws the curves, lets each visible evaluation put its label into
 * Labels, and then mirrors Labels into Label views on an overlay. At construction the view pushes
 * two commands to its binding source: one forces a redraw and one produces a PNG of the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using PelvoTia.Evaluations;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Diagram of Curves: the curves and their evaluations are drawn on the canvas of a Panel,
    /// with zoomable scales for the x, y1 and y2 channels, the labels of the evaluations and the
    /// status line. A pan drags the evaluation being edited, a tap selects the evaluation nearest
    /// to it (or none), and a long press asks for the diagram settings ("open settings").
    /// </summary>
    public class DiagramView : ContentView
    {
        public static readonly BindableProperty CurvesProperty =
            BindableProperty.Create("Curves", typeof(Curves), typeof(DiagramView), null, propertyChanged: OnCurvesChanged);

        /// <summary>
        /// OneWayToSource means the view creates the command itself and the binding copies it to
        /// the source, which can then execute it to force a redraw.
        /// </summary>
        public static readonly BindableProperty UpdateProperty =
            BindableProperty.Create("Update", typeof(Command), typeof(DiagramView), null, BindingMode.OneWayToSource);

        /// <summary>
        /// Each scale channel property goes to SetScaleChannel with its own scale view, which sets
        /// that scale's quantity and shows or hides it.
        /// </summary>
        public static readonly BindableProperty XScaleChannelProperty =
            BindableProperty.Create("XScaleChannel", typeof(Channel), typeof(DiagramView), null,
                propertyChanged: (b, o, n) => ((DiagramView)b).SetScaleChannel(((DiagramView)b).xScale, (Channel)n));

        public static readonly BindableProperty Y1ScaleChannelProperty =
            BindableProperty.Create("Y1ScaleChannel", typeof(Channel), typeof(DiagramView), null,
                propertyChanged: (b, o, n) => ((DiagramView)b).SetScaleChannel(((DiagramView)b).y1Scale, (Channel)n));

        public static readonly BindableProperty Y2ScaleChannelProperty =
            BindableProperty.Create("Y2ScaleChannel", typeof(Channel), typeof(DiagramView), null,
                propertyChanged: (b, o, n) => ((DiagramView)b).SetScaleChannel(((DiagramView)b).y2Scale, (Channel)n));

        /// <summary>
        /// The evaluation being edited (the pending evaluation of Curves).
        /// </summary>
        public static readonly BindableProperty EvaluationProperty =
            BindableProperty.Create("Evaluation", typeof(Evaluation), typeof(DiagramView), null,
                propertyChanged: (b, o, n) => ((DiagramView)b).SetEvaluating(n != null));

        /// <summary>
        /// Given to the binding source: executed with a return value, it puts there the task of
        /// a PNG picture of the diagram.
        /// </summary>
        public static readonly BindableProperty ScreenShotCommandProperty =
            BindableProperty.Create("ScreenShotCommand", typeof(Command<CommandReturnValue<Task<Stream>>>), typeof(DiagramView), null, BindingMode.OneWayToSource);

        /// <summary>
        /// Farthest distance of a tap from an evaluation that still selects it.
        /// </summary>
        const double MaxSelectDistance = 30;
        const double LabelFontSize = 14;

        /// <summary>
        /// The drawing surface; its Canvas is null until the platform supplies one, which
        /// Invalidate and the redraw handler both check.
        /// </summary>
        readonly Panel panel = new Panel { StyleId = "panel" };
        /// <summary>
        /// Shares its grid cell with the panel, so InputTransparent lets taps, pans and pinches
        /// fall through to the panel beneath.
        /// </summary>
        readonly AbsoluteLayout labelLayout = new AbsoluteLayout { InputTransparent = true };
        readonly Label statusLabel = new FormattedLabel { FontSize = LabelFontSize };
        readonly ZoomableScaleView xScale = new ZoomableScaleView { StyleId = "xScale", Orientation = ScaleOrientation.Bottom, HeightRequest = 40, IsVisible = false };
        readonly ZoomableScaleView y1Scale = new ZoomableScaleView { StyleId = "y1Scale", Orientation = ScaleOrientation.Left, WidthRequest = 60, IsVisible = false };
        readonly ZoomableScaleView y2Scale = new ZoomableScaleView { StyleId = "y2Scale", Orientation = ScaleOrientation.Right, WidthRequest = 60, IsVisible = false };
        /// <summary>
        /// Label views already created per evaluation, so each redraw reuses them instead of adding
        /// new ones to labelLayout.
        /// </summary>
        readonly Dictionary<Evaluation, Label> labelViews = new Dictionary<Evaluation, Label>();
        string statusLine = string.Empty;
        bool evaluating;
        /// <summary>
        /// Last scaling factor announced; it starts at 0, so the first positive factor the canvas
        /// reports is always sent.
        /// </summary>
        double scalingFactor;

        public DiagramView()
        {
            // The panel's renderer raises the taps, pans and pinches (TouchBox has none of its own).
            var touchBox = new TouchBox { Content = panel };
            panel.Tapped += TouchBox_Tapped;
            panel.PinchedPanned += Panel_PinchedPanned;
            panel.RedrawRequested += Panel_RedrawRequested;

            // The grid has three columns and three rows: the status line on top; y1, the diagram
            // and y2 in the middle; and the x scale below the diagram. Auto rows and columns take
            // the scales' requested sizes and the diagram gets the rest.
            var grid = new Xamarin.Forms.Grid { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = Color.White };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Columns 0 up to 3 of row 0, so the status line runs over the full width above the
            // scales.
            grid.Children.Add(statusLabel, 0, 3, 0, 1);
            grid.Children.Add(y1Scale, 0, 1);
            grid.Children.Add(touchBox, 1, 1);
            // Same cell as touchBox, so label positions share the diagram's coordinates.
            grid.Children.Add(labelLayout, 1, 1);
            grid.Children.Add(y2Scale, 2, 1);
            grid.Children.Add(xScale, 1, 2);
            Content = grid;

            // Assigning these pushes them to the binding source through the OneWayToSource
            // bindings.
            Update = new Command(Invalidate);
            // The caller passes a CommandReturnValue and reads the screenshot task from its Value
            // after executing; the task is not awaited here.
            ScreenShotCommand = new Command<CommandReturnValue<Task<Stream>>>(r => r.Value = MakeScreenShot());
        }

        public Curves Curves
        {
            get { return (Curves)GetValue(CurvesProperty); }
            set { SetValue(CurvesProperty, value); }
        }

        public Command Update
        {
            get { return (Command)GetValue(UpdateProperty); }
            set { SetValue(UpdateProperty, value); }
        }

        public Channel XScaleChannel
        {
            get { return (Channel)GetValue(XScaleChannelProperty); }
            set { SetValue(XScaleChannelProperty, value); }
        }

        public Channel Y1ScaleChannel
        {
            get { return (Channel)GetValue(Y1ScaleChannelProperty); }
            set { SetValue(Y1ScaleChannelProperty, value); }
        }

        public Channel Y2ScaleChannel
        {
            get { return (Channel)GetValue(Y2ScaleChannelProperty); }
            set { SetValue(Y2ScaleChannelProperty, value); }
        }

        public Evaluation Evaluation
        {
            get { return (Evaluation)GetValue(EvaluationProperty); }
            set { SetValue(EvaluationProperty, value); }
        }

        public Command<CommandReturnValue<Task<Stream>>> ScreenShotCommand
        {
            get { return (Command<CommandReturnValue<Task<Stream>>>)GetValue(ScreenShotCommandProperty); }
            set { SetValue(ScreenShotCommandProperty, value); }
        }

        public string StatusLine
        {
            get { return statusLine; }
            set
            {
                // The field changes at once, but the label is updated on the main thread, so the
                // setter can be called from any thread.
                statusLine = value;
                Device.BeginInvokeOnMainThread(() => statusLabel.Text = statusLine);
            }
        }

        /// <summary>
        /// Text, place (in the units of CanvasFormsSize) and colour of each evaluation's label.
        /// </summary>
        public Dictionary<Evaluation, Tuple<string, Point, Color>> Labels { get; } = new Dictionary<Evaluation, Tuple<string, Point, Color>>();

        /// <summary>
        /// Size of the drawing area in Xamarin.Forms units.
        /// </summary>
        public Size CanvasFormsSize
        {
            get { return new Size(panel.Width, panel.Height); }
        }

        public Size LabelSize(string text)
        {
            // Measures a throwaway label with the overlay's font size and unlimited room, giving
            // the natural size the text will take as a diagram label.
            return new FormattedLabel { Text = text, FontSize = LabelFontSize }.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
        }

        /// <summary>
        /// Asks for a redraw; nothing happens before the platform has given the panel its canvas.
        /// </summary>
        public void Invalidate()
        {
            panel.Canvas?.Invalidate();
        }

        /// <summary>
        /// While evaluating, a pan drags the evaluation being edited.
        /// </summary>
        public void SetEvaluating(bool evaluating)
        {
            this.evaluating = evaluating;
        }

        public void RemoveEvaluation(Evaluation evaluation)
        {
            // Removes both the label data and the label view; the view leaves the layout on the
            // main thread.
            Labels.Remove(evaluation);
            Label label;
            if (labelViews.TryGetValue(evaluation, out label))
            {
                labelViews.Remove(evaluation);
                Device.BeginInvokeOnMainThread(() => labelLayout.Children.Remove(label));
            }
            // A removed evaluation that was pending is also cleared from Curves, so it no longer
            // counts as the one being edited.
            if (Curves != null && Curves.PendingEvaluation == evaluation)
                Curves.PendingEvaluation = null;
            Invalidate();
        }

        /// <summary>
        /// Ends the editing of the pending evaluation.
        /// </summary>
        public void DeselectEvaluation()
        {
            var curves = Curves;
            if (curves != null && curves.PendingEvaluation != null)
            {
                // Editing is cleared before the evaluation is released, so it stops being edited
                // as it stops being pending.
                curves.PendingEvaluation.Editing = false;
                curves.PendingEvaluation = null;
            }
        }

        static void OnCurvesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DiagramView)bindable;
            var oldCurves = (Curves)oldValue;
            if (oldCurves != null)
            {
                oldCurves.Changed -= view.Curves_Changed;
                oldCurves.CollectionChanged -= view.Curves_CollectionChanged;
                // Unlinks the old Curves only if it still points at this view, so another view
                // that has taken it keeps its link.
                if (oldCurves.Diagram == view)
                    oldCurves.Diagram = null;
            }
            // The labels belong to the old evaluations, so all three collections are emptied and
            // the next redraw fills them from the new Curves.
            view.Labels.Clear();
            view.labelViews.Clear();
            view.labelLayout.Children.Clear();
            var curves = (Curves)newValue;
            if (curves != null)
            {
                curves.Diagram = view;
                curves.Changed += view.Curves_Changed;
                curves.CollectionChanged += view.Curves_CollectionChanged;
                // Shows the new Curves' current status at once instead of waiting for its next
                // change.
                view.StatusLine = curves.StatusLine;
            }
            view.Invalidate();
        }

        void Curves_Changed(object sender, ChangedEventArgs e)
        {
            Invalidate();
        }

        void Curves_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Invalidate();
        }

        void SetScaleChannel(ZoomableScaleView scale, Channel channel)
        {
            scale.Quantity = channel;
            // A scale without channel has nothing to zoom.
            scale.IsVisible = channel != null;
            Invalidate();
        }

        void Panel_RedrawRequested(object sender, EventArgs e)
        {
            var canvas = panel.Canvas;
            if (canvas == null)
                return;
            // The page rounds its 2-unit margins to whole pixels of this size (in units).
            if (canvas.ScalingFactor > 0 && canvas.ScalingFactor != scalingFactor)
            {
                // The message carries the size of one pixel in units; for example, a factor of 2
                // sends 0.5. It is sent only when the factor is positive and differs from the last
                // one sent.
                scalingFactor = canvas.ScalingFactor;
                MessagingCenter.Send<object>(1 / scalingFactor, "scaling factor");
            }
            // The canvas is cleared and the curves are drawn between StartDraw and FinishDraw;
            // with no Curves the canvas is only cleared.
            canvas.StartDraw();
            canvas.Clear();
            Curves?.DrawGraphic(canvas, false);
            canvas.FinishDraw();
            // Each label follows the scales (and a loaded evaluation gets its own).
            if (Curves != null)
                foreach (var evaluation in Curves.Evaluations)
                    if (evaluation.Visible)
                        evaluation.SetLabelPosition();
            // Runs after SetLabelPosition, so the labels show the positions computed for this
            // redraw.
            UpdateLabels();
        }

        /// <summary>
        /// Shows a label for each entry of Labels, as the evaluations set them while drawing.
        /// </summary>
        void UpdateLabels()
        {
            // Only entries present in Labels are created or updated here; views of removed
            // evaluations are taken away by RemoveEvaluation or OnCurvesChanged.
            foreach (var pair in Labels)
            {
                Label label;
                if (!labelViews.TryGetValue(pair.Key, out label))
                {
                    label = new FormattedLabel { FontSize = LabelFontSize };
                    labelViews.Add(pair.Key, label);
                    labelLayout.Children.Add(label);
                }
                label.Text = pair.Value.Item1;
                label.TextColor = pair.Value.Item3;
                // A label whose evaluation is hidden is made invisible rather than removed, so it
                // reappears without being recreated.
                label.IsVisible = pair.Key.Visible;
                // Only the position comes from Labels; AutoSize lets the label take its measured
                // size.
                AbsoluteLayout.SetLayoutBounds(label, new Rectangle(pair.Value.Item2, new Size(AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)));
            }
        }

        void TouchBox_Tapped(object sender, TappedPositionEventArgs e)
        {
            // A long press never changes the selection; it only sends the "open settings" message.
            if (e.LongPress)
            {
                MessagingCenter.Send(this, "open settings");
                return;
            }
            var curves = Curves;
            if (curves == null)
                return;
            // The search starts at MaxSelectDistance, and only a strictly smaller distance
            // replaces the best. An evaluation exactly 30 away is therefore not chosen, and on a
            // tie the earlier one in Evaluations wins. For example, distances 40, 12 and 12 select
            // the second. Hidden and read-only evaluations are skipped.
            Evaluation nearest = null;
            double distance = MaxSelectDistance;
            foreach (var evaluation in curves.Evaluations)
            {
                if (evaluation.Visible && !evaluation.ReadOnly && evaluation.SmallestDistance(e) < distance)
                {
                    distance = evaluation.SmallestDistance(e);
                    nearest = evaluation;
                }
            }
            // Tapping the evaluation already being edited changes nothing. A tap farther than 30
            // from every eligible evaluation leaves nearest null, which deselects the current one.
            if (nearest != curves.PendingEvaluation)
            {
                DeselectEvaluation();
                if (nearest != null)
                {
                    nearest.Editing = true;
                    curves.PendingEvaluation = nearest;
                    nearest.ShowSelection();
                }
            }
            // Redraws in every case, so a change of selection shows at once.
            Invalidate();
        }

        void TouchBox_Panned(object sender, PannedEventArgs e)
        {
            var evaluation = Evaluation;
            // Relies on the Evaluation property and the evaluating flag that SetEvaluating sets
            // with it, not on Curves.PendingEvaluation.
            if (evaluating && evaluation != null)
            {
                evaluation.Drag(e);
                Invalidate();
            }
        }

        /// <summary>
        /// While evaluating, a pan drags the evaluation; otherwise pinch and pan zoom and move the scales.
        /// </summary>
        void Panel_PinchedPanned(object sender, Tuple<PinchGestureUpdatedEventArgs, PannedEventArgs> e)
        {
            // Only the pinch part goes to the scales, with a null pan. Scales without a channel
            // are skipped because they are hidden and have nothing to zoom.
            if (evaluating && Evaluation != null)
                TouchBox_Panned(sender, e.Item2);
            else
                foreach (var scale in new[] { xScale, y1Scale, y2Scale })
                    if (scale.Quantity != null)
                        scale.OnPinchedPanned(Tuple.Create(e.Item1, (PanUpdatedEventArgs)null));
        }

        async Task<Stream> MakeScreenShot()
        {
            // Takes a platform screenshot of this whole view, including scales and labels, then
            // awaits its conversion to a PNG stream.
            return await Natives.ConvertImageToPng(await Natives.MakeScreenshot(this));
        }
    }
}
