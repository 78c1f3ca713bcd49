/*
 * Ties an evaluation to one sample of a curve, held as an index into the curve's X and Y channels.
 * The index is read from and written to the "i" XML attribute. It is set by hover hit-testing,
 * moved by panning, and clamped when samples are removed, and most changes are followed by
 * Calculate to refresh the result and visibility. A pan either slides the point along the curve or
 * moves its label, and that choice is made once when the gesture starts. SetRange(index, index)
 * marks the current sample on the curve.
 */
using System;
using System.Linq;
using System.Xml;
using Xamarin.Forms;
using System.Collections.Specialized;

namespace PelvoTia.Evaluations
{
    public abstract class PointEvaluation : Evaluation
    {
        private int index;
        /// <summary>
        /// Set at pan start: true when the pan began outside the label and so moves the point,
        /// false when it moves the label.
        /// </summary>
        private bool? firstOrLast;
        private Point selection1;
        private Point selection3;
        public int Index
        {
            get { return index; }
            // Recalculates only when the value actually changes, so assigning the same index is a
            // no-op.
            set
            {
                if (index != value)
                {
                    index = value;
                    Calculate();
                }
            }
        }
        protected PointEvaluation(string xmlName, Curves curves, bool pending)
            : base(xmlName, curves, pending)
        {
            // -1 means no sample chosen yet; Drag treats it as 0 when a pan starts.
            index = -1;
        }
        protected PointEvaluation(string xmlName, Curve curve, int index)
            : base(xmlName, curve)
        {
            this.index = index;
            Visible = Calculate();
        }
        protected PointEvaluation(XmlReader xml, Curves curves)
            : base(xml, curves)
        {
            this.index = XmlConvert.ToInt32(xml.GetAttribute("i"));
        }
        protected override void Write(XmlWriter xml)
        {
            base.Write(xml);
            xml.WriteAttributeString("i", XmlConvert.ToString(this.index));
        }
        #region internals
        public void ChangeXIndex(Channel newAxis)
        {
            // Keeps the same X value on the new axis; if it is not found, the old index stays.
            var i = Evaluation.FindIndexOf(newAxis, XAxis[index]);
            if (i >= 0) index = i;
        }
        internal override void MouseMove(MouseEventArgs e)
        {
            CurveClickEventArgs clickEvData = Curves.GetCurveClickEventArgs(e.Location, DistanceMethod);
            // Hover away from every curve leaves the evaluation unchanged.
            if (clickEvData == null || clickEvData.Curve == null) return;
            Curve = clickEvData.Curve;
            this.index = clickEvData.Index;
            Visible = Calculate();
        }
        internal override void Drag(PannedEventArgs e)
        {
            if (!(Curve is null))
            {
                if (e.StatusType == GestureStatus.Started)
                {
                    // Clamps -1 or a stale index to 0 before it is used to read the channels.
                    index = index < Curve.ValueCount && index != -1 ? index : 0;
                    ChannelValue x = XAxis[index], y = YAxis[index];
                    this.selection1 = Curve.ScreenMetric.GetLocation(x.ConvertedValue, y.ConvertedValue);
                    // Start positions in screen space; later pan events add the cumulative offset
                    // e.Total to them.
                    selection3 = Curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y);
                    firstOrLast = !CoordinateIsInLabel(e.Origin);
                }
                else
                {
                    var isPntEvalSelection = firstOrLast ?? false;
                    if (isPntEvalSelection)
                    {
                        double distance = Double.PositiveInfinity;
                        // Snaps to the sample nearest the dragged X position, ignoring Y.
                        index = Curve.MinimizeDistance(selection1 + e.Total, DistanceMethod.XOnly, ref distance);
                    }
                    else
                    {
                        // Screen position is converted back to data coordinates, because
                        // labelPosition is stored in those.
                        labelPosition = new Point(Curve.ScreenMetric.GetXValue(selection3 + e.Total), Curve.ScreenMetric.GetYValue(selection3 + e.Total));
                        Curves.Invalidate();
                    }
                    Visible = Calculate();
                    Curve.SetRange(index, index);
                }
            }
        }
        public override double SmallestDistance(TappedPositionEventArgs e)
        {
            ChannelValue x = XAxis[index], y = YAxis[index];
            this.selection1 = Curve.ScreenMetric.GetLocation(x.ConvertedValue, y.ConvertedValue);
            selection3 = Curve.ScreenMetric.GetLocation(labelPosition.X, labelPosition.Y);
            // The hit distance is the smaller of the horizontal gap to the point and the
            // straight-line gap to the label centre.
            return Math.Min(Math.Abs(e.OriginX - selection1.X), Math.Sqrt(Curve.GetSquaredDistance(e.Origin, this.GetLabelCenter())));
        }
        protected override void Curve_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove && this.Index >= this.Curve.ValueCount)
            {
                // Goes through the property so Calculate runs; for example, with 10 samples at
                // index 9, one removal gives ValueCount 9 and index 8.
                Index = this.Curve.ValueCount - 1;
            }
            base.Curve_CollectionChanged(sender, e);
        }
        internal override void Init(Curve curve)
        {
            this.Curve = curve;
            // Starts on the middle sample, for example index 3 of 7.
            this.index = curve.ValueCount / 2;
            this.Curve.SetRange(index, index);
            this.Visible = Calculate();
            StartPendingEvaluation();
        }
        internal override void ShowSelection()
        {
            Curve.SetRange(index, index);
            Visible = Calculate();
        }
        #endregion
    }
}
