using System;
using System.Xml;
using Xamarin.Forms;

namespace PelvoTia.Evaluations
{
  /// <summary>
  /// Eine Berechnung, die einen bestimmten, von der Schülerin oder dem Schüler 
  /// aus der Kurve ausgewählten Ausschnitt betrifft.
  /// </summary>
  public abstract class RangeEvaluation : Evaluation
  {
    /// <summary>
    /// -1 marks an evaluation with no selection yet; Int32.MaxValue stands for "the last data
    /// point", so a selection reaching the end follows the curve as it grows.
    /// </summary>
    private int firstIndex;
    private int lastIndex;
    private bool reverse; // False, wenn firstIndex fix und lastIndex verschiebbar ist, sonst umgekehrt.
    private bool? firstOrLast;
    private Point selection1;
    private Point selection2;
    private Point selection3; // selection3 ist die linke obere Ecke der Box, in der der Messwert angezeigt wird.

    /// <summary>
    /// Ist lastIndex fest und firstIndex verschiebbar?
    /// </summary>
    protected bool Reverse { get { return reverse; } set { reverse = value; } }

    /// <summary>
    /// Der Index der Kurve des ersten Datenpunktes des ausgewählten Ausschnitts.
    /// </summary>
    public int FirstIndex { get { return GetIndex(firstIndex); } protected set { firstIndex = SetIndex(value); } }

    /// <summary>
    /// Der Index der Kurve des letzten Datenpunktes des ausgewählten Ausschnitts.
    /// </summary>
    public int LastIndex { get { return GetIndex(lastIndex); } protected set { lastIndex = SetIndex(value); } }

    /// <summary>
    /// Der kleinere der Werte FirstIndex und LastIndex.
    /// </summary>
    public int MinIndex { get { return Math.Min(FirstIndex, LastIndex); } }

    /// <summary>
    /// Der größere der Werte FirstIndex und LastIndex.
    /// </summary>
    public int MaxIndex { get { return Math.Max(FirstIndex, LastIndex); } }

    /// <summary>
    /// Erzeugt einen leeren RangeEvaluation.
    /// </summary>
    protected RangeEvaluation(string xmlName, Curves curves, bool pending)
      : base(xmlName, curves, pending)
    {
      // -1 in both indexes means nothing is selected; MouseUpDown then takes the first tap as the
      // start point, and Calculate returns false.
      firstIndex = lastIndex = -1;
    }

    /// <summary>
    /// Erzeugt eine RangeEvaluation für den Kurventeil von firstIndex bis lastIndex.
    /// </summary>
    /// <param name="xmlName"></param>
    /// <param name="curve"></param>
    /// <param name="firstIndex"></param>
    /// <param name="lastIndex"></param>
    protected RangeEvaluation(string xmlName, Curve curve, int firstIndex, int lastIndex)
      : base(xmlName, curve)
    {
      this.firstIndex = firstIndex;
      this.lastIndex = lastIndex;

      // Calculate runs in the constructor, so subclass fields it reads must not depend on the
      // subclass constructor body.
      Visible = Calculate();
    }

    /// <summary>
    /// Erzeugt einen RangeEvaluation, der noch der Auswahl des ersten Punktes 
    /// bedarf.
    /// </summary>
    /// <param name="xmlName"></param>
    /// <param name="curve"></param>
    protected RangeEvaluation(string xmlName, Curve curve)
      : base(xmlName, curve)
    {
      // Not alive until the student picks the first point; the range starts as the whole curve,
      // with Int32.MaxValue meaning the last point.
      Alive = false;

      firstIndex = 0;
      lastIndex = Int32.MaxValue;
    }

    /// <summary>
    /// Erzeugt einen RangeEvaluation, der im Kurvenmenü aussehen soll wie der 
    /// in der XML-Datei beschriebene, der aber nicht wirklich erzeugt wird.
    /// </summary>
    /// <param name="xml"></param>
    protected RangeEvaluation(XmlReader xml, Curves curves)
      : base(xml, curves)
    {
      // The setters are used here so that a stored index equal to the last point is turned back
      // into Int32.MaxValue.
      FirstIndex = XmlConvert.ToInt32(xml.GetAttribute("i0"));
      LastIndex = XmlConvert.ToInt32(xml.GetAttribute("i1"));
    }

    /// <summary>
    /// Speichert in der XML-Datei.
    /// </summary>
    /// <param name="xml"></param>
    protected override void Write(XmlWriter xml)
    {
      base.Write(xml);
      // The getters are written, so Int32.MaxValue is stored as a concrete index when both axes
      // exist.
      xml.WriteAttributeString("i0", XmlConvert.ToString(FirstIndex));
      xml.WriteAttributeString("i1", XmlConvert.ToString(LastIndex));
    }

    /// <summary>
    /// Erlaubt die Eingabe von Int32.MaxValue für den letzten Datenpunkt.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    private int GetIndex(int index)
    {
      // Int32.MaxValue is resolved against the shorter axis; for 50 x values and 48 y values it
      // gives 47.
      return (index == Int32.MaxValue && XAxis != null && YAxis != null) ?
        Math.Min(XAxis.ValueCount, YAxis.ValueCount) - 1 : index;
    }

