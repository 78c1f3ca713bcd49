/*
 * Holds an observable list of curves along with settings that apply to the whole diagram, such as
 * style, line width, coordinate system, scales, grid and text, and pushes these settings down to
 * the curves it contains. When a curve is added, the collection-changed listener links it back to
 * this collection, fills in any style, colour or line width it left unset, and forwards its
 * Changed events. Setters report what changed through Changed, using a ChangedEvent kind, or
 * through PropertyChanged. Drawing runs in two passes, so backgrounds and grayed items are painted
 * beneath the data of curves that are not grayed. Selection lives on each curve as SelectedIndex,
 * and Select leaves at most one curve with a non-negative index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Plugin.Settings;
using Xamarin.Forms;
using PelvoTia.Evaluations;
using System.Xml;
using System.ComponentModel;

namespace PelvoTia
{
    /// <summary>
    /// Because INotifyPropertyChanged is listed again here, the public PropertyChanged event below
    /// re-implements the interface, so interface subscribers receive this class's StatusLine and
    /// PendingEvaluation notices rather than the base collection's own notifications.
    /// </summary>
    public class Curves: ObservableCollection<Curve>, INotifyPropertyChanged
    {
        #region  fields

        /// <summary>
        /// Both active-curve fields are set to null when their curve is removed or the collection
        /// is reset.
        /// </summary>
        Curve activeCurve;
        Curve activeCurve2;

        string text = "";
        string statusLine = "";

        bool coordinates;
        CoordinateSystem coordinateSystem;
        /// <summary>
        /// Created once in the constructor; its Changed events are re-raised as this collection's
        /// Changed.
        /// </summary>
        PelvoTia.Evaluations.Evaluations evaluations;
        PelvoTia.Evaluations.Evaluation pendingEvaluation;
        GridStyle grid;
        float lineWidth;
        Scales scales;
        CurveStyles style;
        DiagramView diagram;

        /// <summary>
        /// Zoom ranges are only copied between collections in Add(IEnumerable&lt;Curve&gt;).
        /// </summary>
        Range xZoom;
        Range yZoom;
        #endregion
        #region events

        /// <summary>
        /// Raised with this collection as sender for its own changes, and with the curve as sender
        /// for forwarded curve changes.
        /// </summary>
        public event EventHandler<ChangedEventArgs> Changed;
        public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		public void Write(XmlWriter xml, object reference)
		{

		}
		#region  base members

		/// <summary>
		/// Assigning a different curve clears the selection on every curve, because Select(null,
		/// -1) matches no curve and so sets each SelectedIndex to -1.
		/// </summary>
		public Curve ActiveCurve 
        {
            get { return activeCurve; }
            internal set  
            {
                if (activeCurve != value)
                {
                    activeCurve = value;
                    Select((Curve) null, -1);
                }
            }
        }
        public Curve ActiveCurve2
        {
            get { return activeCurve2; }
            internal set
            {
                if (activeCurve2 != value)
                {
                    activeCurve2 = value;
                    Select((Curve)null, -1);
                }
            }
        }
        /// <summary>
        /// Toggling coordinate display clears the status line.
        /// </summary>
        public bool Coordinates 
        {
            get { return coordinates; }
            set 
            {
                if (coordinates != value)
                {
                    coordinates = value;
                    StatusLine = "";
                }
            }
        }
        /// <summary>
        /// Polar systems cannot keep the Bars flag: it is swapped for Lines both in the collection
        /// style and in each curve, so Bars|Axes becomes Lines|Axes. A Complete change is raised
        /// even when no style was touched.
        /// </summary>
        public CoordinateSystem CoordinateSystem 
        {
            get { return coordinateSystem; }
            set
            {
                if (coordinateSystem != value)
                {
                    coordinateSystem = value;
                    if (Polar)
                    {
                        if ((style & CurveStyles.Bars) != 0)
                        {
                            style &= ~CurveStyles.Bars;
                            style |= CurveStyles.Lines;
                        }
                        foreach (Curve curve in this)
                        {
                            if ((curve.Style & CurveStyles.Bars) != 0)
                            {
                                curve.Style &= ~CurveStyles.Bars;
                                curve.Style |= CurveStyles.Lines;
                            }
                        }
                    }
                    OnChanged(ChangedEvent.Complete);
                }
            }
        }
        public DiagramView Diagram
        {
            get { return diagram; }
            internal set { diagram = value; }
        }
        public PelvoTia.Evaluations.Evaluations Evaluations { get { return evaluations; } }
        public PelvoTia.Evaluations.Evaluation PendingEvaluation {  get { return pendingEvaluation; } set { SetPendingEvaluation(value); } }
        public GridStyle Grid 
        { 
            get { return grid; }
            set
            {
                if (grid != value)
                {
                    grid = value;
                    OnChanged(ChangedEvent.Range);
                }
            }
        }
        /// <summary>
        /// There is no equality check: every assignment writes the width to each curve, and no
        /// Changed event is raised here.
        /// </summary>
        public float LineWidth
        {
            get { return lineWidth; }
            set
            {
                lineWidth = value;
                for (int i = 0; i < Count; i++)
                    this[i].LineWidth = value;
            }
        }
        public CurveStyles Style 
        {
            get { return style; }
            set { SetStyle(value); }
        }
        /// <summary>
        /// True for exactly two of the coordinate systems; CoordinateSystem uses it to strip bar
        /// styles.
        /// </summary>
        public bool Polar 
        {
            get { return coordinateSystem == CoordinateSystem.PolarXTurnsLeft || 
                    coordinateSystem == CoordinateSystem.PolarYTurnsRight; }
        }
        public Scales Scales 
        {
            get { return scales; }
            set
            {
                if (scales != value)
                {
                    scales = value;
                    OnChanged(ChangedEvent.Range);
                }
            }
        }
        /// <summary>
        /// Returns the first curve whose SelectedIndex is non-negative, or null. SelectedIndex
        /// below runs the same search and returns that curve's index, or -1.
        /// </summary>
        public Curve SelectedCurve 
        {
            get
            {
                foreach (Curve curve in this)
                    if (curve.SelectedIndex >= 0)
                        return curve;
                return null;
            }
        }
        public int SelectedIndex 
        {
            get
            {
                foreach (Curve curve in this)                
                    if (curve.SelectedIndex >= 0)
                        return curve.SelectedIndex;
                return -1;
            }
        }
        /// <summary>
        /// The value is mirrored to the diagram only while that diagram shows this collection, and
        /// PropertyChanged is raised even when the value is unchanged.
        /// </summary>
        public string StatusLine 
        {
            get { return statusLine; }
            set
            {
                statusLine = value;
                if (Diagram != null && Diagram.Curves == this)
                    Diagram.StatusLine = value;
                OnPropertyChanged("StatusLine");
            }
        }
        public string Text 
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnChanged(ChangedEvent.Text);
                }
            }
        }
        public Curve MarkerCurve { get; set; }

		#endregion

		#region  constructors

		/// <summary>
		/// The collection-changed handler is attached before any curve exists, so every later
		/// single-item Add or Remove goes through it.
		/// </summary>
		public Curves(DiagramView diagram) : base()
        {
            CollectionChanged += Curves_CollectionChanged;
            evaluations = new PelvoTia.Evaluations.Evaluations();
            DisposedRemover remover = new DisposedRemover();
            remover.Objects = evaluations;
            remover.Collections.Add(evaluations);
            // Evaluation changes are re-raised with their original ChangedEvent kind, so listeners
            // on Curves see them too.
            evaluations.Changed += (s, e) => { OnChanged(e.Changed); };

			// Defaults used by curves that leave their style or line width unset: width 2, Lines,
			// both X and Y scales, and a Scale grid.
			lineWidth = 2f;
            style = CurveStyles.Lines;
            scales = Scales.XScales | Scales.YScales;
            grid = GridStyle.Scale;
            this.diagram = diagram;
        }
		/// <summary>
		/// Starts with no diagram attached, and with the defaults from the chained constructor.
		/// </summary>
		public Curves(XmlReader xml, Channels allChannels) : this((DiagramView)null)
		{
            
		}

		#endregion

		#region  methods

		/// <summary>
		/// When the source is another Curves, its settings are copied straight into the fields.
		/// This skips the setters, so no Changed or PropertyChanged event fires and the settings
		/// are not pushed to the curves.
		/// </summary>
		public void Add(IEnumerable<Curve> list)
        {
            this.AddRange(list);
            Curves curves = list as Curves;
            if (curves != null)
            {
                coordinates = curves.coordinates;
                style = curves.style;
                lineWidth = curves.lineWidth;
                text = curves.text;
                statusLine = curves.statusLine;
                coordinateSystem = curves.coordinateSystem;
                scales = curves.scales;
                grid = curves.grid;
                activeCurve = curves.activeCurve;
                activeCurve2 = curves.activeCurve2;
                xZoom = curves.xZoom;
                yZoom = curves.yZoom;
            }
        }       
        /// <summary>
        /// Runs the disposing path, then suppresses finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void DisposeItems()
        {
        }
        /// <summary>
        /// OpenGL canvases need the StartDraw/FinishDraw bracket around the painting, while native
        /// canvases are drawn into directly.
        /// </summary>
        public void DrawGraphic(ICanvas p, bool paintAdded)
        {
            if (p is IOpenGLCanvas canvas)
            {   // OpenGL: texture painting
                canvas.StartDraw();
                Size size = canvas.FormsSize;
                DrawGraphic1(p, paintAdded);
                canvas.FinishDraw();
            }
            else    // native (Android, iOS) painting
                DrawGraphic1(p, paintAdded);
        }
        /// <summary>
        /// First pass: all backgrounds plus grayed items. Second pass: items that are not grayed,
        /// so active data is painted on top. Evaluations are drawn only when paintAdded is false.
        /// </summary>
        public void DrawGraphic1(ICanvas p, bool paintAdded)
        {
            // drawing backgrounds
            foreach (Curve curve in this)
            {
                // A new Metric2D is built for each curve in each pass, from that curve and the
                // canvas size.
                Metric2D metric = new Metric2D(curve, p.Size);  
                curve.DrawBackground(p, metric, paintAdded);
				if ((curve.Style & CurveStyles.Grayed) != 0)    // grayed
					curve.DrawGraphic(p, metric, paintAdded);
			}
            // An evaluation is drawn with a metric made from its own curve, and that curve's
            // Grayed flag decides in which pass the evaluation is painted.
            if (!paintAdded)
				foreach (Evaluation evaluation in this.Evaluations)
                {
                    Metric2D metric = new Metric2D(evaluation.Curve, p.Size);
                    evaluation.DrawBackground(p, metric);
                    if ((evaluation.Curve.Style & CurveStyles.Grayed) != 0) // grayed
						evaluation.DrawGraphic(p, metric);
                }

            // drawing data
			Stopwatch stopwatch = new Stopwatch();
            foreach (Curve curve in this)
			{
				stopwatch.Restart();
                Metric2D metric = new Metric2D(curve, p.Size);
                if ((curve.Style & CurveStyles.Grayed) == 0)    // not grayed
					curve.DrawGraphic(p, metric, paintAdded);
				stopwatch.Stop();
			}
			if (!paintAdded)
				foreach (Evaluation evaluation in this.Evaluations)
				{
					Metric2D metric = new Metric2D(evaluation.Curve, p.Size);
					if ((evaluation.Curve.Style & CurveStyles.Grayed) == 0) // not grayed
						evaluation.DrawGraphic(p, metric);
				}
                 

		}

        #endregion

        #region  helpers

        /// <summary>
        /// Only when Measurement alone is toggled do curves keep their other flags. Example: Lines
        /// to Lines|Measurement gives added = Measurement, so Measurement is ORed into each curve.
        /// Lines to Bars gives added = Bars and removed = Lines, so each curve's style is
        /// overwritten with Bars.
        /// </summary>
        void SetStyle(CurveStyles value)
        {
            CurveStyles addedStyle = (style ^ value) & value,
						removedStyle = (style ^ value) & style;
            style = value;
            for (int i = 0; i < Count; i++)
            {
                if (addedStyle == CurveStyles.Measurement)
                    this[i].Style |= addedStyle;
                else if (removedStyle == CurveStyles.Measurement)
                    this[i].Style &= ~removedStyle;
                else
                    this[i].Style = value;
            }
        }
       
        /// <summary>
        /// The running distance starts at positive infinity and is shared by ref across all curves.
        /// The result is replaced whenever a curve returns a non-negative index, and stays (null,
        /// -1) if no curve does.
        /// </summary>
        public CurveClickEventArgs GetCurveClickEventArgs(Xamarin.Forms.Point pos, DistanceMethod method)
        {
            CurveClickEventArgs args = new CurveClickEventArgs(null, -1);
            double distance = double.PositiveInfinity;
            foreach (Curve curve in this)
            {
                int index = curve.MinimizeDistance(pos, method, ref distance);
                if (index >= 0)
                    args = new CurveClickEventArgs(curve, index);
            }
            return args;
        }
        public void Invalidate()
        {
            if (Diagram != null)
                Diagram.Invalidate();
        }
        /// <summary>
        /// If no curve returns an index, this becomes Select(null, -1) and clears every selection.
        /// </summary>
        public void Select(Xamarin.Forms.Point pos)
        {
            CurveClickEventArgs args = GetCurveClickEventArgs(pos, DistanceMethod.Normal2D);
            Select(args.Curve, args.Index);
        }
        /// <summary>
        /// Every curve other than the given one gets -1, so a curve that is not in the collection
        /// clears all selections.
        /// </summary>
        public void Select(Curve curve, int index)
        {
            foreach (Curve c in this)
                c.SelectedIndex = c == curve ? index : -1;
        }
        public void UpdateAutoRanges()
        {
            foreach (Curve curve in this)
                curve.UpdateAutoRanges();
        }
        
        #endregion

        #region  event member

        /// <summary>
        /// Work is done only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DisposeDelegates();
        }
        /// <summary>
        /// Sender is always this collection; Curve_Changed keeps the curve as sender so listeners
        /// can tell which curve changed.
        /// </summary>
        protected void OnChanged(ChangedEvent e)
        {
            if (Changed != null)
                Changed(this, new ChangedEventArgs(e));
        }

        #endregion

        #region  event listeners

        void Curve_Changed(object sender, ChangedEventArgs e)
        {
            if (Changed != null)
                Changed(sender, e);
        }

        #endregion

        #region  static members

        /// <summary>
        /// Maps bit flags to styles: 1 AutoMarks, 2 Lines, 4 Bars, 8 Axes, 0x10 Akima, 0x20 Bezier,
        /// 0x40 Sinc. Bars removes AutoMarks, so 5 (1|4) yields only Bars. Bits above 0x40 are
        /// ignored.
        /// </summary>
        static CurveStyles GetStyle(int bitStyle)
        {
            CurveStyles style = CurveStyles.None;
            if ((bitStyle & 1) != 0)
                style |= CurveStyles.AutoMarks;
            if ((bitStyle & 2) != 0)
                style |= CurveStyles.Lines;
            if ((bitStyle & 4) != 0)
            {
                style |= CurveStyles.Bars;
                style &= ~CurveStyles.AutoMarks;
            }
            if ((bitStyle & 8) != 0)
                style |= CurveStyles.Axes;
            if ((bitStyle & 0x10) != 0)
                style |= CurveStyles.Akima;
            if ((bitStyle & 0x20) != 0)
                style |= CurveStyles.Bezier;
            if ((bitStyle & 0x40) != 0)
                style |= CurveStyles.Sinc;
            return style;
        }
        #endregion
        #region  listeners
        void Curves_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only single-item Add, Remove and Replace are handled, and only the first item is
            // read. The Reset raised by Clear clears the active curves; ClearItems has already
            // detached their handlers. Any other action throws NotSupportedException after the
            // collection has already changed.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A curve with Style None takes the collection's Style.
                    Curve curve = (Curve)e.NewItems[0];
                    curve.Curves = this;
                    if (curve.Style == CurveStyles.None)
                        curve.Style = Style;
					// The evaluation colour is saved before Color may be assigned and then written
					// back, so assigning Color cannot leave it altered; a Transparent value is
					// then replaced by the default.
					Color color = curve.EvaluationColor;
                    if (curve.Color == Color.Transparent)
                        curve.Color = curve.DefaultColor;
                    curve.EvaluationColor = color;
                    if (curve.EvaluationColor == Color.Transparent)
                        curve.EvaluationColor = curve.DefaultEvaluationColor;
                    // A line width of 0 counts as unset and takes the collection's width.
                    if (curve.LineWidth == 0)
                        curve.LineWidth = LineWidth;
                    curve.Changed += Curve_Changed;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    Curve curve2 = (Curve)e.OldItems[0];
                    // The fields are cleared directly rather than through the setters, so removing
                    // a curve does not clear the other curves' selections.
                    if (activeCurve == curve2)
                        activeCurve = null;
                    if (activeCurve2 == curve2)
                        activeCurve2 = null;
                    curve2.Changed -= Curve_Changed;
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace is handled as a Remove of the old item followed by an Add of the new
                    // one, so the new curve gets the same defaults and subscription.
                    Curves_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems[0], e.OldStartingIndex));
                    Curves_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems[0], e.NewStartingIndex));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    activeCurve = null;
                    activeCurve2 = null;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Handlers are detached here because the Reset notification that follows carries no old
        /// items to unsubscribe from.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (Curve curve in this)
                curve.Changed -= Curve_Changed;
            base.ClearItems();
        }
        #endregion
        #region  private & internal

        void DisposeDelegates()
        {

        }

        /// <summary>
        /// Assigning the same evaluation again does nothing. Otherwise the old evaluation's curve
        /// range is reset to (-1, -1) and the diagram's evaluating mode is switched off before the
        /// new value is stored. A RangeEvaluation also sets the status line, then PropertyChanged
        /// is raised and the diagram is redrawn.
        /// </summary>
        void SetPendingEvaluation(PelvoTia.Evaluations.Evaluation value)
        {
            if (pendingEvaluation != value)
            {
                if (pendingEvaluation != null)
                {
                    if (pendingEvaluation.Curve != null)
                        pendingEvaluation.Curve.SetRange(-1, -1);
                    if (Diagram != null)
                        Diagram.SetEvaluating(false);
                }
                pendingEvaluation = value;
                if (pendingEvaluation != null)
                {
                    if (pendingEvaluation is RangeEvaluation)
                        StatusLine = "???";
                }
                OnPropertyChanged("PendingEvaluation");
                Invalidate();
            }
        }
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
