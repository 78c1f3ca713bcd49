// Plain stand-in for Android.Views, Android.Widget and Android.Text: views that measure (with Android's measure
// specs), lay out (OnSizeChanged, then OnLayout), draw onto a canvas and take touch events; text views whose
// text is measured as 0.55 of the text size a character; spannable text with style, script and size spans.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Gone = 8 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = int.MinValue }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1, CenterVertical = 16, Top = 48, Bottom = 80, Start = 0x800003, End = 0x800005
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, Mask = 255 }

    public class MotionEvent
    {
        private (float X, float Y)[] pointers;

        /// <summary>One pointer; actions of several pointers are made with the pointers' positions.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => Obtain(downTime, eventTime, action, new[] { (x, y) });

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, (float X, float Y)[] pointers)
            => new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, pointers = pointers };

        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public int PointerCount => pointers.Length;

        public float GetX() => pointers[0].X;
        public float GetY() => pointers[0].Y;
        public float GetX(int pointerIndex) => pointers[pointerIndex].X;
        public float GetY(int pointerIndex) => pointers[pointerIndex].Y;

        public void OffsetLocation(float deltaX, float deltaY) => pointers = pointers.Select(p => (p.X + deltaX, p.Y + deltaY)).ToArray();
    }

    public class ViewTreeObserver
    {
        public event EventHandler GlobalLayout;

        internal void DispatchOnGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    public class View
    {
        private int measuredWidth, measuredHeight;
        private View touchTarget;

        public View(Context context) { Context = context; }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
        }

        public Context Context { get; }
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth => measuredWidth & 0xFFFFFF;
        public int MeasuredHeight => measuredHeight & 0xFFFFFF;
        public ViewStates Visibility { get; set; }
        public View RootView => Parent?.RootView ?? this;
        public virtual ViewTreeObserver ViewTreeObserver => RootView == this ? (observer ?? (observer = new ViewTreeObserver())) : RootView.ViewTreeObserver;
        private ViewTreeObserver observer;

        /// <summary>The stand-in draws when asked (Draw), not on its own.</summary>
        public void Invalidate() { }

        /// <summary>Asked for a new layout (a change of its children or text asks its parents too), which the platform then does.</summary>
        public bool IsLayoutRequested { get; private set; }

        public void RequestLayout()
        {
            IsLayoutRequested = true;
            Parent?.RequestLayout();
        }

        /// <summary>
        /// Calls OnMeasure every time and never checks that a size was set; Android's Measure skips
        /// specs it has already measured, and throws when OnMeasure never calls
        /// SetMeasuredDimension.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        public static int GetDefaultSize(int size, int measureSpec)
            => MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

        /// <summary>A size that fits the spec: exactly, at most, or as wished.</summary>
        public static int ResolveSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(measureSpec);
                case MeasureSpecMode.AtMost: return Math.Min(size, MeasureSpec.GetSize(measureSpec));
                default: return size;
            }
        }

        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width, oldHeight = Height;
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            if (oldWidth != Width || oldHeight != Height)
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            // Runs on every Layout call, whereas Android calls OnLayout only when the frame
            // changed or a layout is required.
            OnLayout(changed, l, t, r, b);
            IsLayoutRequested = false;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public virtual void Draw(Canvas canvas)
        {
            // Android's Draw does not check visibility itself (the parent's dispatch skips hidden
            // children), and it also paints background and foreground; this stub draws neither.
            if (Visibility != ViewStates.Visible)
                return;
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        protected virtual void DispatchDraw(Canvas canvas) { }

        /// <summary>The visible part of the window: the screen less the soft keyboard.</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            View root = RootView;
            outRect.Set(0, 0, root.Width, root.Height - ((root as Window.Decor)?.Window.KeyboardHeight ?? 0));
        }

        /// <summary>The child under the first pointer gets the gesture from its Down on; else OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Android keeps a child as the target only if it returns true for the Down, trying the
            // children beneath it next, and lets the group intercept; here the topmost visible
            // child under the pointer keeps the whole gesture whatever it returns, and nothing
            // intercepts.
            if (this is ViewGroup group && e.ActionMasked == MotionEventActions.Down)
                touchTarget = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Reverse().FirstOrDefault(c => c.Visibility == ViewStates.Visible
                    && e.GetX() >= c.Left && e.GetX() < c.Right && e.GetY() >= c.Top && e.GetY() < c.Bottom);
            if (touchTarget != null)
            {
                View target = touchTarget;
                if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
                    touchTarget = null;
                e.OffsetLocation(-target.Left, -target.Top);
                bool handled = target.DispatchTouchEvent(e);
                e.OffsetLocation(target.Left, target.Top);
                if (handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    public abstract class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            // No check for an existing parent here, whereas Android throws IllegalStateException
            // when the child already has one.
            child.Parent = this;
            children.Add(child);
            RequestLayout();
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
            RequestLayout();
        }

        public void RemoveViews(int start, int count)
        {
            foreach (View child in children.GetRange(start, count))
                child.Parent = null;
            children.RemoveRange(start, count);
            RequestLayout();
        }

        public void RemoveAllViews() => RemoveViews(0, ChildCount);

        /// <summary>Children wrap their content: at most the parent's size, or unspecified.</summary>
        protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
            => child.Measure(WrapContent(parentWidthMeasureSpec), WrapContent(parentHeightMeasureSpec));

        private static int WrapContent(int spec) => MeasureSpec.GetMode(spec) == MeasureSpecMode.Unspecified ? spec
            : MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(spec), MeasureSpecMode.AtMost);

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (View child in children.ToList())
            {
                canvas.Save();
                canvas.Translate(child.Left, child.Top);
                child.Draw(canvas);
                canvas.Restore();
            }
        }
    }

    /// <summary>The activity's window: its decor view fills the screen; the soft keyboard covers its lower part.</summary>
    public class Window
    {
        internal Window(Context context) { DecorView = new Decor(context, this); }

        public View DecorView { get; }

        internal int KeyboardHeight { get; private set; }

        internal void Layout()
        {
            var metrics = DecorView.Context.Resources.DisplayMetrics;
            DecorView.Measure(View.MeasureSpec.MakeMeasureSpec(metrics.WidthPixels, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(metrics.HeightPixels, MeasureSpecMode.Exactly));
            DecorView.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
            DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        }

        /// <summary>Shows (two fifths of the screen high) or hides the soft keyboard.</summary>
        internal void ShowKeyboard(bool show)
        {
            KeyboardHeight = show ? DecorView.Height * 2 / 5 : 0;
            Layout();
        }

        internal class Decor : Android.Widget.FrameLayout
        {
            public Decor(Context context, Window window) : base(context) { Window = window; }

            public Window Window { get; }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    /// <summary>Lays out every child over its whole area.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            for (int i = 0; i < ChildCount; i++)
                GetChildAt(i).Measure(widthMeasureSpec, heightMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Android's FrameLayout places each child at its measured size, by its layout gravity
            // and margins; here every child is given the full area whatever it measured.
            for (int i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, r - l, b - t);
        }
    }

    public class TextView : View
    {
        public enum BufferType { Normal, Spannable }

        private float textSize;

        public TextView(Context context) : base(context) { textSize = 14 * context.Resources.DisplayMetrics.Density; }

        public Java.Lang.ICharSequence TextFormatted { get; private set; } = new Java.Lang.String("");

        public string Text
        {
            get => TextFormatted.ToString();
            set => SetText(value, BufferType.Normal);
        }

        /// <summary>Reads in pixels; set in sp (scaled pixels), as on Android.</summary>
        public float TextSize
        {
            get => textSize;
            set => SetTextSize(ComplexUnitType.Sp, value);
        }

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public bool AllCaps { get; private set; }

        public void SetText(string text, BufferType type) => SetText(new Java.Lang.String(text), type);

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            // BufferType is ignored: for BufferType.Spannable, Android stores a Spannable copy of
            // the text, while here the object given is kept as it is.
            TextFormatted = text ?? new Java.Lang.String("");
            RequestLayout();
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            // Every unit other than Px is scaled by Density, whereas Android scales Sp by the
            // font-scaled density and Pt, In and Mm by their own factors.
            textSize = unit == ComplexUnitType.Px ? size : size * Context.Resources.DisplayMetrics.Density;
            RequestLayout();
        }

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;

        private string Shown => AllCaps ? Text.ToUpperInvariant() : Text;

        private Paint Paint => new Paint { Color = CurrentTextColor, TextSize = TextSize };

        /// <summary>
        /// Always one line: Android wraps text wider than the spec onto more lines and adds padding
        /// and font metrics.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(ResolveSize((int)Math.Ceiling(Paint.MeasureText(Shown)), widthMeasureSpec), ResolveSize((int)Math.Ceiling(TextSize * 1.2f), heightMeasureSpec));

        /// <summary>Draws the text on its base line (0.9 of the line from its top), placed by Gravity.</summary>
        protected override void OnDraw(Canvas canvas)
        {
            float width = Paint.MeasureText(Shown), line = TextSize * 1.2f;
            int horizontal = (int)Gravity & 7, vertical = (int)Gravity & 0x70;
            float x = horizontal == 1 ? (Width - width) / 2 : horizontal == 5 ? Width - width : 0;
            float y = vertical == 0x10 ? (Height - line) / 2 : vertical == 0x50 ? Height - line : 0;
            canvas.DrawText(Shown, x, y + line * 0.9f, Paint);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { SetAllCaps(true); }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
        object[] GetSpans(int start, int end);
        int GetSpanStart(object span);
        int GetSpanEnd(object span);
    }

    public enum SpanTypes { ExclusiveExclusive = 33 }

    public class SpannableStringBuilder : ISpanned
    {
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<(object Span, int Start, int End)> spans = new List<(object, int, int)>();

        public SpannableStringBuilder Append(string value) { text.Append(value); return this; }

        public void SetSpan(object what, int start, int end, SpanTypes flags) => spans.Add((what, start, end));

        public object[] GetSpans(int start, int end) => spans.Where(s => s.Start < end && s.End > start).Select(s => s.Span).ToArray();
        /// <summary>
        /// Throws for a span that was never set, where Android's GetSpanStart and GetSpanEnd return
        /// -1.
        /// </summary>
        public int GetSpanStart(object span) => spans.First(s => s.Span == span).Start;
        public int GetSpanEnd(object span) => spans.First(s => s.Span == span).End;
        public int Length() => text.Length;
        public override string ToString() => text.ToString();
    }

    public static class Html
    {
        /// <summary>The text with its italic, superscript and subscript spans as &lt;i&gt;, &lt;sup&gt; and &lt;sub&gt; tags.</summary>
        public static string ToHtml(ISpanned text)
        {
            // Android's ToHtml also wraps paragraphs in p tags, escapes special and non-ASCII
            // characters and writes tags for bold and other spans; this stub writes only these
            // three tags and escapes nothing.
            var result = new StringBuilder();
            string s = text.ToString();
            for (int i = 0; i <= s.Length; i++)
            {
                var spans = text.GetSpans(0, s.Length);
                foreach (object span in spans.Where(x => text.GetSpanEnd(x) == i).Reverse())
                    result.Append(Tag(span, "</"));
                foreach (object span in spans.Where(x => text.GetSpanStart(x) == i && text.GetSpanEnd(x) > i))
                    result.Append(Tag(span, "<"));
                if (i < s.Length)
                    result.Append(s[i]);
            }
            return result.ToString();
        }

        private static string Tag(object span, string open)
            => span is Style.StyleSpan st && st.Style == TypefaceStyle.Italic ? open + "i>" : span is Style.SuperscriptSpan ? open + "sup>"
                : span is Style.SubscriptSpan ? open + "sub>" : "";
    }
}

namespace Android.Text.Style
{
    public class StyleSpan
    {
        public StyleSpan(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
    }

    public class SuperscriptSpan { }

    public class SubscriptSpan { }

    public class RelativeSizeSpan
    {
        public RelativeSizeSpan(float proportion) { SizeChange = proportion; }
        public float SizeChange { get; }
    }
}