    /// <summary>
    /// Erlaubt die Eingabe von Int32.MaxValue für den letzten Datenpunkt.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    private int SetIndex(int index)
    {
      // Storing the last valid index as Int32.MaxValue keeps the selection pinned to the end when
      // more values arrive later.
      return (XAxis != null && YAxis != null &&
        Math.Min(XAxis.ValueCount, YAxis.ValueCount) - 1 == index) ?
          Int32.MaxValue : index;
    }

    /// <summary>
    /// Ändert die Indexe der Anfangs- und Endpunkte entsprechend dem Vorkommen 
    /// der darin vorkommenden Datenpunkte in der neuen X-Achse.
    /// </summary>
    /// <param name="newAxis"></param>
    public void ChangeXIndexes(Channel newAxis)
    {
      // Both lookups use the old axis, so they must run before either index is overwritten; an
      // index not found in the new axis stays unchanged.
      int i = Evaluation.FindIndexOf(newAxis, XAxis[FirstIndex]);
      int j = Evaluation.FindIndexOf(newAxis, XAxis[LastIndex]);
      if (i >= 0)
        FirstIndex = i;
      if (j >= 0)
        LastIndex = j;
    }

    internal override void StartEdit(MouseEventArgs e)
    {
      base.StartEdit(e);

      // Indexes beyond the shorter axis are clamped, for example after values were removed.
      int n = Math.Min(XAxis.ValueCount, YAxis.ValueCount);
      int i = FirstIndex < n ? FirstIndex : n - 1;
      int j = LastIndex < n ? LastIndex : n - 1;
      ChannelValue cvX1 = XAxis[i];
      ChannelValue cvX2 = XAxis[j];
      ChannelValue cvY1 = YAxis[i];
      ChannelValue cvY2 = YAxis[j];

      if (ChannelValue.Valid(cvX1, cvY1) && ChannelValue.Valid(cvX2, cvY2))
      {
        // e.Location entfernt sich von welchem der beiden Punkte weniger?
        Point p1 = Curve.ScreenMetric.GetLocation(cvX1.ConvertedValue, cvY1.ConvertedValue);
        Point p2 = Curve.ScreenMetric.GetLocation(cvX2.ConvertedValue, cvY2.ConvertedValue);

        // Reverse is true when the press is nearer the first point, so that point moves and the
        // last point stays fixed.
        Reverse = Curve.GetSquaredDistance(e.Location, p1) < Curve.GetSquaredDistance(e.Location, p2);
      }
      else
      {
        // e.Location entfernt sich von welchem der beiden Punkte weniger senkrecht zur Verbindungsgerade ihrer Koordinaten?
        double d = double.PositiveInfinity;
        // Without valid screen points, the press is mapped to the nearest curve index instead, and
        // the index distance decides.
        int ii = Curve.MinimizeDistance(e.Location, DistanceMethod.Normal2D, ref d);
        Reverse =  Math.Abs(ii - i) < Math.Abs(ii - j);
      }
    }

    internal override void MouseMove(MouseEventArgs e)
    {
      if (Curve != null)
      {
        CurveClickEventArgs ea = Curve.GetCurveClickEventArgs(e.Location, DistanceMethod);
        // Before the first point is set there is nothing to drag.
        if (FirstIndex >= 0)
        {
          if (reverse)
            FirstIndex = ea.Index;
          else
            LastIndex = ea.Index;
          // SetRange is called before Calculate so the highlighted range and the result match.
          Curve.SetRange(MinIndex, MaxIndex);
          Visible = Calculate();
        }
      }
    }

    internal override void MouseUpDown(MouseEventArgs e)
    {
      CurveClickEventArgs ea = Curves.GetCurveClickEventArgs(e.Location, DistanceMethod);
      if (ea == null || ea.Curve == null) return;
      // The first tap chooses both the curve and a one-point range; later taps reach the base only
      // once the range is not empty.
      if (FirstIndex < 0)
      {
        Curve = ea.Curve;
        FirstIndex = LastIndex = ea.Index;
        Curve.SetRange(MinIndex, MaxIndex);
      }
      else if (FirstIndex != LastIndex)
        base.MouseUpDown(e);
    }

