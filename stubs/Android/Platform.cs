// Plain stand-in for Xamarin.Forms.Platform.Android: the activity that loads a Forms application (its OnStart,
// later OnSleep/OnResume, the back button), renderers (ViewRenderer and its base, ElementChangedEventArgs, the
// [assembly: ExportRenderer] attribute) attached to the elements they are registered for and laid out at the
// elements' size in pixels, and the platform that lays out the page on the phone's screen, measures the stock
// elements from their text, draws, shows alerts, action sheets and pickers as dialogs, and turns the phone's
// taps and typing into what the stock renderers would do.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using ACanvas = Android.Graphics.Canvas;
using APaint = Android.Graphics.Paint;
using AContext = Android.Content.Context;
using MeasureSpec = Android.Views.View.MeasureSpec;
using MeasureSpecMode = Android.Views.MeasureSpecMode;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.ResourcesProvider))]

namespace Xamarin.Forms
{
    /// <summary>[assembly: ExportRenderer(typeof(TheView), typeof(TheRenderer))]</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        AView View { get; }
        void SetElement(VisualElement element);
        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class FormsViewGroup : AViewGroup
    {
        protected FormsViewGroup(AContext context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }
        public AView View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            TElement old = Element;
            if (old != null)
                old.PropertyChanged -= OnPropertyChanged;
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnPropertyChanged;
                Platform.SetRenderer(element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (Control == null)
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
                return;
            }
            Control.Measure(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(Control.MeasuredWidth, Control.MeasuredHeight);
        }

        /// <summary>The native control fills the renderer.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            Control?.Measure(MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly));
            Control?.Layout(0, 0, r - l, b - t);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) => new global::Android.Graphics.Color(C(self.R), C(self.G), C(self.B), C(self.A));

        private static int C(double v) => (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
    }

    internal class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The renderer of an element that has no registered one: it draws the element and its children.</summary>
    internal class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(AContext context) : base(context) { }

        public override void Draw(ACanvas canvas) => Platform.DrawElement(Element, canvas);
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;

        public Platform Platform { get; private set; }

