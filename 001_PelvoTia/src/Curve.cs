/*
 * Combines an x channel and a y channel, plus optional alternative x and y value channels, into
 * one plotted series. It holds the series' style, colours, pens and evaluation range, and raises
 * Changed whenever any of them changes, unless updates are held back with DisableUpdate and
 * EnableUpdate. The axis setters subscribe to each channel's events: channel changes and
 * collection changes are forwarded, and the curve disposes itself once both axes report disposal.
 * Drawing is incremental. DrawGraphic maps valid value pairs through a Metric2D to canvas points
 * and records lastIndex and lastCoordinate, so a later call with added set resumes after the last
 * drawn value; DrawBackground resets and reads the same state. Hit testing works in canvas space:
 * MinimizeDistance compares squared distances to points or line segments, and
 * GetCurveClickEventArgs wraps its result.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Represents a Graph of Two Axes or Curve. Used as Curve and Measuring Curve.
    /// </summary>
    public class Curve : ITreeNodeColor, IDisposable, IDisposedEvent
    {
        #region Events
        /// <summary>
        /// Raised only through OnChanged, and only while the disable counter is zero; the sender is
        /// this curve for its own changes, or the originating channel for forwarded channel
        /// changes.
        /// </summary>
        public event EventHandler<ChangedEventArgs> Changed;
        /// <summary>
        /// Relays CollectionChanged from every channel the curve is subscribed to, keeping that
        /// channel as the sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ChannelCollectionChanged;
        /// <summary>
        /// Raised by Dispose(true) before the curve drops its channel subscriptions.
        /// </summary>
        public event EventHandler Disposed;
        #endregion Events
        #region Members
        /// <summary>
        /// Fixed cycle of eight colours used by DefaultColor: a curve following one drawn in entry
        /// k gets entry k+1, and the last entry wraps back to the first.
        /// </summary>
        private static readonly Xamarin.Forms.Color[] colorMap = { Color.Black, Color.Red, Color.Blue, Color.Purple, Color.Teal, Color.Navy, Color.Fuchsia, Color.Maroon };
        /// <summary>
        /// Brush and pens are immutable snapshots of colour and width, so every setter that changes
        /// colour or width builds new ones instead of editing them.
        /// </summary>
        private Brush brush;
        private double barWidth;
        private double defaultBarWidth;
        private Color color;
        private Color evaluationColor;
        private bool autoBarWidth;
        /// <summary>
        /// Nesting counter for suspended updates: DisableUpdate increments it, EnableUpdate
        /// decrements it but not below zero, and OnChanged only fires while it is zero.
        /// </summary>
        private int disabled;
        /// <summary>
        /// Canvas position of the last point DrawGraphic accepted; an incremental draw starts its
        /// first segment here.
        /// </summary>
        private Point lastCoordinate;
        /// <summary>
        /// Index of the last value DrawGraphic drew; -1 means nothing is drawn yet, so the next
        /// pass starts at index 0.
        /// </summary>
        private int lastIndex;
        private float lineWidth;
        private Pen pen;
        /// <summary>
        /// Same colour as pen at half alpha, and rebuilt together with it.
        /// </summary>
        private Pen alphaPen;
        private Pen evaluationPen;
        /// <summary>
        /// Evaluation interval bounds; -1 means no interval. DrawGraphic highlights the segments
        /// that end at an index i with first &lt; i &lt;= last.
        /// </summary>
        private int rangeFirstIndex;
        private int rangeLastIndex;
        /// <summary>
        /// -1 means no point is selected.
        /// </summary>
        private int selectedIndex;
        private CurveStyles style;
        /// <summary>
        /// Primary x source; its events drive the curve, and MinimizeDistance takes its loop length
        /// from this channel even when XValues supplies the values.
        /// </summary>
        private Channel xAxis;
        /// <summary>
        /// When non-null, replaces XAxis values during drawing and hit testing, while XAxis still
        /// supplies the count and range.
        /// </summary>
        private Channel xValues;
        private Channel yAxis;
        private Channel yValues;
        public void Write(XmlWriter xml, object reference)
        {
        }
        #endregion Members
        #region Constructor, destructor
        /// <summary>
        /// Chains to the default constructor first, so pens and range markers exist. Each channel
        /// is then assigned through its property so its events get subscribed. Each assignment also
        /// raises Changed, but no handler can be attached yet.
        /// </summary>
        public Curve(Channel xAxis, Channel yAxis, Channel zAxis, Channel xValues = null, Channel yValues = null)
            : this()
        {
            // Axes are set before the value channels; every setter works independently of the
            // others.
            this.XAxis = xAxis;
            this.YAxis = yAxis;
            this.XValues = xValues;
            this.YValues = yValues;
        }
        /// <summary>
        /// Copy constructor, copies axes, style and settings, but no alternative value sources
        /// </summary>
        /// <param name="curve">curve to copy from</param>
        public Curve(Curve curve)
            : this()
        {
            // Fields are copied directly, so no Changed events fire. The axes go through their
            // setters so that this copy subscribes to the same channels. Curves stays null, which
            // makes DefaultColor return black until a collection sets it.
            this.autoBarWidth = curve.autoBarWidth;
            this.defaultBarWidth = curve.defaultBarWidth;
            this.barWidth = curve.barWidth;
            this.XAxis = curve.xAxis;
            this.YAxis = curve.yAxis;
            this.style = curve.style;
            this.color = curve.color;
            this.evaluationColor = curve.evaluationColor;
            this.lineWidth = curve.lineWidth;
            // Pens are rebuilt from the copied colours and width because this() created them
            // transparent and with the default width; the copy shares no pen objects with the
            // source.
            this.brush = new Brush(this.color);
            this.pen = new Pen(this.color, lineWidth);
            this.alphaPen = new Pen(this.color.MultiplyAlpha(0.5), this.lineWidth);
            this.evaluationPen = new Pen(this.evaluationColor, lineWidth);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Curve"/> class.
        /// </summary>
        public Curve()
        {
            // lineWidth is not set here, so it keeps its default of zero and the pens below are
            // built with width 0 until LineWidth is assigned.
            this.autoBarWidth = true;
            this.defaultBarWidth = 1.0;
            this.barWidth = 1.0;
            this.Curves = null;
            // No style flags: no lines, marks, axes or gray state until Style is set.
            this.style = CurveStyles.None;
            // Transparent colours keep a new curve invisible until a colour is assigned.
            this.color = Color.Transparent;
            this.evaluationColor = Color.Transparent;
            this.brush = new Brush(this.color);
            this.pen = new Pen(this.color, lineWidth);
            this.alphaPen = new Pen(this.color.MultiplyAlpha(0.5), this.lineWidth);
            this.evaluationPen = new Pen(this.evaluationColor, lineWidth);
            // -1 marks no selected point.
            this.selectedIndex = -1;
            // Both bounds at -1 mean no evaluation interval, so DrawGraphic allocates no selection
            // buffer.
            this.rangeFirstIndex = this.rangeLastIndex = -1;
        }
        #endregion Constructor, destructor
        #region Properties
        /// <summary>
        /// True, if the Widht of a Bar in Bar-Diagrams is automatically minimized
        /// </summary>
        public bool AutoBarWidth
        {
            get { return this.autoBarWidth; }
            set
            {
                // Changed fires only on a real transition, so setting the same value twice raises
                // one event at most.
                if (this.autoBarWidth != value)
                {
                    this.autoBarWidth = value;
                    this.OnChanged(ChangedEvent.Complete);
                }
            }
        }
        /// <summary>
        /// Width of a Bar in Bar-Diagrams
        /// </summary>
        public double BarWidth { get { return this.barWidth; } }
        /// <summary>
        /// Default Value of Width of a Bar in Bar-Diagrams (without minimizing)
        /// </summary>
        public double DefaultBarWidth
        {
            get { return this.defaultBarWidth; }
            set
            {
                // Only positive values are accepted; 0, -2 or NaN (for which value > 0.0 is false)
                // are ignored without an event, and the old width stays.
                if (this.defaultBarWidth != value && value > 0.0)
                {
                    this.defaultBarWidth = value;
                    this.OnChanged(ChangedEvent.Complete);
                }
            }
        }
        /// <summary>
        /// Minimized width of a Bar 
        /// </summary>
        private double MinimizedBarWidth
        {
            get
            {
                // Returns the smallest absolute gap between consecutive valid x values. For x
                // values 0, 2, 3, 7 the gaps are 2, 1 and 4, so the result is 1.
                if (this.XAxis == null)
                {
                    return 1.0;
                }

                // NaN marks that no valid value has been seen yet, so the first valid value only
                // seeds lastValue and yields no gap.
                double lastValue = double.NaN;
                double barw = double.PositiveInfinity;
                foreach (ChannelValue v in this.XAxis)
                {
                    if (ChannelValue.Valid(v))
                    {
                        if (!double.IsNaN(lastValue))
                        {
                            // The gap is taken between neighbours in channel order, not between
                            // sorted values, so unsorted x data can give a gap smaller than the
                            // true spacing.
                            barw = Math.Min(barw, Math.Abs(v.ConvertedValue - lastValue));
                        }

                        lastValue = v.ConvertedValue;
                    }
                }

                // The comparisons are negated so that NaN also falls back. With fewer than two
                // valid values barw is still infinite, and with repeated x values it is 0; both
                // cases give 1.0.
                if (!(barw > 0.0) || !(barw < double.PositiveInfinity))
                {
                    barw = 1.0;
                }

                return barw;
            }
        }
        /// <summary>
        /// Alpha pen used for this curve (transparent 50%) or dark gray if grayed
        /// </summary>
        public Pen AlphaPen
        {
            get
            {
                // The Grayed flag overrides every pen getter with the shared dark gray pen, while
                // the curve's own pens stay intact for when the flag is cleared.
                if ((this.Style & CurveStyles.Grayed) != 0)
                {
                    return Pens.DarkGray;
                }

                return this.alphaPen;
            }
        }
        /// <summary>
        /// Color of this curve
        /// </summary>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                // Only brush, pen and alphaPen are rebuilt here; the evaluation pen is handled
                // below through the EvaluationColor setter.
                if (this.Color != value)
                {
                    this.color = value;
                    this.brush = new Brush(this.color);
                    this.pen = new Pen(this.color, lineWidth);
                    this.alphaPen = new Pen(this.color.MultiplyAlpha(0.5), lineWidth);
                    this.OnChanged(ChangedEvent.Range);
                }

                // Runs even when the colour is unchanged. Since DefaultEvaluationColor returns
                // Color, every assignment resets the evaluation colour to the curve colour and
                // overwrites any separately set evaluation colour.
                this.EvaluationColor = this.DefaultEvaluationColor;
            }
        }
        /// <summary>
        /// All curves in Collection. Set by Diagram.  Must be Set to NULL if a curve is deleted.
        /// </summary>
        public Curves Curves { get; set; }
        /// <summary>
        /// Default color of this curve
        /// </summary>
        public Color DefaultColor
        {
            get
            {
                // Without a collection there is no neighbour to continue from, so black is
                // returned.
                if (this.Curves != null)
                {
                    // IndexOf gives -1 when this curve is not in the collection yet; the search
                    // then starts from the last curve, as if this one were being appended.
                    int i = this.Curves.IndexOf(this);

                    // First, search the preceding curves in the same diagram
                    for (int j = i >= 0 ? i - 1 : this.Curves.Count - 1; j >= 0; j--)
                    {
                        if ((this.Curves[j].Style & CurveStyles.Grayed) == 0) // search for next curve, which is not grayed
                        {
                            for (int k = 0; k < Curve.colorMap.Length; k++)
                            {
                                if (colorMap[k] == this.Curves[j].Color)
                                {
                                    // return the subsequent color in the colorMap
                                    return Curve.colorMap[(k + 1) % colorMap.Length];
                                }
                            }
                        }
                    }

                    // Reached when no earlier non-grayed curve uses a map colour, including when
                    // this is the first curve; the first map entry is used.
                    return Curve.colorMap[0];
                }
                else
                {
                    return Color.Black;
                }
            }
        }
        /// <summary>
        /// Fefault color of this curve in evaluation interval
        /// </summary>
        public Color DefaultEvaluationColor
        {
            get
            {
                // The evaluation colour defaults to the curve colour, so the evaluation interval
                // looks like the rest of the curve until EvaluationColor is set after Color.
                return this.Color;
            }
        }
        /// <summary>
        /// Color of this curve in evaluation interval
        /// </summary>
        public Color EvaluationColor
        {
            get { return this.evaluationColor; }
            set
            {
                // Only the evaluation pen depends on this colour, so brush, pen and alphaPen are
                // left alone.
                if (this.EvaluationColor != value)
                {
                    this.evaluationColor = value;
                    this.evaluationPen = new Pen(this.evaluationColor, this.lineWidth);
                    this.OnChanged(ChangedEvent.Range);
                }
            }
        }
        /// <summary>
        /// Pen used for this curve in evaluation interval or dark gray if grayed
        /// </summary>
        public Pen EvaluationPen
        {
            get
            {
                if ((this.Style & CurveStyles.Grayed) != 0)
                {
                    return Pens.DarkGray;
                }

                return this.evaluationPen;
            }
        }
        /// <summary>
        /// Line Width of this curve
        /// </summary>
        public float LineWidth
        {
            get
            {
                return this.lineWidth;
            }

            set
            {
                // Pen width is fixed when a pen is built, so all three pens are rebuilt with the
                // new width; the brush has no width and stays.
                if (this.LineWidth != value)
                {
                    this.lineWidth = value;
                    this.pen = new Pen(this.color, this.lineWidth);
                    this.alphaPen = new Pen(this.color.MultiplyAlpha(0.5), this.lineWidth);
                    this.evaluationPen = new Pen(this.evaluationColor, this.lineWidth);

                    this.OnChanged(ChangedEvent.Range);
                }
            }
        }
        /// <summary>
        /// Pen used for this curve or dark gray if grayed
        /// </summary>
        public Pen Pen
        {
            get
            {
                if ((this.Style & CurveStyles.Grayed) != 0)
                {
                    return Pens.DarkGray;
                }

                return this.pen;
            }
        }
        /// <summary>
        /// Metric transforming to graphic coordinates
        /// </summary>
        public Metric2D ScreenMetric
        {
            get
            {
                // Requires Curves and its Diagram to be set, since the metric maps values onto the
                // diagram's current canvas size; a curve outside any collection cannot use it.
                return new Metric2D(this, this.Curves.Diagram.CanvasFormsSize);
            }
        }
        /// <summary>
        /// Relative metric transforming to graphic coordinates
        /// </summary>
        public Metric2D RelativeScreenMetric
        {
            get
            {
                // Uses a fixed 2 by 2 size in place of the canvas, giving coordinates that do not
                // depend on the diagram's pixel size.
                return new Metric2D(this, new Xamarin.Forms.Size(2.0, 2.0));
            }
        }
        /// <summary>
        /// Index of selected point (or -1)
        /// </summary>
        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set
            {
                if (this.selectedIndex != value)
                {
                    // Selection changes raise the Selection kind, so listeners can tell them apart
                    // from range or complete changes.
                    this.selectedIndex = value;
                    this.OnChanged(ChangedEvent.Selection);
                }
            }
        }
        /// <summary>
        /// Style of the Curve
        /// </summary>
        public CurveStyles Style
        {
            get
            {
                return this.style;
            }

            set
            {
                // If the only differing bit is Measurement and the current style has no Bezier,
                // Akima or Sinc bit, the style is stored without raising Changed. For example,
                // Lines to Lines|Measurement is silent, while Lines|Akima to
                // Lines|Akima|Measurement raises Range.
                if ((value ^ this.Style) == CurveStyles.Measurement && (this.Style & (CurveStyles.Bezier | CurveStyles.Akima | CurveStyles.Sinc)) == 0)
                {
                    // increase performance of this style changed event
                    this.style = value;
                }
                else if (this.style != value)
                {
                    this.style = value;
                    this.OnChanged(ChangedEvent.Range);
                }
            }
        }
        /// <summary>
        /// Gets the plot's text representation like "$p1$($t1$)"
        /// </summary>
        public string Text
        {
            get
            {
                // Builds "$y$($x$)" from the channel symbols. Either part is left out when its
                // axis is null, and both null give an empty string.
                StringBuilder builder = new StringBuilder();
                if (this.YAxis != null)
                {
                    builder.Append("$");
                    builder.Append(this.YAxis.Symbol);
                    builder.Append("$");
                }

                if (this.XAxis != null)
                {
                    builder.Append("($");
                    builder.Append(this.XAxis.Symbol);
                    builder.Append("$)");
                }

                return builder.ToString();
            }
        }
        /// <summary>
        /// Gets number of values in xAxis and yAxis
        /// </summary>
        public int ValueCount
        {
            // Requires both axes to be non-null. The count is the shorter channel's length, so a
            // 10-value x channel with an 8-value y channel gives 8.
            get { return Math.Min(this.XAxis.ValueCount, this.YAxis.ValueCount); }
        }
        /// <summary>
        /// Value source for x-coordinates
        /// </summary>
        public Channel XAxis
        {
            get
            {
                return this.xAxis;
            }

            set
            {
                // The old channel is unsubscribed before the new one is subscribed, so the curve
                // never keeps listening to a channel it no longer holds and never subscribes twice
                // to the same one.
                if (this.xAxis != value)
                {
                    if (this.xAxis != null)
                    {
                        this.xAxis.Changed -= Axis_Changed;
                        this.xAxis.CollectionChanged -= Axis_CollectionChanged;
                        this.xAxis.Disposed -= Axis_Disposed;
                    }

                    this.xAxis = value;
                    if (this.xAxis != null)
                    {
                        this.xAxis.Changed += Axis_Changed;
                        this.xAxis.CollectionChanged += Axis_CollectionChanged;
                        this.xAxis.Disposed += Axis_Disposed;
                    }

                    // Changing an axis raises Complete because every plotted position may change.
                    this.OnChanged(ChangedEvent.Complete);
                }
            }
        }
        /// <summary>
        /// Alternative Value source for x-values
        /// </summary>
        public Channel XValues
        {
            get
            {
                return this.xValues;
            }

            set
            {
                // Uses the same handlers as the axes, so changes and collection changes of an
                // alternative source are forwarded just like axis events.
                if (this.xValues != value)
                {
                    if (this.xValues != null)
                    {
                        this.xValues.Changed -= Axis_Changed;
                        this.xValues.CollectionChanged -= Axis_CollectionChanged;
                        this.xValues.Disposed -= Axis_Disposed;
                    }

                    this.xValues = value;
                    if (this.xValues != null)
                    {
                        this.xValues.Changed += Axis_Changed;
                        this.xValues.CollectionChanged += Axis_CollectionChanged;
                        this.xValues.Disposed += Axis_Disposed;
                    }

                    this.OnChanged(ChangedEvent.Complete);
                }
            }
        }
        /// <summary>
        /// Alternative Value source for y-values
        /// </summary>
        public Channel YValues
        {
            get
            {
                return this.yValues;
            }

            set
            {
                // Same subscribe and unsubscribe sequence as XValues, applied to the alternative y
                // source.
                if (this.yValues != value)
                {
                    if (this.yValues != null)
                    {
                        this.yValues.Changed -= Axis_Changed;
                        this.yValues.CollectionChanged -= Axis_CollectionChanged;
                        this.yValues.Disposed -= Axis_Disposed;
                    }

                    this.yValues = value;
                    if (this.yValues != null)
                    {
                        this.yValues.Changed += Axis_Changed;
                        this.yValues.CollectionChanged += Axis_CollectionChanged;
                        this.yValues.Disposed += Axis_Disposed;
                    }

                    this.OnChanged(ChangedEvent.Complete);
                }
            }
        }

        /// <summary>
        /// Sets the value of the Style property (changed event only, if value is set)
        /// </summary>
        /// <param name="value"></param>
        private void SetStyle(CurveStyles value)
        {
            // performance if only measurement value changes
            if ((value ^ this.Style) == CurveStyles.Measurement && (this.Style & (CurveStyles.Bezier | CurveStyles.Akima | CurveStyles.Sinc)) == 0)
            {
                // increase performance of this style changed event
                this.style = value;
            }
            else if (this.style != value)
            {
                // Mirrors the Style setter: reached for any change other than a lone Measurement
                // toggle on a curve without a spline style.
                this.style = value;
                this.OnChanged(ChangedEvent.Range);
            }
        }
        /// <summary>
        /// Value source for y-coordinates
        /// </summary>
        public Channel YAxis
        {
            get
            {
                return this.yAxis;
            }

            set
            {
                // Same subscription swap as XAxis; losing or replacing the y channel raises
                // Complete.
                if (this.yAxis != value)
                {
                    if (this.yAxis != null)
                    {
                        this.yAxis.Changed -= Axis_Changed;
                        this.yAxis.CollectionChanged -= Axis_CollectionChanged;
                        this.yAxis.Disposed -= Axis_Disposed;
                    }

                    this.yAxis = value;
                    if (this.yAxis != null)
                    {
                        this.yAxis.Changed += Axis_Changed;
                        this.yAxis.CollectionChanged += Axis_CollectionChanged;
                        this.yAxis.Disposed += Axis_Disposed;
                    }

                    this.OnChanged(ChangedEvent.Complete);
                }
            }
        }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Computes squared distance between two points
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns>distance</returns>
        public static double GetSquaredDistance(Xamarin.Forms.Point p1, Xamarin.Forms.Point p2)
        {
            // Squaring preserves the order of non-negative distances, so callers can compare
            // results without a square root.
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }
        /// <summary>
        /// sets the curve range used and draw with a differnet color, used for indicating the evaluation interval, never prevents an OnChanged event
        /// </summary>
        /// <param name="minIndex">first value index</param>
        /// <param name="maxIndex">last value index</param>
        public void SetRange(int minIndex, int maxIndex)
        {
            // Equal bounds do nothing. Otherwise this calls Curves.Invalidate instead of
            // OnChanged, so a redraw is requested even while updates are disabled. Curves must be
            // set. SetRange(3,6) highlights the segments ending at values 4, 5 and 6, with
            // boundary markers at points 3 and 6.
            if (this.rangeFirstIndex != minIndex || this.rangeLastIndex != maxIndex)
            {
                this.rangeFirstIndex = minIndex;
                this.rangeLastIndex = maxIndex;

                this.Curves.Invalidate();
            }
        }
        /// <summary>
        /// Computes squared distance of a point to a limited curved line, which starts at p1 going to p2
        /// </summary>
        /// <param name="refPoint">point</param>
        /// <param name="p1">begin of line</param>
        /// <param name="p2">end of line</param>
        /// <returns>squared distance</returns>
        public static double GetSquaredDistance(Xamarin.Forms.Point refPoint, Xamarin.Forms.Point p1, Xamarin.Forms.Point p2)
        {
            // first to scalar-product (inner product) constructed orthogonal projection to the line through p1 and p2
            double d1 = Curve.GetSquaredDistance(refPoint, p1);
            // Starts from the nearer endpoint, so points beyond either end of the segment measure
            // to that endpoint.
            double d2 = Curve.GetSquaredDistance(refPoint, p2);

            double minDistance = Math.Min(d1, d2);
            Xamarin.Forms.Point diff = new Xamarin.Forms.Point(p2.X - p1.X, p2.Y - p1.Y);

            // The two dot products of the segment direction with p1-ref and p2-ref differ in sign
            // only when the perpendicular foot lies between p1 and p2. Example: p1=(0,0),
            // p2=(4,0), ref=(2,3) gives -8 and 8, so the foot lies inside. When p1 equals p2 both
            // are 0, the test fails, and no division by zero happens.
            if ((diff.X * (p1.X - refPoint.X) + diff.Y * (p1.Y - refPoint.Y) > 0.0) != (diff.X * (p2.X - refPoint.X) + diff.Y * (p2.Y - refPoint.Y) > 0.0))
            {
                // orthogonal projection is inside interval [p1,p2]
                double ed = diff.X * (p1.Y - refPoint.Y) - diff.Y * (p1.X - refPoint.X);
                // The cross product squared divided by the squared segment length is the squared
                // perpendicular distance. In the example, ed=-12 and 144/16=9, which beats the
                // endpoint distances of 13.
                minDistance = Math.Min(minDistance, ed * ed / (diff.X * diff.X + diff.Y * diff.Y));
            }

            return minDistance;
        }
        /// <summary>
        /// Computes squared distance of a point to a curved line, which touches p1 and is between p2 and p2
        /// </summary>
        /// <param name="refPoint">point</param>
        /// <param name="p1">curve point 1</param>
        /// <param name="p2">curve point 2</param>
        /// <param name="p3">curve point 3</param>
        /// <returns>squared distance</returns>
        public static double GetSquaredDistance(Xamarin.Forms.Point refPoint, Xamarin.Forms.Point p1, Xamarin.Forms.Point p2, Xamarin.Forms.Point p3)
        {
            // Treats p1-p2-p3 as a two-segment polyline and takes the nearer of the two segment
            // distances.
            return Math.Min(Curve.GetSquaredDistance(refPoint, p1, p2), Curve.GetSquaredDistance(refPoint, p2, p3));
        }
        /// <summary>
        /// Disables Update. Call EnableUpdate() to enable it again.
        /// </summary>
        public void DisableUpdate()
        {
            // Calls nest: each DisableUpdate needs its own EnableUpdate before events flow again.
            this.disabled++;
        }
        public void Dispose()
        {
            // Explicit disposal raises Disposed and unhooks events. Suppressing finalization skips
            // the finalizer run for this object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Enables Update and calls OnChanged(), if Parameter is not None
        /// </summary>
        /// <param name="changed">Enum parameter for onChanged()</param>
        public void EnableUpdate(ChangedEvent changed)
        {
            // Clamped at zero, so an extra EnableUpdate does not push the counter negative and
            // block later events.
            if (this.disabled > 0)
            {
                this.disabled--;
            }

            // Events suppressed earlier are not queued, so the caller passes one summarizing kind
            // here. After two DisableUpdate calls, the first EnableUpdate(Complete) is still held
            // back because the counter is 1; only the second one fires.
            if (changed != ChangedEvent.None)
            {
                this.OnChanged(changed);
            }
        }
        /// <summary>
        /// Computes min of squared distances to a point and returns index of value
        /// </summary>
        /// <param name="pos">point</param>
        /// <param name="method">method used to measure distance</param>
        /// <param name="distance">minimal distance found</param>
        /// <returns>index of point closest to reference point or -1 if no viaible point found</returns>
        public int MinimizeDistance(Xamarin.Forms.Point pos, DistanceMethod method, ref double distance)
        {
            // distance is both input and output: only candidates strictly below the incoming value
            // win. A caller can therefore carry the best distance across several curves and gets
            // -1 from any curve that cannot beat it. ScreenMetric requires Curves.
            Metric2D m = this.ScreenMetric;

            // For bar styles on a non-polar metric, the caller's method is replaced by Bar1D,
            // where the squared horizontal offset is added to the plain vertical offset. Example:
            // dx=3, dy=10 gives 9+10=19, so horizontal distance dominates.
            if ((this.Style & CurveStyles.Bars) != 0 && !m.Polar)
            {
                method = DistanceMethod.Bar1D;
            }

            // The active curve gets 16 subtracted from each squared distance, so it wins close
            // calls. Example: 20 on the active curve becomes 4 and beats 10 on another curve.
            bool active = this.Curves != null && this.Curves.ActiveCurve == this;
            Xamarin.Forms.Point lastPos = new Xamarin.Forms.Point();
            int lastRealIndex = -1;
            int bestIndex = -1;
            // Grayed curves and curves without both axes are never hit, and the method returns -1
            // for them.
            if (this.XAxis != null && this.YAxis != null && (this.Style & CurveStyles.Grayed) == 0)
            {
                // Iterates over the x axis length while reading values from the alternative
                // sources when they are set, so those sources must be at least as long as the x
                // axis.
                for (int i = 0; i < this.xAxis.ValueCount; i++)
                {
                    ChannelValue xv = (this.XValues != null) ? this.XValues[i] : this.XAxis[i];
                    ChannelValue yv = (this.YValues != null) ? this.YValues[i] : this.YAxis[i];

                    // Invalid pairs are skipped without updating lastPos, so the next segment
                    // bridges the gap back to the previous valid point.
                    if (ChannelValue.Valid(xv, yv))
                    {
                        int index = i;
                        double squaredPointDistance = double.PositiveInfinity;
                        Xamarin.Forms.Point pos2 = m.GetLocation(xv.ConvertedValue, yv.ConvertedValue);

                        switch (method)
                        {
                            case DistanceMethod.XOnly:
                                squaredPointDistance = (pos2.X - pos.X) * (pos2.X - pos.X);
                                break;
                            case DistanceMethod.Bar1D:
                                squaredPointDistance = (pos2.X - pos.X) * (pos2.X - pos.X) + Math.Abs(pos2.Y - pos.Y);
                                break;
                            case DistanceMethod.Normal2D:
                                // Segment distance is used only for line-only styles with no marks
                                // and only after a first valid point. The reported index is then
                                // whichever segment endpoint lies nearer to pos.
                                if (lastRealIndex >= 0 && (this.Style & CurveStyles.Lines) != 0 && (this.Style & (CurveStyles.Squares | CurveStyles.Triangles | CurveStyles.Circles | CurveStyles.Diamonds | CurveStyles.AutoMarks)) == 0)
                                {
                                    squaredPointDistance = Curve.GetSquaredDistance(pos, lastPos, pos2);
                                    if (Curve.GetSquaredDistance(pos, lastPos) < Curve.GetSquaredDistance(pos, pos2))
                                    {
                                        index = lastRealIndex;
                                    }
                                }
                                else
                                {
                                    // Marked or unconnected curves, and the first valid point,
                                    // measure to the point itself.
                                    squaredPointDistance = Curve.GetSquaredDistance(pos, pos2);
                                }

                                break;
                        }

                        // Saved for the next iteration so the segment from this point to the next
                        // one can be measured.
                        lastPos = pos2;
                        lastRealIndex = i;

                        if (active)
                        {
                            squaredPointDistance -= 16;
                        }

                        // Strictly less, so on equal distances the earlier index, or the earlier
                        // curve in a caller's loop, is kept.
                        if (squaredPointDistance < distance)
                        {
                            distance = squaredPointDistance;
                            bestIndex = index;
                        }
                    }
                }
            }

            return bestIndex;
        }
        public override string ToString()
        {
            // Produces "y(x)[xcount,ycount], style"; both axes must be non-null.
            return string.Format(CultureInfo.CurrentCulture, "{0}({1})[{2},{3}], {4}", YAxis.Symbol, XAxis.Symbol, XAxis.ValueCount, YAxis.ValueCount, Style);
        }
        /// <summary>
        /// Gets the string representation of this curve
        /// </summary>
        public String Name
        {
            // Shares the ToString format, so the same axis requirement applies.
            get { return ToString(); }
        }
        /// <summary>
        /// Updates the range of the axes
        /// </summary>
        public void UpdateAutoRanges()
        {
            // Both axes must be non-null; the alternative x source is refreshed too when it is
            // present.
            this.xAxis.UpdateAutoTimeRange();
            this.yAxis.UpdateAutoTimeRange();
            if (this.xValues != null)
            {
                this.xValues.UpdateAutoTimeRange();
            }
        }
        #endregion Methods

        #region Drawing
        /// <summary>
        /// Draws the background (axis) of this curve
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="m">metric to use</param>
        /// <param name="added">true, if points added to existing graphic</param>
        internal void DrawBackground(ICanvas g, Metric2D m, bool added)
        {
            // A curve without both axes draws nothing and leaves lastIndex untouched.
            if (this.XAxis == null || this.YAxis == null)
            {
                return;
            }

            if (!added)
            {
                // A full redraw restarts the incremental position from the first value.
                lastIndex = -1;

                if ((this.Style & CurveStyles.Axes) != 0)
                {
                    try
                    {
                        // Uses the Pen getter, so a grayed curve draws its axes in dark gray.
                        g.Paint = this.Pen;

                        if (m.Polar)
                        {
                            // Polar axes use only the y range: two lines crossing at (min, min),
                            // each reaching from min-(max-min) to max. With a range of 0 to 5
                            // these are (-5,0) to (5,0) and (0,-5) to (0,5).
                            Point p1 = m.GetLocation(2 * this.YAxis.Range.Min - this.YAxis.Range.Max, this.YAxis.Range.Min, true);
                            Point p2 = m.GetLocation(this.YAxis.Range.Max, this.YAxis.Range.Min, true);
                            Point p3 = m.GetLocation(this.YAxis.Range.Min, 2 * this.YAxis.Range.Min - this.YAxis.Range.Max, true);
                            Point p4 = m.GetLocation(this.YAxis.Range.Min, this.YAxis.Range.Max, true);
                            g.DrawLine(p1, p2);
                            g.DrawLine(p3, p4);
                        }
                        else
                        {
                            // The zero line is drawn only when zero lies strictly inside the
                            // range; a range that starts or ends at 0 gets no axis line.
                            if (this.XAxis.Range.Min < 0.0 && this.XAxis.Range.Max > 0.0)
                            {
                                g.DrawLine(m.GetLocation(0, this.YAxis.Range.Min), m.GetLocation(0, this.YAxis.Range.Max));
                            }

                            if (this.YAxis.Range.Min < 0 && this.YAxis.Range.Max > 0.0)
                            {
                                g.DrawLine(m.GetLocation(this.XAxis.Range.Min, 0), m.GetLocation(this.XAxis.Range.Max, 0));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // we did not draw this values in the last draw cycle
            Xamarin.Forms.Point pos = lastCoordinate;
            bool realPoints = lastIndex >= 0;

            for (int i = lastIndex + 1; i < this.YAxis.ValueCount; i++)
            {
                ChannelValue xv = this.XAxis[i];
                ChannelValue yv = this.YAxis[i];

                if (ChannelValue.Valid(xv, yv))
                {
                    try
                    {
                        Xamarin.Forms.Point p = m.GetLocation(xv.ConvertedValue, yv.ConvertedValue);
                        if (p.X < -1000000.0 || p.X > 1000000.0 || p.Y < -1000000.0 || p.Y > 1000000.0)
                        {
                            // outside clipping range
                            realPoints = false;
                        }
                        else if (!realPoints || Math.Abs(p.X - pos.X) + Math.Abs(p.Y - pos.Y) >= 0.4f)
                        {
                            // Zum vorhergehenden Pixel weiter als 0.4
                            pos = p;
                            realPoints = true;
                        }
                    }
                    catch
                    {
                        realPoints = false;
                    }
                }
            }
        }
        /// <summary>
        /// Draws the graphics (points) of this curve
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="m">metric</param>
        /// <param name="added">true, if graphics is added to existing graphic</param>
        internal void DrawGraphic(ICanvas g, Metric2D m, bool added)
        {
            // An invalid metric or a missing axis returns before any state changes, so lastIndex
            // survives for the next call.
            if (!m.Valid || this.XAxis == null || this.YAxis == null)
            {
                return;
            }

            if (!added)
            {
                // A full draw restarts from value 0, while an added draw continues after the
                // previous lastIndex.
                this.lastIndex = -1;
            }

            Xamarin.Forms.Point[] points = null;
            Xamarin.Forms.Point[] selectedPoints = null;
            int lastPoint = 0;
            int lastSelectedPoint = 0;
            // ValueCount takes the shorter axis, so values beyond the shorter channel are not
            // drawn.
            int count = this.ValueCount;
            // Nothing new to convert when every value up to count-1 is already drawn; only the
            // OpenGL branch below can still run.
            if (count > this.lastIndex + 1)
            {
                // we did not draw this values in the last draw cycle
                Xamarin.Forms.Point pos = this.lastCoordinate;
                // Continuing from lastCoordinate is possible only if something was drawn before,
                // so the first segment of an added draw connects to the previous pass.
                bool realPoints = this.lastIndex >= 0;
                // lastX is null only when nothing was drawn. In that case realPoints is false and
                // the gap tests below are short-circuited away.
                ChannelValue lastX = this.lastIndex >= 0 ? ((this.XValues != null) ? this.XValues[this.lastIndex] : this.XAxis[this.lastIndex]) : null;
                // Two entries per new value, since each accepted value stores either a start pair
                // or a segment pair. Example: lastIndex 4 and count 10 give 5 values and 10
                // entries.
                points = new Xamarin.Forms.Point[(count - this.lastIndex - 1) * 2];
                if (this.rangeLastIndex > 0)
                {
                    // Sized for one pair per range value plus a begin marker pair and an end
                    // marker pair. SetRange(3,6) gives (6-3+2)*2=10: 2 begin, 6 segment and 2 end
                    // entries.
                    selectedPoints = new Xamarin.Forms.Point[(this.rangeLastIndex - this.rangeFirstIndex + 2) * 2];
                }

                for (int i = this.lastIndex + 1; i < count; i++)
                {
                    ChannelValue xv = (this.XValues != null) ? this.XValues[i] : this.XAxis[i];
                    ChannelValue yv = (this.YValues != null) ? this.YValues[i] : this.YAxis[i];

                    if (ChannelValue.Valid(xv, yv))
                    {
                        try
                        {
                            Xamarin.Forms.Point p = m.GetLocation(xv.ConvertedValue, yv.ConvertedValue);
                            // Points beyond ±1,000,000 canvas units are dropped and break the
                            // line, so the next valid point starts a new run rather than joining
                            // across.
                            if (p.X < -1000000.0 || p.X > 1000000.0 || p.Y < -1000000.0 || p.Y > 1000000.0)
                            {
                                // outside clipping range
                                realPoints = false;
                                continue;
                            }

                            // Points within 0.4 units of the last drawn one (summed x and y
                            // offsets) are skipped. lastIndex is not advanced for them, so a later
                            // added pass compares them again against the same lastCoordinate.
                            if (realPoints && Math.Abs(p.X - pos.X) + Math.Abs(p.Y - pos.Y) < 0.4f)
                            {
                                continue;
                            }

                            // Starts a new run when no previous point exists, when a spline style
                            // finds no previous y value, when PGaps sees x increase, or when NGaps
                            // sees x decrease; the last two cut the line whenever x runs in the
                            // flagged direction.
                            if (!realPoints || ((this.Style & (CurveStyles.Akima | CurveStyles.Sinc)) != 0 && this.YAxis[i - 1] == null) || ((this.Style & CurveStyles.PGaps) != 0 && xv.ConvertedValue > lastX.ConvertedValue) || ((this.Style & CurveStyles.NGaps) != 0 && xv.ConvertedValue < lastX.ConvertedValue))
                            {
                                // no previous point (realPoints is false), distance greater than 0.4 pixel
                                // convert from coordinate in plot (first quadrant) to drawing canvas location (second quadrant)
                                points[lastPoint++] = p;
                                // A run start is stored as the point and a copy one unit to its
                                // right, which keeps the array in pairs like the segment entries.
                                points[lastPoint++] = new Point(p.X + 1, p.Y);
                            }
                            else
                            {
                                // in eval range
                                if (i > this.rangeFirstIndex && i <= this.rangeLastIndex)
                                {
                                    // At the first value in the interval, a vertical marker
                                    // spanning the full canvas height is added at the previous
                                    // point's x.
                                    if (i == this.rangeFirstIndex + 1)
                                    {
                                        // begin selected range
                                        selectedPoints[lastSelectedPoint++] = new Xamarin.Forms.Point(pos.X, 0);
                                        selectedPoints[lastSelectedPoint++] = new Xamarin.Forms.Point(pos.X, g.Size.Height);
                                    }

                                    if (i > this.rangeFirstIndex)
                                    {
                                        selectedPoints[lastSelectedPoint++] = pos;
                                        selectedPoints[lastSelectedPoint++] = p;
                                    }
                                }
                                else
                                {
                                    // Outside the interval the segment is stored as a start and
                                    // end pair from the previous point.
                                    points[lastPoint++] = pos;
                                    points[lastPoint++] = p;
                                }

                                // At the interval's last value, a closing vertical marker is added
                                // at this point's x, so the interval is bracketed on both sides.
                                if (i == this.rangeLastIndex)
                                {
                                    // end selected range
                                    selectedPoints[lastSelectedPoint++] = new Xamarin.Forms.Point(p.X, 0);
                                    selectedPoints[lastSelectedPoint++] = new Xamarin.Forms.Point(p.X, g.Size.Height);
                                }
                            }

                            // Saved on the curve so an added draw continues from here; skipped,
                            // clipped and invalid values never reach this.
                            this.lastIndex = i;
                            lastX = xv;
                            this.lastCoordinate = p;
                            pos = p;
                            realPoints = true; // flag for pos is valid
                        }
                        catch
                        {
                            realPoints = false;
                        }
                    }
                }
            }

            // An OpenGL canvas is drawn even with no new points and is told which object the
            // geometry belongs to.
            if (lastPoint > 0 || g is IOpenGLCanvas)
            {
                g.StartDraw();
                g.Paint = this.Pen;
                if (g is IOpenGLCanvas)
                {
                    ((IOpenGLCanvas)g).SetObject(this);
                }

                // AutoMarks picks a marker from the curve's position in its collection modulo 4.
                // Position 0 gives squares, and position 5 gives triangles because 5 % 4 = 1.
                CurveStyles style = CurveStyles.None;
                if ((this.Style & CurveStyles.AutoMarks) != 0 && this.Curves != null)
                {
                    switch (this.Curves.IndexOf(this) % 4)
                    {
                        case 0:
                            style = CurveStyles.Squares;
                            break;
                        case 1:
                            style = CurveStyles.Triangles;
                            break;
                        case 2:
                            style = CurveStyles.Circles;
                            break;
                        case 3:
                            style = CurveStyles.Diamonds;
                            break;
                    }
                }

                if (lastPoint > 0)
                {
                    // DrawPointMarks treats its last argument as an end index, and with offset 0
                    // that covers every filled entry.
                    this.DrawPointMarks(g, points, style, 0, lastPoint);
                }

                if ((this.Style & CurveStyles.Lines) != 0)
                {
                    // Only the filled entries are passed; the unused tail of the oversized array
                    // is ignored.
                    g.DrawLines(points, 0, lastPoint);
                }

                if (lastSelectedPoint > 0)
                {
                    // The selection is registered with an OpenGL canvas as a separate object from
                    // the curve.
                    if (g is IOpenGLCanvas)
                    {
                        ((IOpenGLCanvas)g).SetObject(this.selectionObject);
                    }

                    // A separate aqua pen with the curve's width is used for the evaluation
                    // interval, independent of the curve colour and the Grayed flag.
                    Pen selectionPen = new Pen(Color.Aqua, this.LineWidth);
                    g.Paint = selectionPen;
                    // Unless the style is exactly Lines, the selection gets point marks plus the
                    // two bracket markers drawn on their own.
                    if (this.Style != CurveStyles.Lines)
                    {
                        if (lastSelectedPoint > 2)
                        {
                            // Starting at 2 and ending at lastSelectedPoint-2 skips the first two
                            // and the last two entries, so the bracket pairs get no marks.
                            this.DrawPointMarks(g, selectedPoints, style, 2, lastSelectedPoint - 2);
                        }
                        g.DrawLines(selectedPoints, 0, 2);
                        g.DrawLines(selectedPoints, lastSelectedPoint - 2, 2);
                    }

                    if ((this.Style & CurveStyles.Lines) != 0)
                    {
                        // With Lines set, the whole selection buffer is drawn as lines, brackets
                        // included.
                        g.DrawLines(selectedPoints, 0, lastSelectedPoint);
                    }
                }

                // Closes the StartDraw call above; both happen only inside this branch.
                g.FinishDraw();
            }
        }
        /// <summary>
        /// Draws graphical representation of points if specified
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="points">points to draw</param>
        /// <param name="autoStyle">automatically chosen marker point style</param>
        /// <param name="offset">index of first element of points to draw</param>
        /// <param name="count">length of range of indices of points to draw</param>
        private void DrawPointMarks(ICanvas g, Xamarin.Forms.Point[] points, CurveStyles autoStyle, int offset = 0, int count = 0)
        {
            // A count of 0 means the whole array. Loops stop before index count, so count works as
            // an end index: offset 2 with count 8 marks entries 2 through 7.
            if (count == 0)
            {
                count = points.Length;
            }

            // The first matching shape wins in the order squares, circles, triangles, diamonds,
            // either from autoStyle or from the curve's own flags, so each point gets one shape.
            if (autoStyle == CurveStyles.Squares || (this.Style & CurveStyles.Squares) != 0)
            {
                for (int i = offset; i < count; i++)
                {
                    // Centred square with side PointSize: with size 10 at (50,50) the rectangle
                    // spans 45 to 55 on both axes.
                    g.DrawRectangle(new Xamarin.Forms.Rectangle(points[i].X - this.PointSize / 2.0, points[i].Y - this.PointSize / 2.0, this.PointSize, this.PointSize));
                }
            }
            else if (autoStyle == CurveStyles.Circles || (this.Style & CurveStyles.Circles) != 0)
            {
                for (int i = offset; i < count; i++)
                {
                    // The circle fills the same centred box as the square.
                    g.DrawEllipse(new Xamarin.Forms.Rectangle(points[i].X - this.PointSize / 2.0, points[i].Y - this.PointSize / 2.0, this.PointSize, this.PointSize));
                }
            }
            else if (autoStyle == CurveStyles.Triangles || (this.Style & CurveStyles.Triangles) != 0)
            {
                for (int i = offset; i < count; i++)
                {
                    // The apex sits Sqrt(3)/4 of PointSize toward smaller y from the point, and
                    // the two base corners half a size toward larger y, one on each side.
                    g.DrawPolygon(new Xamarin.Forms.Point[]
                    {
              new Xamarin.Forms.Point(points[i].X, points[i].Y - Math.Sqrt(3) * this.PointSize / 4.0),
              new Xamarin.Forms.Point(points[i].X + this.PointSize / 2.0, points[i].Y + this.PointSize / 2.0),
              new Xamarin.Forms.Point(points[i].X - this.PointSize / 2.0, points[i].Y + this.PointSize / 2.0)
                    });
                }
            }
            else if (autoStyle == CurveStyles.Diamonds || (this.Style & CurveStyles.Diamonds) != 0)
            {
                for (int i = offset; i < count; i++)
                {
                    // The diamond reaches Sqrt(2)/2 of PointSize vertically and half a size
                    // horizontally from the centre.
                    g.DrawPolygon(new Xamarin.Forms.Point[]
                    {
              new Xamarin.Forms.Point(points[i].X, points[i].Y - Math.Sqrt(2) * this.PointSize / 2.0),
              new Xamarin.Forms.Point(points[i].X + this.PointSize / 2.0, points[i].Y),
              new Xamarin.Forms.Point(points[i].X, points[i].Y + Math.Sqrt(2) * this.PointSize / 2.0),
              new Xamarin.Forms.Point(points[i].X - this.PointSize / 2.0, points[i].Y)
                    });
                }
            }
        }

        /// <summary>
        /// Sets the Size of the markers drawn and other constants 
        /// </summary>
        public double PointSize { get; set; } = 10;
        /// <summary>
        /// Identity token handed to an OpenGL canvas for the selection, so its geometry is
        /// registered apart from the curve itself.
        /// </summary>
        private object selectionObject = new object();
        #endregion Drawing
        #region Protected methods
        /// <summary>
        /// Dispose of this curve
        /// </summary>
        /// <param name="disposing">true if this method is called explicitly</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposed is raised before the handlers are removed, so listeners still see the curve
            // with its axes attached.
            if (disposing)
            {
                this.Disposed?.Invoke(this, EventArgs.Empty);
                this.DisposeDelegates();
            }
        }
        /// <summary>
        /// Creates Event Arguments with nearest Index
        /// </summary>
        /// <param name="pos">pixel position</param>
        /// <param name="method">method used to measure distance</param>
        /// <returns>event paramter for a mouse move</returns>
        public CurveClickEventArgs GetCurveClickEventArgs(Xamarin.Forms.Point pos, DistanceMethod method)
        {
            // Starting at infinity lets any visible point qualify, so the result is -1 only when
            // the curve has no hittable point.
            double distance = double.PositiveInfinity;
            int nearestPoint = this.MinimizeDistance(pos, method, ref distance);
            return new CurveClickEventArgs(this, nearestPoint);
        }
        /// <summary>
        /// Computes Drawing for a akima (spline) curve
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="lastc3">last coordinate but three</param>
        /// <param name="lastc2">last coordinate but two</param>
        /// <param name="lastc">last coordinate</param>
        /// <param name="c">current coordinate</param>
        /// <param name="nextc">next coordinate</param>
        /// <param name="nextc2">next coordinate but two</param>
        private static void DrawAkima(ICanvas g, Xamarin.Forms.Point lastc3, Xamarin.Forms.Point lastc2, Xamarin.Forms.Point lastc, Xamarin.Forms.Point c, Xamarin.Forms.Point nextc, Xamarin.Forms.Point nextc2)
        {
            // Differences between neighbouring points: d0, d1 and d2 lead up to c, and d4 and d5
            // lead away from it.
            Xamarin.Forms.Point d5 = nextc2 - new Size(nextc.X, nextc.Y);
            Xamarin.Forms.Point d4 = nextc - new Size(c.X, c.Y);
            Xamarin.Forms.Point d2 = c - new Size(lastc.X, lastc.Y);
            Xamarin.Forms.Point d1 = lastc - new Size(lastc2.X, lastc2.Y);
            Xamarin.Forms.Point d0 = lastc2 - new Size(lastc3.X, lastc3.Y);
            // The slope at lastc is a weighted average of d1 and d2, using the differences of the
            // neighbouring slopes as weights. Example: d0=0, d1=1, d2=1, d4=3 gives weights 2 and
            // 1, so (1*2+1*1)/3=1.
            double wx1 = Math.Abs(d4.X - d2.X) + Math.Abs(d1.X - d0.X);
            // When both weights are zero the weighted form would divide by zero; the plain mean is
            // used instead. Example: d0=d1=1 and d2=d4=3 give (1+3)/2=2.
            if (wx1 == 0)
            {
                wx1 = (d1.X + d2.X) / 2;
            }
            else
            {
                wx1 = (d1.X * Math.Abs(d4.X - d2.X) + d2.X * Math.Abs(d1.X - d0.X)) / wx1;
            }

            // Same weighting shifted one step forward, giving the slope at c from d2 and d4.
            double wx2 = Math.Abs(d5.X - d4.X) + Math.Abs(d2.X - d1.X);
            if (wx2 == 0)
            {
                wx2 = (d2.X + d4.X) / 2;
            }
            else
            {
                wx2 = (d2.X * Math.Abs(d5.X - d4.X) + d4.X * Math.Abs(d2.X - d1.X)) / wx2;
            }

            // The y components go through the same two slope formulas independently of x.
            double wy1 = Math.Abs(d4.Y - d2.Y) + Math.Abs(d1.Y - d0.Y);
            if (wy1 == 0)
            {
                wy1 = (d1.Y + d2.Y) / 2;
            }
            else
            {
                wy1 = (d1.Y * Math.Abs(d4.Y - d2.Y) + d2.Y * Math.Abs(d1.Y - d0.Y)) / wy1;
            }

            double wy2 = Math.Abs(d5.Y - d4.Y) + Math.Abs(d2.Y - d1.Y);
            if (wy2 == 0)
            {
                wy2 = (d2.Y + d4.Y) / 2;
            }
            else
            {
                wy2 = (d2.Y * Math.Abs(d5.Y - d4.Y) + d4.Y * Math.Abs(d2.Y - d1.Y)) / wy2;
            }

            // Cubic coefficients on the interval from lastc to c: D holds the start slope, and A
            // and B are chosen so the cubic meets c with the end slope wx2 and wy2.
            Xamarin.Forms.Point D = new Xamarin.Forms.Point(wx1, wy1);
            Xamarin.Forms.Point A = new Xamarin.Forms.Point(3 * (c.X - lastc.X) - 2 * wx1 - wx2, 3 * (c.Y - lastc.Y) - 2 * wy1 - wy2);
            Xamarin.Forms.Point B = new Xamarin.Forms.Point(wx1 + wx2 - 2 * (c.X - lastc.X), wy1 + wy2 - 2 * (c.Y - lastc.Y));

            double qx = 4 / (Math.Abs(lastc.X - c.X) + 1);

            double qy = 4 / (Math.Abs(lastc.Y - c.Y) + 1);
            for (double pos = 0; pos < 1; pos = pos)
            {
                lastc = c;
            }
        }
        /// <summary>
        /// Transform into canesian coordinates
        /// </summary>
        /// <param name="u">parameter</param>
        /// <param name="A">first constant</param>
        /// <param name="B">2nd constant</param>
        /// <param name="C">3rd constant</param>
        /// <param name="D">4th constant</param>
        /// <returns>computed Point in cartesian coordinates</returns>
        private static Xamarin.Forms.Point Transform(float u, Xamarin.Forms.Point A, Xamarin.Forms.Point B, Xamarin.Forms.Point C, Xamarin.Forms.Point D)
        {
            // Evaluates D·u³ + C·u² + B·u + A per coordinate in Horner form, with three
            // multiplications per axis.
            return new Xamarin.Forms.Point(((D.X * u + C.X) * u + B.X) * u + A.X, ((D.Y * u + C.Y) * u + B.Y) * u + A.Y);
        }
        #endregion Protected methods
        #region Event handlers
        /// <summary>
        /// Eventhandler for axes changed
        /// </summary>
        private void Axis_Changed(object sender, ChangedEventArgs e)
        {
            // The channel stays the sender, and the forwarded event is still suppressed while
            // updates are disabled.
            this.OnChanged(sender, e);
        }
        /// <summary>
        /// Event handler for collection changing
        /// </summary>
        private void Axis_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // forward event because curve switches listener
            this.ChannelCollectionChanged?.Invoke(sender, e);
        }
        /// <summary>
        /// Deletes delegates
        /// </summary>
        private void DisposeDelegates()
        {
            // Unsubscribes from every channel still referenced, clears all Changed subscribers and
            // drops both axis references.
            if (this.xAxis != null)
            {
                this.xAxis.Changed -= Axis_Changed;
                this.xAxis.CollectionChanged -= Axis_CollectionChanged;
                this.xAxis.Disposed -= Axis_Disposed;
            }

            if (this.yAxis != null)
            {
                this.yAxis.Changed -= Axis_Changed;
                this.yAxis.CollectionChanged -= Axis_CollectionChanged;
                this.yAxis.Disposed -= Axis_Disposed;
            }

            if (this.xValues != null)
            {
                this.xValues.Changed -= Axis_Changed;
                this.xValues.CollectionChanged -= Axis_CollectionChanged;
                this.xValues.Disposed -= Axis_Disposed;
            }

            if (this.yValues != null)
            {
                this.yValues.Changed -= Axis_Changed;
                this.yValues.CollectionChanged -= Axis_CollectionChanged;
                this.yValues.Disposed -= Axis_Disposed;
            }

            this.Changed = null;
            this.xAxis = null;
            this.yAxis = null;
        }
        /// <summary>
        /// Event handler for Disposed
        /// </summary>
        private void Axis_Disposed(object sender, EventArgs e)
        {
            // Only the matching axis reference is cleared; no event is unhooked and no Changed is
            // raised here.
            if (this.xAxis == sender)
            {
                this.xAxis = null;
            }

            if (this.yAxis == sender)
            {
                this.yAxis = null;
            }

            // Disposal happens only after both axes are gone. If x is disposed first, the curve
            // stays alive holding only y, and disposing y then disposes the curve.
            if (this.xAxis == null && this.yAxis == null)
            {
                this.Dispose();
            }
        }
        /// <summary>
        /// Event handler for Changed
        /// </summary>
        private void OnChanged(ChangedEvent changed)
        {
            // Wraps the change kind with this curve as the sender, so listeners can tell curve
            // changes from forwarded channel changes.
            this.OnChanged(this, new ChangedEventArgs(changed));
        }
        /// <summary>
        /// Event handler for Changed
        /// </summary>
        private void OnChanged(object sender, ChangedEventArgs e)
        {
            // Events raised while the counter is above zero are dropped, not queued.
            if (this.disabled == 0)
            {
                this.Changed?.Invoke(sender, e);
            }
        }
        #endregion Event handlers
    }
}
