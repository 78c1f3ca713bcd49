using System;

namespace PelvoTia
{
    /// <summary>
    /// Where the labelled (large) ticks of a scale lie: the shown range Min..Max, the step
    /// LargeScale between two large ticks, the first large tick LowestLargeScale at or above Min
    /// and their number LargeTicks. Immutable, so a changed scale is a new object.
    /// </summary>
    public class ScaleParameters
    {
        public static readonly ScaleParameters Default = new ScaleParameters(0, 1, 0.2);

        /// <summary>
        /// An empty, reversed or infinite range, or a step that is not positive, gives no ticks.
        /// </summary>
        public ScaleParameters(double min, double max, double largeScale)
        {
            Min = min;
            Max = max;
            LargeScale = largeScale;
            if (largeScale > 0 && max > min && !double.IsInfinity(max - min))
            {
                // The small tolerance keeps a tick that lies on Min or Max through rounding, e.g.
                // 0.3 / 0.1 = 2.9999999999999996.
                LowestLargeScale = Math.Ceiling(min / largeScale - 1e-6) * largeScale;
                LargeTicks = (int)Math.Floor((max - LowestLargeScale) / largeScale + 1e-6) + 1;
            }
        }

        public double Min { get; private set; }
        public double Max { get; private set; }
        public double LargeScale { get; private set; }
        public double LowestLargeScale { get; private set; }
        public int LargeTicks { get; private set; }
    }
}
