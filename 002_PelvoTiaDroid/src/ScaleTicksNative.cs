using System;
using Android.Content;
using Android.Graphics;
using Android.Views;


namespace PelvoTia.Droid
{
    using Paint = Android.Graphics.Paint;

    /// <summary>
    /// The tick marks of a scale: a long tick at every large scale value, short ones between, and the axis
    /// line when ShowLine is set. Values map to pixels as in ScaleViewNative, so the ticks meet the labels.
    /// The ticks stand on the axis, which lies on the side away from the labels: at the top for Bottom, at
    /// the bottom for Top, left for Right and right for Left; vertical scales count upward.
    /// </summary>
    public class ScaleTicksNative : View
    {
        private ScaleParameters parameters = ScaleParameters.Default;
        private ScaleOrientation orientation;
        private bool showLine;
        private float strokeWidth = 2;
        private bool disableUpdate;
        private bool needUpdate;

        public ScaleTicksNative(Context context) : base(context)
        {
        }

        public ScaleParameters Parameters
        {
            get => parameters;
            set => Set(ref parameters, value);
        }

        public ScaleOrientation Orientation
        {
            get => orientation;
            set => Set(ref orientation, value);
        }

        public bool ShowLine
        {
            get => showLine;
            set => Set(ref showLine, value);
        }

        public float StrokeWidth
        {
            get => strokeWidth;
            set => Set(ref strokeWidth, value);
        }

        /// <summary>
        /// Native pixels per Forms unit, set by the renderer; ScaleViewNative reads it for its margins.
        /// </summary>
        public float ScalingFactor { get; set; } = 1;

        /// <summary>
        /// While disabled, changes are only noted; re-enabling redraws once if any came.
        /// </summary>
        public void DisableUpdate(bool disable = true)
        {
            disableUpdate = disable;
            if (!disable && needUpdate)
                Update();
        }

        private void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                Update();
            }
        }

        private void Update()
        {
            needUpdate = disableUpdate;
            if (!disableUpdate)
                Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            bool isHorizontal = orientation == ScaleOrientation.Bottom || orientation == ScaleOrientation.Top;
            int length = isHorizontal ? Width : Height, cross = isHorizontal ? Height : Width;
            if (length <= 0 || cross <= 0 || parameters.Max <= parameters.Min)
                return;

            var paint = new Paint { Color = Color.Black, StrokeWidth = strokeWidth, AntiAlias = true };
            paint.SetStyle(Paint.Style.Stroke);

            // The same mapping as ScaleViewNative.OnLayout.
            float factor = (length - strokeWidth) / (float)(parameters.Max - parameters.Min);
            float offset = strokeWidth / 2 - factor * (float)parameters.Min;
            // The axis: half a stroke in from the edge the ticks stand on.
            bool axisAtEnd = orientation == ScaleOrientation.Top || orientation == ScaleOrientation.Left;
            float axis = axisAtEnd ? cross - strokeWidth / 2 : strokeWidth / 2;

            if (showLine)
                Line(canvas, paint, isHorizontal, (float)parameters.Min * factor + offset, (float)parameters.Max * factor + offset, axis, axis);

            // Small ticks split a large step into 4 parts when it is 2·10^n, else into 5.
            double step = parameters.LargeScale;
            if (!(step > 0))
                return;
            double mantissa = step / Math.Pow(10, Math.Floor(Math.Log10(step)));
            int parts = Math.Abs(mantissa - 2) < 1e-6 ? 4 : 5;
            double small = step / parts;
            double first = parameters.LowestLargeScale - Math.Floor((parameters.LowestLargeScale - parameters.Min) / small + 1e-6) * small;
            int count = Math.Min((int)Math.Floor((parameters.Max - first) / small + 1e-6) + 1, 100 * parts);
            for (int i = 0; i < count; i++)
            {
                double value = first + i * small;
                bool large = Math.Abs((value - parameters.LowestLargeScale) / step - Math.Round((value - parameters.LowestLargeScale) / step)) < 1e-6;
                float tick = large ? cross : cross / 2f;
                float pos = (float)value * factor + offset;
                Line(canvas, paint, isHorizontal, pos, pos, axis, axisAtEnd ? cross - tick : tick);
            }
        }

        /// <summary>
        /// A line from (along1, across1) to (along2, across2); vertical scales count from the bottom.
        /// </summary>
        private void Line(Canvas canvas, Paint paint, bool isHorizontal, float along1, float along2, float across1, float across2)
        {
            if (isHorizontal)
                canvas.DrawLine(along1, across1, along2, across2, paint);
            else
                canvas.DrawLine(across1, Height - along1, across2, Height - along2, paint);
        }
    }
}