    internal override void Drag(PannedEventArgs e)
    {
      if (Curve != null && XAxis.ValueCount > 0 && YAxis.ValueCount > 0)
      {
        if (e.StatusType == GestureStatus.Started)
        {
          // Reset indexes that are out of range or unset before they are used to read axis values.
          FirstIndex = (FirstIndex < Curve.ValueCount && FirstIndex != -1) ? FirstIndex : 0;
          LastIndex = (LastIndex < Curve.ValueCount && LastIndex != -1) ? LastIndex : Curve.ValueCount - 1;
          ChannelValue cvX1 = XAxis[FirstIndex];
          ChannelValue cvX2 = XAxis[LastIndex];
          ChannelValue cvY1 = YAxis[FirstIndex];
          ChannelValue cvY2 = YAxis[LastIndex];
          selection1 = Curve.ScreenMetric.GetLocation(cvX1.ConvertedValue, cvY1.ConvertedValue);
          selection2 = Curve.ScreenMetric.GetLocation(cvX2.ConvertedValue, cvY2.ConvertedValue);
          selection3 = Curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y);

          // Only the horizontal distance decides which marker is taken; a press inside the label
          // takes the label instead (null).
          firstOrLast = Math.Abs(e.OriginX - selection1.X) < Math.Abs(e.OriginX - selection2.X);
          firstOrLast = CoordinateIsInLabel(e.Origin) ? null : firstOrLast;
        }
        else if (e.StatusType == GestureStatus.Completed)
        {
          // On completion the label's screen corner moves by the total pan, ready for the next
          // gesture.
          selection3 += e.Total;
        }
        else
        {
          double d = double.PositiveInfinity;

          // Marker positions are measured from where the gesture started plus the total offset,
          // not step by step, so errors don't add up.
          if (firstOrLast == true)
            FirstIndex = Curve.MinimizeDistance(selection1 + e.Total, DistanceMethod.XOnly, ref d);
          else if (firstOrLast == false)
            LastIndex = Curve.MinimizeDistance(selection2 + e.Total, DistanceMethod.XOnly, ref d);
          else
          {
            // The label position is stored in data coordinates, so it stays with the curve when
            // the view is scaled.
            labelPosition = new Point(Curve.ScreenMetric.GetXValue(selection3 + e.Total), Curve.ScreenMetric.GetYValue(selection3 + e.Total));
            Curves.Invalidate();
          }

          Visible = Calculate();
          Curve.SetRange(MinIndex, MaxIndex);

        }
      }
    }

    public override double SmallestDistance(TappedPositionEventArgs e)
    {
      ChannelValue cvX1 = XAxis[FirstIndex];
      ChannelValue cvX2 = XAxis[LastIndex];
      ChannelValue cvY1 = YAxis[FirstIndex];
      ChannelValue cvY2 = YAxis[LastIndex];
      selection1 = Curve.ScreenMetric.GetLocation(cvX1.ConvertedValue, cvY1.ConvertedValue);
      selection2 = Curve.ScreenMetric.GetLocation(cvX2.ConvertedValue, cvY2.ConvertedValue);
      selection3 = Curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y);

      // Markers count only by horizontal distance and the label by Euclidean distance to its
      // centre.
      return Math.Min(
        Math.Min(Math.Abs(e.OriginX - selection1.X), Math.Abs(e.OriginX - selection2.X)),
        Math.Sqrt(Curve.GetSquaredDistance(e.Origin, GetLabelCenter())));
    }

    public override void SetLabelPosition()
    {
      base.SetLabelPosition();
    }

    internal override void Init(Curve curve)
    {
      Curve = curve;
      FirstIndex = 0;
      // Leading and trailing invalid points are skipped; a curve with no valid point leaves no
      // selection.
      int n = Math.Min(XAxis.ValueCount, YAxis.ValueCount);
      while (FirstIndex < n && !ChannelValue.Valid(XAxis[FirstIndex], YAxis[FirstIndex]))
        FirstIndex++;
      LastIndex = curve.ValueCount - 1;
      while (LastIndex >= FirstIndex && !ChannelValue.Valid(XAxis[LastIndex], YAxis[LastIndex]))
        LastIndex--;
      if (FirstIndex >= n)
        firstIndex = lastIndex = -1;
      Curve.SetRange(MinIndex, MaxIndex);
      Visible = Calculate();
      StartPendingEvaluation();
    }

    internal override void ShowSelection()
    {
      Curve.SetRange(MinIndex, MaxIndex);
      Visible = Calculate();
    }

    public override string RangeInfo
    {
      get
      {
        ChannelValue cvX1 = XAxis[MinIndex];
        ChannelValue cvX2 = XAxis[MaxIndex];
        // Min and max index are ordered by index; the values are ordered again here, because x may
        // decrease with index.
        return (cvX1.ConvertedValue > cvX2.ConvertedValue ? cvX2 :
          cvX1) + " " + XAxis.Unit + " ≤ $" + XAxis.Symbol + "$ ≤ " +
          (cvX1.ConvertedValue > cvX2.ConvertedValue ? cvX1 :
          cvX2) + " " + XAxis.Unit;
      }
    }

    // Methoden für das Löschen oder Verändern von (Teilen der) Kurven, welche die Berechnung betreffen
    protected override void Curve_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // After removal, a range whose start lies at or beyond the new end shrinks to the last point,
      // and a range end beyond the new end moves to the last point, before the base reacts.
      if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove &&
        MinIndex >= Curve.ValueCount - 1)
        FirstIndex = LastIndex = Curve.ValueCount - 1;
      else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove &&
        MaxIndex >= Curve.ValueCount)
      {
        if (FirstIndex >= Curve.ValueCount)
          FirstIndex = Curve.ValueCount - 1;
        else
          LastIndex = Curve.ValueCount - 1;
      }
      base.Curve_CollectionChanged(sender, e);
    }
  }
}
