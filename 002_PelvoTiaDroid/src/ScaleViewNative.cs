/*
 * A native Android view group that draws a labelled scale. Child 0 is a ScaleTicksNative for the
 * ticks and axis, child 1 is a label for the unit symbol, and every child from index 2 on is a
 * value TextView. Setters store a value and forward it to the tick view, call MakeText to rebuild
 * the labels, or both. DisableUpdate lets a caller batch several setters into one rebuild.
 * OnMeasure measures the labels, and OnLayout splits the area between the ticks and a text band
 * and places each label at its scale value, handing the last slot to the unit label when one is
 * set.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;


namespace PelvoTia.Droid
{
    public sealed class ScaleViewNative : ViewGroup
    {
        private float fontSize = 20f;
        /// <summary>
        /// While true, MakeText only records in needUpdate that a rebuild is owed.
        /// </summary>
        private bool disableUpdate;
        private bool needUpdate;
        /// <summary>
        /// Index of the first value label; the two fixed children added in the constructor occupy
        /// indices 0 and 1.
        /// </summary>
        private readonly int startIndex;
        private bool mirror;
        private ScaleOrientation orientation;
        private ScaleParameters parameters = ScaleParameters.Default;
        private ScaleTicksNative scaleTicks;
        private double scaleToTextRatio = 0.5;
        private bool showAxis;
        private Func<double, string> stringFormatter;
        private float strokeWidth = 2;
        private FormattedLabelNative symbolUnitText;
        private string symbolUnit = string.Empty;
        /// <summary>
        /// Maps each value label to the scale value it shows; OnLayout reads it to position the
        /// label along the main axis.
        /// </summary>
        private Dictionary<View, float> textViews = new Dictionary<View, float>();

        public ScaleViewNative(Context context) : base(context)
        {
            scaleTicks = new ScaleTicksNative(context);
            symbolUnitText = new FormattedLabelNative(context);
            // The add order fixes the child indices: ticks first at 0, unit label second at 1.
            AddView(scaleTicks);
            AddView(symbolUnitText);
            startIndex = 2;
        }

        public float FontSize
        {
            get => fontSize;
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    MakeText();
                }
            }
        }

        public ScaleParameters Parameters
        {
            get => parameters;

            set
            {
                if (parameters != value)
                {
                    parameters = value;
                    scaleTicks.Parameters = parameters;
                    MakeText();
                }
            }
        }

        public bool Mirror
        {
            get => mirror;

            set
            {
                if (mirror != value)
                {
                    mirror = value;
                    SetScaleTicksOrientation();
                }
            }
        }

        public ScaleOrientation Orientation
        {
            get => orientation;
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                    SetScaleTicksOrientation();
                    MakeText();
                }
            }
        }

        public double ScaleToTextRatio
        {
            get => scaleToTextRatio;
            set
            {
                if (scaleToTextRatio != value)
                {
                    scaleToTextRatio = value;
                    MakeText();
                }
            }
        }

        public bool ShowAxis
        {
            // No change check and no label rebuild: only the tick view's axis line is switched.
            get => showAxis;

            set
            {
                showAxis = value;
                scaleTicks.ShowLine = value;
            }
        }

        public Func<double, string> StringFormatter
        {
            get => stringFormatter;
            // Always rebuilds the labels, even when the same delegate is assigned again.
            set
            {
                stringFormatter = value;
                MakeText();
            }
        }

        public float StrokeWidth
        {
            get => strokeWidth;
            set
            {
                if (strokeWidth != value)
                {
                    strokeWidth = value;
                    scaleTicks.StrokeWidth = value;
                    MakeText();
                }
            }
        }

        public string SymbolUnit
        {
            get => symbolUnit;
            set
            {
                if (symbolUnit != value)
                {
                    symbolUnit = value;
                    MakeText();
                }
            }
        }

        internal float ScalingFactor
        {
            get => scaleTicks.ScalingFactor;
            set => scaleTicks.ScalingFactor = value;
        }


        /// <summary>
        /// First splits the area between ticks and text, then positions every value label. Children
        /// only get a layout once the view has a positive size.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var w = r - l;
            var h = b - t;

            if (w > 0 && h > 0)
            {
                switch (orientation)
                {
                    case ScaleOrientation.Bottom:
                        // ScaleToTextRatio is the share taken by text. With h = 100 and ratio 0.5,
                        // Bottom puts the ticks in rows 0 to 50 and leaves rows 50 to 100 for
                        // labels. Top puts the ticks in the lower half instead.
                        scaleTicks.Layout(0, 0, w, (int) (h * (1 - scaleToTextRatio)));
                        break;
                    case ScaleOrientation.Top:
                        scaleTicks.Layout(0, (int) (h * scaleToTextRatio), w, h);
                        break;
                    case ScaleOrientation.Left:
                        scaleTicks.Layout((int) (w * scaleToTextRatio), 0, w, h);
                        break;
                    case ScaleOrientation.Right:
                        scaleTicks.Layout(0, 0, (int) (w * (1 - scaleToTextRatio)), h);
                        break;
                }
            }


            // Horizontal scales place labels along the width, and vertical ones along the height.
            var isHorizontal = Orientation == ScaleOrientation.Bottom || Orientation == ScaleOrientation.Top;

            var mainLengthPix = isHorizontal ? w : h;

            if (mainLengthPix > 0) // if the layout manager didn't get the size, yet, skip this
            {
                // Maps scale values to pixels with half a stroke of margin at each end. With 1002
                // px, stroke 2, Min 0 and Max 100, the factor is 10 and the offset is 1, so value
                // 50 lands at 501.
                var mainScalingFactor = (mainLengthPix - strokeWidth) / (float) (parameters.Max - parameters.Min);
                var offsetMainPix = strokeWidth / 2 - mainScalingFactor * (float) parameters.Min;

                for (var i = startIndex; i < ChildCount; i++)
                {
                    var child = GetChildAt(i) as TextView;

                    // Visibility is reset on every pass, so a label hidden in an earlier layout
                    // comes back once it fits again.
                    child.Visibility = ViewStates.Visible;

                    var textPos = textViews[child] * mainScalingFactor + offsetMainPix;
                    var childSize = isHorizontal ? child.MeasuredWidth : child.MeasuredHeight;


                    // A label that would stick out past the start is pinned to a small margin of
                    // 0.2 × font size × scaling factor.
                    if (textPos - childSize / 2 <= 0)
                    {
                        textPos = FontSize * 0.2f * ScalingFactor;
                    }
                    else if (textPos + childSize / 2 >= mainLengthPix)
                    {
                        // At the far end, the unit symbol takes the last label's slot when one is
                        // set. The label is hidden and the unit label is placed flush against the
                        // end margin instead.
                        if (symbolUnit != string.Empty)
                        {
                            child.Visibility = ViewStates.Gone;
                            child = symbolUnitText;
                            childSize = isHorizontal ? child.MeasuredWidth : child.MeasuredHeight;
                        }

                        textPos = mainLengthPix - childSize - FontSize * 0.2f * ScalingFactor;
                    }
                    else if (textPos + childSize + childSize / 2 >= mainLengthPix && symbolUnit != string.Empty)
                    {
                        child.Visibility = ViewStates.Gone;
                        child = symbolUnitText;
                        childSize = isHorizontal ? child.MeasuredWidth : child.MeasuredHeight;
                        textPos = mainLengthPix - childSize - FontSize * 0.2f * ScalingFactor;
                    }
                    else
                    {
                        // Normal case: the label is centred on its value position.
                        textPos -= (int) (childSize / 2.0);
                    }

                    if (isHorizontal)
                    {
                        // Centres the label across the text band; for Bottom the band lies after the
                        // tick part.
                        var cl = (int) ((h * scaleToTextRatio - child.MeasuredHeight) / 2.0);
                        if (orientation == ScaleOrientation.Bottom)
                            cl += (int) (h * (1 - scaleToTextRatio));

                        child.Layout((int) textPos, cl, (int) textPos + child.MeasuredWidth,
                            cl + child.MeasuredHeight);
                    }
                    else
                    {
                        // Vertical scales count from the bottom: cr flips textPos so larger values
                        // sit higher. For Right, the label column sits after the tick column.
                        var ct = (int) ((w * scaleToTextRatio - child.MeasuredWidth) / 2.0);
                        var cr = (int) (h - textPos - child.MeasuredHeight);
                        if (orientation == ScaleOrientation.Right)
                            ct += (int) (w * (1 - scaleToTextRatio));

                        child.Layout(ct, cr, ct + child.MeasuredWidth, cr + child.MeasuredHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Only the labels and the unit label are measured, so their MeasuredWidth and
        /// MeasuredHeight are ready for OnLayout. The tick view at index 0 is not measured here.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChild(symbolUnitText, widthMeasureSpec, heightMeasureSpec);

            for (var i = startIndex; i < ChildCount; i++)
                MeasureChild(GetChildAt(i), widthMeasureSpec, heightMeasureSpec);

            SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>
        /// Calling DisableUpdate(false) after a batch of setters runs one MakeText, but only if any
        /// setter requested one.
        /// </summary>
        public void DisableUpdate(bool disable = true)
        {
            disableUpdate = disable;

            if (!disable && needUpdate)
                MakeText();
        }

        /// <summary>
        /// Rebuilds the value labels in place. Existing TextViews from startIndex on are reused,
        /// missing ones are added, and surplus ones are removed. Text, size and mapped value are
        /// set on each label.
        /// </summary>
        private void MakeText()
        {
            if (disableUpdate)
            {
                needUpdate = true;
                return;
            }

            needUpdate = false;
            var childIndexNextTextView = startIndex;

            // At most 100 labels are built. Each value is LowestLargeScale + i × LargeScale; for
            // example 0 and 10 with five large ticks gives 0, 10, 20, 30 and 40.
            for (var i = 0; i < parameters.LargeTicks && i < 100; i++)
            {
                var scaleValue = (float) (parameters.LowestLargeScale + parameters.LargeScale * i);
                TextView childTextView;
                if (ChildCount > childIndexNextTextView)
                {
                    childTextView = GetChildAt(childIndexNextTextView) as TextView;
                }
                else
                {
                    childTextView = new TextView(Context);
                    AddView(childTextView);
                    textViews.Add(childTextView, scaleValue);
                }

                childIndexNextTextView++;
                childTextView.TextSize = FontSize;
                // Reused labels need their value refreshed too; for new labels this overwrites the
                // value Add just stored.
                textViews[childTextView] = scaleValue;

                if (stringFormatter != null)
                    childTextView.Text = stringFormatter(scaleValue);
                else
                    childTextView.Text = scaleValue.ToString();
            }

            // Surplus labels are dropped from the map before the views are removed, while their
            // indices still point at them.
            for (var i = childIndexNextTextView;
                i < ChildCount;
                i++) // remove unnecessary labels that are still stored in the list - might be to expensive
                textViews.Remove(GetChildAt(i));

            RemoveViews(childIndexNextTextView, ChildCount - childIndexNextTextView);

            symbolUnitText.TextSize = FontSize;
            symbolUnitText.FormattedText = symbolUnit;

            // Invalidate is called after the rebuild so the view redraws with the new labels.
            Invalidate();
        }

        /// <summary>
        /// With Mirror set, the ticks face the opposite side from the labels, e.g. Bottom becomes
        /// Top and Left becomes Right.
        /// </summary>
        private void SetScaleTicksOrientation()
        {
            if (!mirror)
            {
                scaleTicks.Orientation = orientation;
            }
            else
            {
                switch (orientation)
                {
                    case ScaleOrientation.Bottom:
                        scaleTicks.Orientation = ScaleOrientation.Top;
                        break;
                    case ScaleOrientation.Top:
                        scaleTicks.Orientation = ScaleOrientation.Bottom;
                        break;
                    case ScaleOrientation.Left:
                        scaleTicks.Orientation = ScaleOrientation.Right;
                        break;
                    case ScaleOrientation.Right:
                        scaleTicks.Orientation = ScaleOrientation.Left;
                        break;
                }
            }
        }
    }
}