        /// <summary>Makes the application current and shows its main page; the activity's start starts it.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            Platform = new Platform(this);
            SetContentView(Platform.RootView);
            Platform.SetPage(application.MainPage);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Platform.SetPage(application.MainPage);
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started && application != null)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            application?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (Platform?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }

    /// <summary>A dialog on the screen: an alert, an action sheet or a picker's list.</summary>
    public class Dialog
    {
        internal Dialog(string title, string message, IEnumerable<string> buttons, Action<string> choose, string cancel)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            Choose = choose;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        internal Action<string> Choose { get; }
        /// <summary>The button that back presses, or null.</summary>
        public string Cancel { get; }
    }

    public class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        private static readonly ConditionalWeakTable<Element, object> realized = new ConditionalWeakTable<Element, object>();
        private static readonly ConditionalWeakTable<Element, Tuple<Rectangle, int, int>> rows = new ConditionalWeakTable<Element, Tuple<Rectangle, int, int>>();
        private static readonly ConditionalWeakTable<ListView, List<Cell>> shownRows = new ConditionalWeakTable<ListView, List<Cell>>();
        private static readonly BindablePropertyKey isFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        private readonly FormsAppCompatActivity activity;
        private bool layoutPosted;

        internal Platform(FormsAppCompatActivity activity)
        {
            this.activity = activity;
            Current = this;
            RootView = new PlatformView(activity, this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a)
                => Dialog = new Dialog(a.Title, a.Message, new[] { a.Accept, a.Cancel }, b => a.SetResult(b != null && b == a.Accept), a.Cancel));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a)
                => Dialog = new Dialog(a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }), a.SetResult, a.Cancel));
        }

        /// <summary>The platform of the running activity (the phone shows one).</summary>
        public static Platform Current { get; private set; }

        public AView RootView { get; }
        public Page Page { get; private set; }
        /// <summary>The dialog over the page, or null.</summary>
        public Dialog Dialog { get; private set; }

        private static float Density => global::Android.Content.Phone.Density;

        public static IVisualElementRenderer GetRenderer(BindableObject bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(BindableObject bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>The registered renderer of the element's type (or a base type), else the default one.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context)
        {
            Type type = Registrar.Registered.GetHandlerType(element.GetType());
            var renderer = type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type)
                ? (IVisualElementRenderer)Activator.CreateInstance(type, context) : new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        internal void SetPage(Page page)
        {
            if (Page != null)
            {
                Page.DescendantAdded -= OnDescendantAdded;
                Page.MeasureInvalidated -= OnMeasureInvalidated;
                Page.SendDisappearing();
            }
            Page = page;
            page.DescendantAdded += OnDescendantAdded;
            page.MeasureInvalidated += OnMeasureInvalidated;
            Realize(page);
            LayoutPage();
            page.SendAppearing();
        }

        private void OnDescendantAdded(object sender, ElementEventArgs e) => Realize(e.Element);

        /// <summary>As the page's native view asks for a new layout when its content's size changes.</summary>
        private void OnMeasureInvalidated(object sender, EventArgs e)
        {
            if (layoutPosted)
                return;
            layoutPosted = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                layoutPosted = false;
                Refresh();
            });
        }

        internal void LayoutPage()
        {
            if (Page != null && RootView.Width > 0)
                Page.Layout(new Rectangle(0, 0, RootView.Width / Density, RootView.Height / Density));
        }

        /// <summary>Lays the page out again and realizes what is new (list rows among it).</summary>
        public void Refresh()
        {
            if (Page == null)
                return;
            Page.ForceLayout();
            Realize(Page);
            // Native views that asked for a new layout (labels added, texts changed) get it, as on Android's next frame.
            foreach (VisualElement ve in Tree(Page).OfType<VisualElement>().ToList())
                if (GetRenderer(ve)?.View is AView view && view.IsLayoutRequested)
                    LayoutRenderer(ve);
        }

        /// <summary>
        /// Enables the element and its children for the platform, attaches their registered renderers (laid out
        /// at the element's size whenever it changes), and lays out the shown rows of lists.
        /// </summary>
        private void Realize(Element element)
        {
            if (element is VisualElement ve && !realized.TryGetValue(ve, out _))
            {
                realized.Add(ve, null);
                ve.IsPlatformEnabled = true;
                ((IVisualElementController)ve).FocusChangeRequested += (s, e) =>
                {
                    Focus(ve, e.Focus);
                    e.Result = true;
                };
                Type type = Registrar.Registered.GetHandlerType(ve.GetType());
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type) && GetRenderer(ve) == null)
                {
                    CreateRendererWithContext(ve, activity);
                    ve.SizeChanged += (s, e) => LayoutRenderer(ve);
                    LayoutRenderer(ve);
                }
            }
            if (element is ListView list)
                LayoutRows(list);
            foreach (Element child in VisualChildren(element).ToList())
                Realize(child);
        }

        private static void LayoutRenderer(VisualElement element)
        {
            int w = (int)Math.Round(element.Width * Density), h = (int)Math.Round(element.Height * Density);
            if (w <= 0 || h <= 0 || !(GetRenderer(element)?.View is AView view))
                return;
            view.Measure(MeasureSpec.MakeMeasureSpec(w, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.Exactly));
            view.Layout(0, 0, w, h);
        }

        /// <summary>Creates and lays out the rows a list shows in its height (its cells, group headers among them).</summary>
        private void LayoutRows(ListView list)
        {
            var shown = new List<Cell>();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            double y = 0, height = list.Height > 0 ? list.Height : global::Android.Content.Phone.Height;
            IEnumerable<(Cell, int, int)> all = list.IsGroupingEnabled
                ? Enumerable.Range(0, items.Count).SelectMany(g => new[] { (items.GetGroup(g).HeaderContent, g, -1) }
                    .Concat(items.GetGroup(g).Select((c, i) => (c, g, i))))
                : items.Select((c, i) => (c, -1, i));
            foreach (var (cell, group, index) in all.TakeWhile(_ => y < height))
            {
                if (cell == null)
                    continue;
                if (cell.Parent == null)
                    cell.Parent = list;
                Realize(cell);
                View view = (cell as ViewCell)?.View;
                double rowHeight = list.RowHeight > 0 && !list.HasUnevenRows ? list.RowHeight : cell.Height > 0 ? cell.Height
                    : view != null ? view.Measure(list.Width, double.PositiveInfinity).Request.Height : 48;
                view?.Layout(new Rectangle(0, 0, list.Width, rowHeight));
                rows.AddOrUpdate(cell, Tuple.Create(new Rectangle(0, y, list.Width, rowHeight), group, index));
                shown.Add(cell);
                y += rowHeight;
            }
            shownRows.AddOrUpdate(list, shown);
        }

        /// <summary>What is drawn inside an element: its children, a list's shown rows, a table's cells, a cell's view.</summary>
        public static IEnumerable<Element> VisualChildren(Element element)
        {
            switch (element)
            {
                case ListView list:
                    return shownRows.TryGetValue(list, out var shown) ? shown : Enumerable.Empty<Element>();
                case TableView table:
                    return table.Root.SelectMany(section => section);
                case ViewCell cell:
                    return cell.View != null ? new[] { cell.View } : Enumerable.Empty<Element>();
                case Cell _:
                    return Enumerable.Empty<Element>();
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        /// <summary>An element's place in its parent: a row's place in its list, else its bounds moved by its translation.</summary>
        public static Rectangle Bounds(Element element)
        {
            if (rows.TryGetValue(element, out var row))
                return row.Item1;
            if (element is VisualElement v)
                return new Rectangle(v.X + v.TranslationX, v.Y + v.TranslationY, v.Width, v.Height);
            return Rectangle.Zero;
        }

        /// <summary>The element's place on the page (scrolled content moved by its scroll view's scroll).</summary>
        public static Rectangle AbsoluteBounds(Element element)
        {
            Rectangle r = Bounds(element);
            for (Element parent = element.Parent; parent != null && !(parent is Page && parent.Parent is Application); parent = parent.Parent)
            {
                Rectangle b = Bounds(parent);
                r.X += b.X - (parent is ScrollView s ? s.ScrollX : 0);
                r.Y += b.Y - (parent is ScrollView t ? t.ScrollY : 0);
            }
            return r;
        }

        /// <summary>Visible with all its parents.</summary>
        public static bool IsShown(Element element)
            => element == null || ((!(element is VisualElement v) || (v.IsVisible && v.Opacity > 0)) && IsShown(element.Parent));

        /// <summary>The text the stock renderers show for an element, or null.</summary>
        public static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText?.ToString() ?? label.Text;
                case Button button: return button.Text;
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case InputView input: return input.Text;
                case Picker picker: return picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.Title;
                case TextCell cell: return cell.Text + (string.IsNullOrEmpty(cell.Detail) ? "" : " / " + cell.Detail);
                case SwitchCell cell: return cell.Text;
                case EntryCell cell: return cell.Label + ": " + cell.Text;
                default: return null;
            }
        }

        private static double FontSize(Element element) => element.GetType().GetProperty("FontSize")?.GetValue(element) as double? ?? 14;

        /// <summary>
        /// The size a stock element asks for: its text at 0.55 of the font size a character and 1.2 a line, with
        /// the padding of Android's widgets; a registered renderer measures its own.
        /// </summary>
        internal static SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            if (GetRenderer(view) is IVisualElementRenderer renderer && !(renderer is DefaultRenderer))
            {
                Size s = renderer.GetDesiredSize(Spec(widthConstraint), Spec(heightConstraint)).Request;
                return new SizeRequest(new Size(s.Width / Density, s.Height / Density));
            }
            double fs = FontSize(view), line = fs * 1.2, w = widthConstraint, finiteW = double.IsInfinity(w) ? 200 : w;
            string[] lines = (Text(view) ?? "").Split('\n');
            double textWidth = lines.Max(l => l.Length) * fs * 0.55;
            switch (view)
            {
                case Label _:
                    int wrapped = lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * fs * 0.55 / Math.Max(w, 1))));
                    return new SizeRequest(new Size(Math.Min(textWidth, w), line * (textWidth > w ? wrapped : lines.Length)));
                case Button _: return new SizeRequest(new Size(textWidth + 32, Math.Max(line + 16, 48)));
                case InputView _: case Picker _: case DatePicker _: case TimePicker _:
                    return new SizeRequest(new Size(Math.Max(textWidth, 8 * fs * 0.55) + 16, line + 24));
                case Switch _: return new SizeRequest(new Size(52, 32));
                case Slider _: case Stepper _: case ProgressBar _: return new SizeRequest(new Size(finiteW, 32));
                case ActivityIndicator _: return new SizeRequest(new Size(48, 48));
                case Image _: case ImageButton _: return new SizeRequest(new Size(24, 24));
                default: return new SizeRequest(new Size(double.IsInfinity(w) ? 40 : w, double.IsInfinity(heightConstraint) ? 40 : heightConstraint));
            }
        }

        private static int Spec(double constraint) => double.IsInfinity(constraint) ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified)
            : MeasureSpec.MakeMeasureSpec((int)(constraint * Density), MeasureSpecMode.AtMost);

        /// <summary>Draws an element in pixels: its background or box color, its text or its renderer, then its children.</summary>
        internal static void DrawElement(VisualElement element, ACanvas canvas)
        {
            if (element == null || !element.IsVisible || element.Opacity <= 0)
                return;
            Color fill = element is BoxView box && box.Color != Color.Default ? box.Color : element.BackgroundColor;
            if (fill != Color.Default && fill.A > 0)
                canvas.DrawRect(0, 0, (float)element.Width * Density, (float)element.Height * Density, new APaint { Color = fill.ToAndroid() });
            if (GetRenderer(element) is IVisualElementRenderer renderer && !(renderer is DefaultRenderer))
            {
                renderer.View.Draw(canvas);
                return;
            }
            if ((element is Label || element is Button) && Text(element) is string text)
                canvas.DrawText(text, 0, (float)(FontSize(element) * 1.08) * Density, new APaint { TextSize = (float)FontSize(element) * Density });
            foreach (Element child in VisualChildren(element))
            {
                var view = child as VisualElement ?? (child as ViewCell)?.View;
                Rectangle b = Bounds(child);
                canvas.Save();
                canvas.Translate((float)b.X * Density, (float)b.Y * Density);
                DrawElement(view, canvas);
                canvas.Restore();
            }
        }

        /// <summary>A tap at the middle of the element, given to what is on top there, as Android does; see Tap(Point).</summary>
        public string Tap(Element target)
        {
            // A finger first scrolls what holds the element until the element is in sight.
            for (Element e = target.Parent; e != null; e = e.Parent)
                if (e is ScrollView s && AbsoluteBounds(target).Center is Point c && AbsoluteBounds(s) is Rectangle v && !v.Contains(c))
                    ((IScrollViewController)s).SetScrolledPosition(Math.Max(0, Math.Min(s.ContentSize.Width - s.Width, s.ScrollX + c.X - v.Center.X)),
                        Math.Max(0, Math.Min(s.ContentSize.Height - s.Height, s.ScrollY + c.Y - v.Center.Y)));
            Rectangle r = AbsoluteBounds(target);
            Point p = r.Center;
            if (Dispatch(Page, p) is string done)
                return done;
            // Out of sight (scrolled away): the element and its parents are asked directly.
            for (Element e = target; e != null; e = e.Parent)
                if (Handle(e, p) is string handled)
                    return handled;
            return null;
        }

        /// <summary>Topmost first: a child under the point, then the element itself, until one handles the tap.</summary>
        private string Dispatch(Element element, Point p)
        {
            if (element is VisualElement v && (!v.IsVisible || v.InputTransparent))
                return null;
            foreach (Element child in VisualChildren(element).Reverse())
                if (AbsoluteBounds(child).Contains(p) && Dispatch(child, p) is string done)
                    return done;
            return Handle(element, p);
        }

        /// <summary>What the stock renderer of the element does with a tap, or null if it takes none.</summary>
        private string Handle(Element element, Point p)
        {
            if (element is VisualElement v && GetRenderer(v) is IVisualElementRenderer renderer && !(renderer is DefaultRenderer))
            {
                Rectangle r = AbsoluteBounds(v);
                float x = (float)(p.X - r.X) * Density, y = (float)(p.Y - r.Y) * Density;
                long now = Environment.TickCount64;
                if (renderer.View.DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(now, now, global::Android.Views.MotionEventActions.Down, x, y, 0)))
                {
                    renderer.View.DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(now, now + 50, global::Android.Views.MotionEventActions.Up, x, y, 0));
                    return "touched";
                }
            }
            bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired == 1);
            if (element is VisualElement ve && !ve.IsEnabled && (tappable || element is Button || element is ImageButton || element is Switch || element is CheckBox || element is InputView || element is Picker))
                return "disabled";
            if (tappable)
            {
                foreach (var tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == 1).ToList())
                    tap.SendTapped((View)element);
                return "tapped";
            }
            switch (element)
            {
                case Button button: button.SendClicked(); return "clicked";
                case ImageButton button: button.SendClicked(); return "clicked";
                case Switch s: s.IsToggled = !s.IsToggled; return s.IsToggled ? "on" : "off";
                case CheckBox c: c.IsChecked = !c.IsChecked; return c.IsChecked ? "checked" : "unchecked";
                case InputView input: input.Focus(); return "focused";
                case Picker picker:
                    // As the phone's picker: focused while its dialog is open, unfocused when it closes.
                    Focus(picker, true);
                    Dialog = new Dialog(picker.Title, null, picker.Items, b =>
                    {
                        if (b != null)
                            picker.SelectedIndex = picker.Items.IndexOf(b);
                        Focus(picker, false);
                    }, null);
                    return "opened";
                case SwitchCell cell: cell.On = !cell.On; return cell.On ? "on" : "off";
                case Cell cell when cell.Parent is ListView list && rows.TryGetValue(cell, out var row) && row.Item3 >= 0:
                    if (row.Item2 >= 0)
                        list.NotifyRowTapped(row.Item2, row.Item3, cell);
                    else
                        list.NotifyRowTapped(row.Item3, cell);
                    return "row tapped";
                case Cell cell when cell.Parent is TableView table:
                    ((ITableViewController)table).Model.RowSelected(cell);
                    return "row tapped";
                default: return null;
            }
        }

        /// <summary>
        /// One finger dragged by (dx, dy) from the middle of the element, or (scale not 1) two fingers 50 dp apart
        /// spread by scale about it: given to its pan or pinch recognizer, else as touches to its renderer's view.
        /// </summary>
        public string Gesture(Element target, double dx, double dy, double scale)
        {
            var view = target as View;
            if (scale != 1 && view?.GestureRecognizers.OfType<PinchGestureRecognizer>().FirstOrDefault() is PinchGestureRecognizer pinch)
            {
                pinch.SendPinchStarted(view, new Point(0.5, 0.5));
                pinch.SendPinch(view, scale, new Point(0.5, 0.5));
                pinch.SendPinchEnded(view);
                return "pinched";
            }
            if (scale == 1 && view?.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault() is PanGestureRecognizer pan)
            {
                pan.SendPanStarted(view, 1);
                pan.SendPan(view, dx, dy, 1);
                pan.SendPanCompleted(view, 1);
                return "panned";
            }
            // The stock slider's seek bar puts the thumb where the finger lifts.
            if (scale == 1 && view is Slider slider && slider.Width > 0)
            {
                ((IElementController)slider).SetValueFromRenderer(Slider.ValueProperty, slider.Minimum + Math.Max(0, Math.Min(1, 0.5 + dx / slider.Width)) * (slider.Maximum - slider.Minimum));
                return "dragged";
            }
            if (!(view != null && GetRenderer(view) is IVisualElementRenderer renderer && !(renderer is DefaultRenderer)))
                return null;
            // Moves in four steps after a first one on the spot, as a finger's moves come in.
            float x = (float)view.Width / 2 * Density, y = (float)view.Height / 2 * Density;
            (float, float)[] At(double t) => scale == 1 ? new[] { (x + (float)(dx * t) * Density, y + (float)(dy * t) * Density) }
                : new[] { (x - (float)(25 * (1 + (scale - 1) * t)) * Density, y), (x + (float)(25 * (1 + (scale - 1) * t)) * Density, y) };
            long now = Environment.TickCount64;
            var touches = new List<(global::Android.Views.MotionEventActions, (float, float)[])> { (global::Android.Views.MotionEventActions.Down, At(0).Take(1).ToArray()) };
            if (scale != 1)
                touches.Add((global::Android.Views.MotionEventActions.PointerDown, At(0)));
            touches.AddRange(new[] { 0, 0.25, 0.5, 0.75, 1 }.Select(t => (global::Android.Views.MotionEventActions.Move, At(t))));
            touches.Add((global::Android.Views.MotionEventActions.Up, At(1)));
            foreach (var (action, pointers) in touches)
                renderer.View.DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(now, now += 20, action, pointers));
            return scale != 1 ? "pinched" : "dragged";
        }

        private void Focus(VisualElement element, bool focused)
        {
            ((IElementController)element).SetValueFromRenderer(isFocusedKey, focused);
            if (element is InputView)
                activity.Window.ShowKeyboard(focused);
        }

        /// <summary>A long press on a list row: its context actions come up (a dialog of their texts); choosing one runs it.</summary>
        public string Hold(Element target)
        {
            Element e = target;
            while (e != null && !(e is Cell))
                e = e.Parent;
            var actions = (e as Cell)?.ContextActions.ToList();
            if (actions == null || actions.Count == 0)
                return null;
            Dialog = new Dialog(null, null, actions.Select(a => a.Text), b => ((IMenuItemController)actions.FirstOrDefault(a => a.Text == b))?.Activate(), null);
            return "context actions";
        }

        /// <summary>Focuses the input (the keyboard comes up), types the text, and presses the keyboard's done key.</summary>
        public string Type(Element target, string text)
        {
            // A label names the input of its row (a cell's label beside its entry).
            Element row = target;
            while (row != null && !(row is Cell))
                row = row.Parent;
            Element input = Tree(target).Concat(row != null ? Tree(row) : Enumerable.Empty<Element>()).FirstOrDefault(e => (e is InputView || e is EntryCell) && IsShown(e));
            if (input is VisualElement v && !v.IsEnabled)
                return "disabled";
            switch (input)
            {
                case InputView view:
                    Focus(view, true);
                    view.Text = text;
                    (view as Entry)?.SendCompleted();
                    (view as Editor)?.SendCompleted();
                    (view as SearchBar)?.OnSearchButtonPressed();
                    Focus(view, false);
                    return "typed";
                case EntryCell cell:
                    cell.Text = text;
                    cell.SendCompleted();
                    return "typed";
                default: return null;
            }
        }

        /// <summary>The element and everything drawn inside it, depth first.</summary>
        public static IEnumerable<Element> Tree(Element element)
            => new[] { element }.Concat(VisualChildren(element).SelectMany(Tree));

        /// <summary>A button of the dialog on the screen (null: none, as back does): the dialog closes with it.</summary>
        public void Choose(string button)
        {
            Dialog dialog = Dialog;
            Dialog = null;
            dialog.Choose(button);
        }

        internal bool SendBackButtonPressed() => Page?.SendBackButtonPressed() == true;

        private class PlatformView : AViewGroup
        {
            private readonly Platform platform;

            public PlatformView(AContext context, Platform platform) : base(context) { this.platform = platform; }

            protected override void OnLayout(bool changed, int l, int t, int r, int b) => platform.LayoutPage();

            public override void Draw(ACanvas canvas) => DrawElement(platform.Page, canvas);
        }
    }
}
