using System;

namespace PelvoTia
{
    /// <summary>
    /// The curve and the index of its data point nearest to a tap; Curve is null and Index -1
    /// when no curve was hit.
    /// </summary>
    public class CurveClickEventArgs : EventArgs
    {
        public CurveClickEventArgs(Curve curve, int index)
        {
            Curve = curve;
            Index = index;
        }

        public Curve Curve { get; private set; }
        public int Index { get; private set; }
    }
}
