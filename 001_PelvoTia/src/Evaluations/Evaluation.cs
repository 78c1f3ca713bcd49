/*
 * Base class for evaluations drawn on one curve of a diagram: it binds to a Curve, follows that
 * curve's change, dispose and channel-collection events, and recalculates through the virtual
 * Calculate whenever the curve reports a Complete change. Its own Changed event is raised through
 * OnChanged and held back while DisableUpdate calls outnumber EnableUpdate calls. Persistence goes
 * through Create, which picks a subclass by XML element name, and Write, which emits the shared
 * attributes before the subclass's own. DrawGraphic and IsSelected sample the subclass function f
 * across the zoomed axis range. A set of static helpers multiplies and divides unit strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using System.Xml;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace PelvoTia.Evaluations
{
	public abstract class Evaluation : IDisposable, IDisposedEvent
	{
		/// <summary>
		/// Screen-space tolerance: IsSelected offsets its side probes by this amount and accepts a
		/// hit when the squared distance is below its square, 25.
		/// </summary>
		protected const int MinSelectDistance = 5;

		private Curve curve;
		/// <summary>
		/// Nesting counter for DisableUpdate; Changed is raised only while it is zero.
		/// </summary>
		private int disabled;
		private bool readOnly;
		/// <summary>
		/// While true, SetCurve ignores every assignment, including ones made through the Curve
		/// property.
		/// </summary>
		private bool constantCurve;
		private bool visible;
		private bool alive;
		private string xmlName;
		/// <summary>
		/// Static, so one switch covers every evaluation.
		/// </summary>
		private static Boolean drawStatusLineEnabled = true;

		/// <summary>
		/// Evaluated by DrawGraphic and IsSelected; when PaintAgainstX is false it receives a y
		/// value and returns an x value.
		/// </summary>
		internal abstract double f(double x);

		internal abstract void MouseMove(MouseEventArgs e);

		internal abstract void Drag(PannedEventArgs e);

		internal abstract void Init(Curve curve);

		internal abstract void ShowSelection();

		public event EventHandler<ChangedEventArgs> Changed;

		private Stopwatch editWatch = new Stopwatch();
		private int loadedColorIndex = -1;

		/// <summary>
		/// Stored in curve value coordinates and turned into screen coordinates by the curve's
		/// ScreenMetric; SetCurve recentres it and the XML constructor can override it.
		/// </summary>
		protected Point labelPosition = new Point(0.5, 0.5);

		#region Properties

		public Curves Curves
		{
			get
			{
				if (curve == null)
					return null;

				return curve.Curves;
			}
		}

		public Curve Curve
		{
			get { return curve; }
			set { SetCurve(value); }
		}

		public static Boolean DrawStatusLineEnabled
		{
			get { return Evaluation.drawStatusLineEnabled; }
			set { Evaluation.drawStatusLineEnabled = value; }
		}

		protected virtual Boolean CanCalculate
		{
			get { return true; }
		}

		/// <summary>
		/// Setting true restarts the stopwatch from zero; setting false stops it, so EditDuration
		/// keeps the last edit's elapsed milliseconds.
		/// </summary>
		internal Boolean EditMode
		{
			get { return editWatch.IsRunning; }
			set
			{
				if (value)
				{
					editWatch.Reset();
					editWatch.Start();
				}
				else
				{
					editWatch.Stop();
				}
			}
		}

		internal Int64 EditDuration
		{
			get { return editWatch.ElapsedMilliseconds; }
		}

		public Boolean ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		public Boolean ConstantCurve
		{
			get { return constantCurve; }
			set { constantCurve = value; }
		}

		public Boolean Visible
		{
			get { return visible; }
			set { SetVisible(value); }
		}

		public Boolean Alive
		{
			get { return alive; }
			protected set { alive = value; }
		}

		public int LoadedColorIndex
		{
			get { return loadedColorIndex; }
		}

		protected virtual Pen Pen
		{
			get { return Curve.EvaluationPen; }
		}

		protected virtual Boolean LineAntiAlias
		{
			get { return true; }
		}

		protected virtual Boolean PaintAsSingleLine
		{
			get { return false; }
		}

		protected virtual Boolean PaintAgainstX
		{
			get { return true; }
		}

		protected virtual Boolean PaintPolarAsOrtho
		{
			get { return false; }
		}

		protected virtual DistanceMethod DistanceMethod
		{
			get { return DistanceMethod.Normal2D; }
		}

		/// <summary>
		/// Swaps the axes when PaintAgainstX is false and prefers the curve's value channel over
		/// its axis when that channel is set.
		/// </summary>
		public Channel XAxis
		{
			get
			{
				return PaintAgainstX
					? (Curve.XValues ?? Curve.XAxis)
					: (Curve.YValues ?? Curve.YAxis);
			}
		}

		public Channel YAxis
		{
			get
			{
				return PaintAgainstX
					? (Curve.YValues ?? Curve.YAxis)
					: (Curve.XValues ?? Curve.XAxis);
			}
		}

		/// <summary>
		/// Zoomed range relative to the full axis range; GetPaintRange uses its Min and Max as
		/// fractions of the full width.
		/// </summary>
		private Range XZoom
		{
			get
			{
				return PaintAgainstX
					? Curve.XAxis.ZoomedRange / Curve.XAxis.Range
					: Curve.YAxis.ZoomedRange / Curve.YAxis.Range;
			}
		}

		private Range YZoom
		{
			get
			{
				return PaintAgainstX
					? Curve.YAxis.ZoomedRange / Curve.YAxis.Range
					: Curve.XAxis.ZoomedRange / Curve.XAxis.Range;
			}
		}

		public String XSymbol
		{
			get { return PaintAgainstX ? XAxis.Symbol : XAxis.Symbol; }
		}

		public String YSymbol
		{
			get { return PaintAgainstX ? YAxis.Symbol : YAxis.Symbol; }
		}

		public double XFactor
		{
			get { return XAxis.TimeFactor; }
		}

		public double YFactor
		{
			get { return YAxis.TimeFactor; }
		}

		/// <summary>
		/// Visible width in scaled units, e.g. a range width of 10 with TimeFactor 1000 and zoom
		/// width 0.5 gives 10 × 1000 × 0.5 = 5000.
		/// </summary>
		public double XRange
		{
			get { return XAxis.Range.Width * XFactor * XZoom.Width; }
		}

		public double YRange
		{
			get { return YAxis.Range.Width * YFactor * YZoom.Width; }
		}

		/// <summary>
		/// On a logarithmic axis this is the number of visible decades: a RelWidth of 1000 gives
		/// Log10 = 3, and with zoom width 0.5 the result is 1.5.
		/// </summary>
		public double XLogRange
		{
			get
			{
				return (XAxis.Conversion != Conversion.Log)
					? XRange
					: Math.Log10(XAxis.Range.RelWidth) * XZoom.Width;
			}
		}

		public double YLogRange
		{
			get
			{
				return (YAxis.Conversion != Conversion.Log)
					? YRange
					: Math.Log10(YAxis.Range.RelWidth) * YZoom.Width;
			}
		}

		public Int32 XDec
		{
			get { return XAxis.Dec + ChannelValue.Precision(XFactor); }
		}

		public Int32 YDec
		{
			get { return YAxis.Dec + ChannelValue.Precision(YFactor); }
		}

		/// <summary>
		/// On a logarithmic axis the decimals come from 0.3 % of the visible decades rather than
		/// from the axis settings.
		/// </summary>
		public Int32 XLogDec
		{
			get
			{
				return (XAxis.Conversion != Conversion.Log)
					? XDec
					: ChannelValue.Precision(0.003 * XLogRange);
			}
		}

		public Int32 YLogDec
		{
			get
			{
				return (YAxis.Conversion != Conversion.Log)
					? YDec
					: ChannelValue.Precision(0.003 * YLogRange);
			}
		}

		public string XUnit
		{
			get { return XAxis.Unit; }
		}

		public string YUnit
		{
			get { return YAxis.Unit; }
		}

		/// <summary>
		/// Empty as soon as either axis is logarithmic, since a unit no longer applies to the
		/// displayed values.
		/// </summary>
		public string XLogUnit
		{
			get
			{
				return (XAxis.Conversion != Conversion.Log && YAxis.Conversion != Conversion.Log)
					? XAxis.Unit
					: "";
			}
		}

		public string YLogUnit
		{
			get
			{
				return (XAxis.Conversion != Conversion.Log && YAxis.Conversion != Conversion.Log)
					? YAxis.Unit
					: "";
			}
		}

		public Boolean Editing { get; set; }

		#endregion

		#region Construction

		/// <summary>
		/// Pending form: binds to the marker curve and leaves visible and alive false until
		/// StartPendingEvaluation, so the Complete notification from SetCurve does not run
		/// Calculate.
		/// </summary>
		protected Evaluation(String xmlName, Curves curves, Boolean pending)
		{
			this.xmlName = xmlName;
			Curve = curves.MarkerCurve;
		}

		protected Evaluation(String xmlName, Curve curve)
		{
			this.xmlName = xmlName;
			// alive is set only after the curve is assigned, so the Complete notification raised
			// inside SetCurve does not call Calculate before the subclass constructor has run.
			Curve = curve;
			visible = true;
			alive = true;
		}

		protected Evaluation(XmlReader xml, Curves curves)
		{
			xmlName = xml.Name;
			// The curve is stored as an index into curves, matching what Write emits.
			Curve = curves[XmlConvert.ToInt32(xml.GetAttribute("curve"))];
			visible = true;
			alive = true;
			// Unknown attributes are ignored. The label position read here overrides the one
			// SetCurve just computed, and constantcurve is read only after the curve is bound, so
			// it cannot block that binding.
			if (xml.AttributeCount > 0)
				for (int i = 0; i < xml.AttributeCount; i++)
				{
					xml.MoveToAttribute(i);
					switch (xml.Name)
					{
						case "visible":
							visible = xml.ReadContentAsBoolean();
							break;
						case "alive":
							alive = xml.ReadContentAsBoolean();
							break;
						case "readonly":
							readOnly = xml.ReadContentAsBoolean();
							break;
						case "constantcurve":
							constantCurve = xml.ReadContentAsBoolean();
							break;
						case "labelpositionx":
							labelPosition.X = xml.ReadContentAsDouble();
							break;
						case "labelpositiony":
							labelPosition.Y = xml.ReadContentAsDouble();
							break;
					}
				}
		}

		/// <summary>
		/// A chosen evaluation, placed on its curve, is alive from now on: the curve's Complete
		/// events recalculate it.
		/// </summary>
		protected void StartPendingEvaluation()
		{
			alive = true;
		}

		#endregion

		#region Destruction

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public event EventHandler Disposed;

		/// <summary>
		/// Unsubscribes from the curve, removes itself from the diagram, raises Disposed, and only
		/// then clears Changed, so Disposed listeners still run but no change notifications follow.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				if (Curve != null)
				{
					Curve.Changed -= Curve_Changed;
					Curve.Disposed -= curve_Disposed;
					curve.ChannelCollectionChanged -= Curve_CollectionChanged;
				}

				if (Curves != null && Curves.Diagram != null)
					Curves.Diagram.RemoveEvaluation(this);

				EventHandler disposed = Disposed;
				if (disposed != null)
					disposed(this, EventArgs.Empty);

				Changed = null;
			}
		}

		#endregion

		#region Input and Output

		/// <summary>
		/// Chooses the subclass by element name and returns null for unknown names, e.g.
		/// &lt;tangent curve="2"/&gt; yields a Tangent bound to curves[2]. The finally block skips
		/// the element whether construction succeeded, returned null or threw, so the reader always
		/// moves past it.
		/// </summary>
		public static Evaluation Create(XmlReader xml, Curves curves)
		{
			try
			{
				xml.MoveToContent();
				switch (xml.Name)
				{
					case "ymeanvalue":
						return new YMeanValue(xml, curves);
					case "xmeanvalue":
						return new XMeanValue(xml, curves);
					case "peakmeanvalue":
						return new PeakMeanValue(xml, curves);
					case "poissonmeanvalue":
						return new PoissonMeanValue(xml, curves);
					case "minmaxvalue":
						return new MinMaxValue(xml, curves);
					case "tangent":
						return new Tangent(xml, curves);
					case "ylinefit":
						return new YLineFit(xml, curves);
					case "olinefit":
						return new OLineFit(xml, curves);
					case "xlinefit":
						return new XLineFit(xml, curves);
					case "yparabolafit":
						return new YParabolaFit(xml, curves);
					case "oparabolafit":
						return new OParabolaFit(xml, curves);
					case "hyperbola1fit":
						return new Hyperbola1Fit(xml, curves);
					case "hyperbola2fit":
						return new Hyperbola2Fit(xml, curves);
					case "expfit":
						return new ExpFit(xml, curves);
					case "envfit":
						return new EnvFit(xml, curves);
					case "mgaussfit":
						return new MultiGaussFit(xml, curves);
					case "wgaussfit":
						return new MultiGaussWidthFit(xml, curves);
					case "rgaussfit":
						return new MultiGaussRelWidthFit(xml, curves);
					case "egaussfit":
						return new MultiGaussConstEnergyFit(xml, curves);
					case "poissonfit":
						return new PoissonFit(xml, curves);
					case "gaussfit":
						return new GaussFit(xml, curves);
					case "xintegral":
						return new XIntegral(xml, curves);
					case "peakintegral":
						return new PeakIntegral(xml, curves);
					case "originintegral":
						return new OriginIntegral(xml, curves);
					case "xsum":
						return new XSum(xml, curves);
					case "peaksum":
						return new PeakSum(xml, curves);
					case "equivalencepoint":
						return new EquivalencePoint(xml, curves);
					case "systolediastole":
						return new SystoleDiastole(xml, curves);
					default:
						return null;
				}
			}
			finally
			{
				xml.Skip();
			}
		}

		public void Write(XmlWriter xml, Object reference)
		{
			Write(xml, reference as Curves);
		}

		/// <summary>
		/// Flags are written only when they differ from the constructor defaults (visible and alive
		/// true, readonly and constantcurve false), so the reading constructor restores the same
		/// state. The curve is written as its index in curves.
		/// </summary>
		public void Write(XmlWriter xml, Curves curves)
		{
			xml.WriteStartElement(xmlName);
			xml.WriteAttributeString("curve", XmlConvert.ToString(curves.IndexOf(Curve)));
			if (!visible)
				xml.WriteAttributeString("visible", XmlConvert.ToString(visible));
			if (!alive)
				xml.WriteAttributeString("alive", XmlConvert.ToString(alive));
			if (readOnly)
				xml.WriteAttributeString("readonly", XmlConvert.ToString(readOnly));
			if (constantCurve)
				xml.WriteAttributeString("constantcurve", XmlConvert.ToString(constantCurve));
			xml.WriteAttributeString("labelpositionx", XmlConvert.ToString(labelPosition.X));
			xml.WriteAttributeString("labelpositiony", XmlConvert.ToString(labelPosition.Y));
			xml.WriteAttributeString("labeltext", GetStatusLine());

			// Subclass hook; it writes extra content inside the same element before it is closed.
			Write(xml);

			xml.WriteEndElement();
		}

		protected virtual void Write(XmlWriter xml)
		{ }

		#endregion

		#region Graphic

		/// <summary>
		/// Linear axes step in 500 equal increments, e.g. Min 0, Width 100 and zoom 0.2 to 0.6 give
		/// x1 = 20, x2 = 60 and dx = 0.08. Log axes step by the factor (x2/x1)^0.002, which is also
		/// 500 steps. PaintAsSingleLine keeps a single step.
		/// </summary>
		protected virtual void GetPaintRange(out double x1, out double x2, out double dx)
		{
			if (XAxis.Conversion == Conversion.Log)
			{
				x1 = XAxis.Range.Min * Math.Pow(XAxis.Range.RelWidth, XZoom.Min);
				x2 = XAxis.Range.Min * Math.Pow(XAxis.Range.RelWidth, XZoom.Max);
				dx = x2 / x1;
				if (!PaintAsSingleLine)
					dx = Math.Pow(dx, 0.002);
			}
			else
			{
				x1 = XAxis.Range.Min + XAxis.Range.Width * XZoom.Min;
				x2 = XAxis.Range.Min + XAxis.Range.Width * XZoom.Max;
				dx = x2 - x1;
				if (!PaintAsSingleLine)
					dx /= 500;
			}
		}

		internal virtual void DrawBackground(ICanvas g, Metric2D m)
		{ }

		internal virtual void DrawGraphic(ICanvas g, Metric2D m)
		{
			if (!Visible || !m.Valid) return;

			g.StartDraw();
			if (g is IOpenGLCanvas)
				((IOpenGLCanvas) g).SetObject(this);
			g.Paint = Pen;

			double t, t1, dt;
			GetPaintRange(out t, out t1, out dt);

			// n counts the steps between the ends; the dt != 1 guard avoids dividing by Log(1) = 0
			// on log axes.
			int n = (XAxis.Conversion == Conversion.Log && dt != 1)
				? (int) Math.Ceiling(Math.Abs(Math.Log(t1 / t) / Math.Log(dt)))
				: (int) Math.Ceiling(Math.Abs(t - t1) / dt);
			// Each segment stores two points, so 2n + 2 slots cover n steps plus the extra step
			// added to t1 below.
			Point[] p = new Point[2 * n + 2];
			int j = 0;

			Boolean valid = false;
			Point r = new Point();
			// t1 is pushed one step beyond the end so that rounding does not drop the final
			// sample, e.g. 60 becomes 60.08.
			if (XAxis.Conversion == Conversion.Log)
				t1 *= dt;
			else
				t1 += dt;

			// Checks direction: on log axes the ratio is above or below 1, on linear axes the step
			// is positive or negative, so ranges running either way terminate.
			while (XAxis.Conversion == Conversion.Log && (dt < 1 && t > t1 || dt > 1 && t < t1) || XAxis.Conversion != Conversion.Log && (dt < 0 && t > t1 || dt > 0 && t < t1))
			{
				try
				{
					// When painting against Y, t is the y value and f supplies x.
					Point q = (PaintAgainstX) ? m.GetLocation(t, f(t), PaintPolarAsOrtho) : m.GetLocation(f(t), t, PaintPolarAsOrtho);
					// Points beyond ±1,000,000 pixels, and exceptions thrown by f, mark the sample
					// invalid, which breaks the line instead of joining across the gap.
					if (q.X > -1000000 && q.X < 1000000 && q.Y > -1000000 && q.Y < 1000000)
					{
						// p receives (previous, current) pairs, so each pair forms one separate
						// segment between two consecutive valid samples.
						if (valid)
						{
							p[j++] = r;
							p[j++] = q;
						}
						r = q;
						valid = true;
					}
					else
						valid = false;
				}
				catch
				{
					valid = false;
				}

				if (XAxis.Conversion == Conversion.Log)
					t *= dt;
				else
					t += dt;
			}
			g.DrawLines(p, 0, j);
			g.FinishDraw();
		}

		/// <summary>
		/// Probes the pointer and points MinSelectDistance to either side along the painting axis,
		/// converts them to data values, evaluates f there, maps the results back to screen, and
		/// reports a hit when Curve's squared distance from pos to those three points is below 25.
		/// </summary>
		internal virtual Boolean IsSelected(Point pos)
		{
			Metric2D m = Curve.ScreenMetric;

			if (!m.Valid) return false;

			Size s = (PaintAgainstX) ? new Size(MinSelectDistance, 0) : new Size(0, MinSelectDistance);
			double t0 = m.GetXValue(pos - s, PaintPolarAsOrtho);
			double mx = m.GetYValue(pos - s, PaintPolarAsOrtho);
			double t1 = m.GetXValue(pos, PaintPolarAsOrtho);
			double my = m.GetYValue(pos, PaintPolarAsOrtho);
			double t2 = m.GetXValue(pos + s, PaintPolarAsOrtho);
			double py = m.GetYValue(pos + s, PaintPolarAsOrtho);

			if (PaintAgainstX)
			{
				Point p0 = m.GetLocation(t0, f(t0), PaintPolarAsOrtho);
				Point p1 = m.GetLocation(t1, f(t1), PaintPolarAsOrtho);
				Point p2 = m.GetLocation(t2, f(t2), PaintPolarAsOrtho);
				return Curve.GetSquaredDistance(pos, p0, p1, p2) < MinSelectDistance * MinSelectDistance;
			}
			else
			{
				// Painting against Y uses the probes' y values as the function argument.
				Point p0 = m.GetLocation(f(mx), mx, PaintPolarAsOrtho);
				Point p1 = m.GetLocation(f(my), my, PaintPolarAsOrtho);
				Point p2 = m.GetLocation(f(py), py, PaintPolarAsOrtho);
				return Curve.GetSquaredDistance(pos, p0, p1, p2) < MinSelectDistance * MinSelectDistance;
			}
		}

		internal virtual Boolean IsSelectedBackground(Point pos)
		{ return false; }

		internal virtual void StartEdit(MouseEventArgs e)
		{ EditMode = true; }
        
		internal virtual void MouseUpDown(MouseEventArgs e)
		{ }

		/// <summary>
		/// Positive infinity is larger than any finite distance.
		/// </summary>
		public virtual double SmallestDistance(TappedPositionEventArgs e)
		{
			return double.PositiveInfinity;
		}

		internal virtual Boolean Tap()
		{ return true; }

		#endregion

		#region Operations

		/// <summary>
		/// Raises a Range change only when visibility actually changes.
		/// </summary>
		private void SetVisible(Boolean value)
		{
			if (visible != value)
			{
				visible = value;
				OnChanged(ChangedEvent.Range);
			}
		}

		/// <summary>
		/// Does nothing at all while constantCurve is set. Otherwise it moves the three
		/// subscriptions from the old curve to the new one, recentres the label on the new curve's
		/// zoomed range and always simulates a Complete change; assigning null therefore ends in
		/// Dispose through Curve_Changed.
		/// </summary>
		private void SetCurve(Curve value)
		{
			if (!constantCurve)
			{
				if (curve != null)
				{
					curve.Changed -= Curve_Changed;
					curve.Disposed -= curve_Disposed;
					curve.ChannelCollectionChanged -= Curve_CollectionChanged;
				}
				curve = value;

				if (curve != null)
				{
					curve.Changed += Curve_Changed;
					curve.Disposed += curve_Disposed;
					curve.ChannelCollectionChanged += Curve_CollectionChanged;
					// Calculate label position
					labelPosition = new Point(Range.Relative(curve.XAxis.ZoomedRange, 0.5), Range.Relative(curve.YAxis.ZoomedRange, 0.5));
				}

				Curve_Changed(this, new ChangedEventArgs(ChangedEvent.Complete));
			}
		}

		private void curve_Disposed(object sender, EventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// Only Complete changes matter. A missing curve or axis disposes the evaluation; otherwise
		/// a live evaluation recalculates and the result of Calculate becomes its visibility.
		/// </summary>
		private void Curve_Changed(object sender, ChangedEventArgs e)
		{
			if (e.Changed == ChangedEvent.Complete)
			{
				if (Curve == null || Curve.XAxis == null || Curve.YAxis == null)
				{
					Dispose();
					return;
				}
				if (Alive)
					Visible = Calculate();
				OnChanged(ChangedEvent.Complete);
			}
		}

		/// <summary>
		/// Added or removed channels clear the diagram's selection, recalculate and repaint. A
		/// Reset disposes the evaluation unless the sender is a Channel that still holds values.
		/// Other actions are ignored.
		/// </summary>
		protected virtual void Curve_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
					Curves.Diagram.DeselectEvaluation();
					Visible = Calculate();
					Curves.Invalidate();
					break;

				case NotifyCollectionChangedAction.Reset:
					if (sender is Channel)
					{
						if (((Channel) sender).ValueCount == 0)
							Dispose();
					}
					else
						Dispose();
					break;
			}
		}

		protected void OnChanged(ChangedEvent changed)
		{
			OnChanged(this, new ChangedEventArgs(changed));
		}

		/// <summary>
		/// Notifications raised while disabled are dropped rather than queued; EnableUpdate can
		/// raise one summary change afterwards.
		/// </summary>
		private void OnChanged(Object sender, ChangedEventArgs e)
		{
			if (disabled == 0)
			{
				EventHandler<ChangedEventArgs> changed = Changed;
				if (changed != null)
					changed(sender, e);
			}
		}

		public void DisableUpdate()
		{ disabled++; }

		/// <summary>
		/// The counter never goes below zero. With nested calls, e.g. two DisableUpdate calls and
		/// then EnableUpdate(Complete), the count becomes 1 and that event is dropped; only the
		/// second EnableUpdate raises it.
		/// </summary>
		public void EnableUpdate(ChangedEvent changed)
		{
			if (disabled > 0) disabled--;
			if (changed != ChangedEvent.None) OnChanged(changed);
		}

		/// <summary>
		/// The default returns the current visibility, so a recalculation leaves the evaluation as
		/// it was.
		/// </summary>
		protected virtual Boolean Calculate()
		{
			return Visible;
		}

		/// <summary>
		/// Stores the label for this evaluation in the diagram's Labels: status text, screen anchor
		/// of labelPosition, and Aqua while Editing, otherwise Black.
		/// </summary>
		public virtual void SetLabelPosition()
		{
			Curves.Diagram.Labels[this] = Tuple.Create(GetStatusLine(), curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y), (Editing) ? Color.Aqua : Color.Black);
		}

		/// <summary>
		/// The label is always refreshed. The status line is written only when it is enabled and
		/// this is either the pending evaluation or the last evaluation in Curves.Evaluations that
		/// can calculate. E.g. with [A, B, C] where C cannot calculate, the backward walk skips C
		/// and gives B the status line.
		/// </summary>
		protected void DrawStatusLine()
		{
			SetLabelPosition();
			if (!DrawStatusLineEnabled) return;

			Boolean hit = Curves.PendingEvaluation == this;
			if (!hit)
			{
				for (int i = Curves.Evaluations.Count - 1; i >= 0; i--)
				{
					Evaluation eval = Curves.Evaluations[i];
					if (eval == this)
					{
						hit = CanCalculate;
						break;
					}
					else
						if (eval.CanCalculate)
						break;
				}
			}

			if (hit)
			{
				String line = GetStatusLine();
				if (line != null)
					Curves.StatusLine = line;
			}
		}

		/// <summary>
		/// A null result leaves Curves.StatusLine unchanged in DrawStatusLine.
		/// </summary>
		protected virtual String GetStatusLine()
		{
			return null;
		}

		/// <summary>
		/// Scans neighbouring pairs whose converted values rise around value and returns the nearer
		/// index, with ties going to i + 1. For values 1, 3, 6: 4 gives 1, and 4.5 (distances 1.5
		/// and 1.5) gives 2. Invalid or unbracketed values give -1.
		/// </summary>
		protected static Int32 FindIndexOf(Channel axis, ChannelValue value)
		{
			if (ChannelValue.Valid(value))
				for (int i = 0; i < axis.ValueCount - 1; i++)
				{
					ChannelValue x1 = axis[i];
					ChannelValue x2 = axis[i + 1];
					if (ChannelValue.Valid(x1, x2) && x1.ConvertedValue <= value.ConvertedValue && value.ConvertedValue <= x2.ConvertedValue)
					{
						return (Math.Abs(value.ConvertedValue - x1.ConvertedValue) < Math.Abs(value.ConvertedValue - x2.ConvertedValue)) ? i : i + 1;
					}
				}
			return -1;
		}

		#endregion

		#region Units

		/// <summary>
		/// Example: "m/s" times "s" collects zähler [m, s] and nenner [s]; cancelling leaves "m".
		/// </summary>
		public static String MulUnits(String unit1, String unit2)
		{
			List<String> zähler = new List<string>();
			List<String> nenner = new List<string>();

			ParseUnits(unit1, zähler, nenner);
			ParseUnits(unit2, zähler, nenner);
			return ConcatUnit(zähler, nenner);
		}

		/// <summary>
		/// Parsing the second unit with the lists swapped inverts it, e.g. "m" divided by "s^2"
		/// gives "m/s^2".
		/// </summary>
		public static String DivUnits(String unit1, String unit2)
		{
			List<String> zähler = new List<string>();
			List<String> nenner = new List<string>();

			ParseUnits(unit1, zähler, nenner);
			ParseUnits(unit2, nenner, zähler);
			return ConcatUnit(zähler, nenner);
		}

		/// <summary>
		/// The leading '*' puts the first factor into zähler. NextUnit always returns the empty
		/// string or a remainder that starts at an operator, so the loop ends.
		/// </summary>
		private static void ParseUnits(String unit, List<String> zähler, List<String> nenner)
		{
			unit = '*' + unit;
			while (unit.Length > 0)
			{
				switch (unit[0])
				{
					case '*':
						unit = NextUnit(unit.Substring(1), zähler);
						break;
					case '/':
						unit = NextUnit(unit.Substring(1), nenner);
						break;
				}
			}
		}

		/// <summary>
		/// Cuts at the nearest top-level '*' or '/' and drops empty factors and "1", e.g. "kg*m/s"
		/// adds "kg" and returns "*m/s".
		/// </summary>
		private static String NextUnit(String unit, List<String> units)
		{
			int index2 = IndexOfNextUnit(unit, '*');
			int index1 = IndexOfNextUnit(unit, '/');
			int index = (index1 < 0 && index2 < 0) ? unit.Length : (index1 >= 0 && (index1 < index2 || index2 < 0)) ? index1 : index2;
			String unit1 = unit.Substring(0, index);
			if (unit1 != string.Empty && unit1 != "1") units.Add(unit1);
			return unit.Substring(index);
		}

		/// <summary>
		/// Operators inside parentheses are skipped, e.g. in "(m/s)*kg" there is no top-level '/'
		/// (-1) and the '*' is found at 5.
		/// </summary>
		private static Int32 IndexOfNextUnit(String unit, Char opchar)
		{
			int klammer = 0;
			for (int i = 0; i < unit.Length; i++)
			{
				switch (unit[i])
				{
					case '(':
						klammer++;
						break;
					case ')':
						klammer--;
						break;
					default:
						if (unit[i] == opchar && klammer == 0) 
                        {
							return i;
						}
						break;
				}
			}
			return -1;
		}

		/// <summary>
		/// Squares are expanded, then each numerator factor cancels one matching denominator
		/// factor, because List.Remove removes a single occurrence. E.g. [m, s] over [s^2] becomes
		/// [m, s] over [s, s], then "m/s". A denominator with an empty numerator gets "1", as in
		/// "1/s", and every denominator factor gets its own '/'.
		/// </summary>
		private static String ConcatUnit(List<String> zähler, List<String> nenner)
		{
			ConvertSquaresToUnits(zähler);
			ConvertSquaresToUnits(nenner);

			for (int i = zähler.Count - 1; i >= 0; i--)
				if (nenner.Contains(zähler[i]))
				{
					nenner.Remove(zähler[i]);
					zähler.RemoveAt(i);
				}

			ConvertUnitsToSquares(zähler);
			ConvertUnitsToSquares(nenner);

			if (zähler.Count == 0 && nenner.Count != 0)
				zähler.Add("1");

			StringBuilder unit = new StringBuilder();
			foreach (String zahl in zähler)
			{
				if (unit.Length > 0) unit.Append('*');
				unit.Append(zahl);
			}
			foreach (String schlange in nenner)
			{
				unit.Append('/');
				unit.Append(schlange);
			}
			return unit.ToString();
		}

		/// <summary>
		/// Replaces "x^2" by two copies of x, stripping one pair of outer parentheses, e.g.
		/// "(m/s)^2" becomes "m/s", "m/s". Recursion restarts after each replacement; other
		/// exponents stay as written.
		/// </summary>
		private static void ConvertSquaresToUnits(List<String> units)
		{
			for (int i = 0; i < units.Count; i++)
				if (units[i].EndsWith("^2", StringComparison.OrdinalIgnoreCase))
				{
					String unit = units[i].Substring(0, units[i].Length - 2);
					if (unit.StartsWith("(", StringComparison.OrdinalIgnoreCase) && unit.EndsWith(")", StringComparison.OrdinalIgnoreCase)) unit = unit.Substring(1, unit.Length - 2);
					units[i] = unit;
					units.Insert(i + 1, unit);
					ConvertSquaresToUnits(units);
					return;
				}
		}

		/// <summary>
		/// Merges the first equal pair into "x^2" and restarts, e.g. [s, s, s] becomes [s^2, s].
		/// Compound factors without outer parentheses are wrapped first, as in "(m/s)^2".
		/// </summary>
		private static void ConvertUnitsToSquares(List<String> units)
		{
			for (int i = 0; i < units.Count; i++)
				for (int j = i + 1; j < units.Count; j++)
					if (units[i] == units[j])
					{
						String unit = units[i];
						if (!unit.StartsWith("(", StringComparison.OrdinalIgnoreCase) || !unit.EndsWith(")", StringComparison.OrdinalIgnoreCase))
							if (unit.Contains("*") || unit.Contains("/") || unit.Contains("^"))
								unit = '(' + unit + ')';
						units[i] = unit + "^2";
						units.RemoveAt(j);
						ConvertUnitsToSquares(units);
						return;
					}
		}
		#endregion

		/// <summary>
		/// Hit rectangle with edges included: its top-left is the label's screen anchor and its
		/// size comes from the diagram's measurement of the status text.
		/// </summary>
		public bool CoordinateIsInLabel(Point p)
		{
			var size = Curves.Diagram.LabelSize(GetStatusLine());
			var anchor = Curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y);
			var right = anchor.X + size.Width;
			var bottom = anchor.Y + size.Height;

			return (p.X >= anchor.X) && (p.X <= right) && (p.Y >= anchor.Y) && (p.Y <= bottom);
		}

		/// <summary>
		/// Anchor plus half the measured label size.
		/// </summary>
		protected Point GetLabelCenter()
		{
			Point anchor = Curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y);
			Size size = Curves.Diagram.LabelSize(GetStatusLine());

			return new Point(anchor.X + size.Width / 2, anchor.Y + size.Height / 2);
		}

		/// <summary>
		/// Display name of the concrete type followed by its current status line.
		/// </summary>
		public override string ToString()
		{
			return Evaluations.GetName(GetType()) + " " + GetStatusLine();
		}

        /// <summary>
        /// Empty by default; subclasses supply their own.
        /// </summary>
        public virtual String RangeInfo
        {
            get { return string.Empty; }
        }

        public String Name
        {
            get { return Evaluations.GetName(this.GetType()); }
        }

        public String StatusLine
        {
            get { return GetStatusLine(); }
        }

        public virtual String Results
        {
            get { return string.Empty; }
        }
	}
}
