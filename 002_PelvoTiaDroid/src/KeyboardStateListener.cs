using System;
using Android.Graphics;
using Android.Views;


namespace PelvoTia.Droid
{
    /// <summary>
    /// Watches the window's visible frame: the soft keyboard covers the lower part of the page (it does not
    /// shrink it), so its top is where the visible frame ends.
    /// </summary>
    public class KeyboardStateListener : IKeyboardStateListener
    {
        private readonly View root;

        public KeyboardStateListener()
        {
            root = MainActivity.Current.Window.DecorView;
            root.ViewTreeObserver.GlobalLayout += OnGlobalLayout;
        }

        public bool IsOverlay => true;

        public bool IsVisible { get; private set; }

        /// <summary>
        /// The keyboard's top edge on the page, in Forms units.
        /// </summary>
        public double Top { get; private set; }

        public double Height { get; private set; }

        public event EventHandler<KeyboardStateChangedEventArgs> IsVisibleChanged;

        private void OnGlobalLayout(object sender, EventArgs e)
        {
            var frame = new Rect();
            root.GetWindowVisibleDisplayFrame(frame);
            float density = root.Context.Resources.DisplayMetrics.Density;
            int covered = root.Height - frame.Bottom;
            Top = frame.Bottom / density;
            Height = covered / density;
            // Less than 15% of the screen is a navigation bar, not a keyboard.
            bool visible = covered > root.Height * 0.15;
            if (visible != IsVisible)
            {
                IsVisible = visible;
                IsVisibleChanged?.Invoke(this, new KeyboardStateChangedEventArgs(visible));
            }
        }
    }
}
