using System;

namespace PelvoTia
{
    /// <summary>
    /// Raised by IKeyboardStateListener when the virtual keyboard appears or disappears.
    /// </summary>
    public class KeyboardStateChangedEventArgs : EventArgs
    {
        public KeyboardStateChangedEventArgs(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }
}
