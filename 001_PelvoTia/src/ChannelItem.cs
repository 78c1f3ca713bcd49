/*
 * Holds the bindable display state of one channel: a plotted flag, two scale flags, an evaluation
 * flag, a Y-validity flag, a line colour and a symbol. Each notifying setter raises
 * PropertyChanged only when the value actually changes. Dispose marks the item as disposing,
 * clears IsPlotted (which notifies listeners if it was set) and then raises Disposed, so
 * subscribers see the unplot before the disposal event.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace PelvoTia
{
    public class ChannelItem : INotifyPropertyChanged, IDisposable, IDisposedEvent
    {
        public event EventHandler Disposed;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Becomes true before IsPlotted is cleared in Dispose, so a PropertyChanged handler can
        /// tell a disposal-driven unplot from an ordinary one; nothing resets it.
        /// </summary>
        public bool Disposing { get; private set; }

        private bool isPlotted;
        public bool IsPlotted
        {
            get { return isPlotted; }
            set
            {
                // Skipping equal values means setting true twice in a row raises one notification,
                // not two.
                if (isPlotted != value)
                {
                    isPlotted = value;
                    OnPropertyChanged("IsPlotted");
                }
            }
        }

        private bool isScale1;
        public bool IsScale1
        {
            get { return isScale1; }
            set
            {
                if (isScale1 != value)
                {
                    isScale1 = value;
                    OnPropertyChanged("IsScale1");
                }
            }
        }

        private bool isScale2;
        public bool IsScale2
        {
            get { return isScale2; }
            set
            {
                if (isScale2 != value)
                {
                    isScale2 = value;
                    OnPropertyChanged("IsScale2");
                }
            }
        }

        private bool isEval;
        public bool IsEval
        {
            get { return isEval; }
            set
            {
                if (isEval != value)
                {
                    isEval = value;
                    OnPropertyChanged("IsEval");
                }
            }
        }

        /// <summary>
        /// Starts true, unlike the other flags, so a new item counts as having valid Y.
        /// </summary>
        private bool isValidY = true;
        public bool IsValidY {
            get {
                return isValidY;
            }
            set {
                if (isValidY != value) {
                    isValidY = value;
                    OnPropertyChanged ("IsValidY");
                }
            }
        }

        private Color lineColor = Color.Black;
        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                if (lineColor != value)
                {
                    lineColor = value;
                    OnPropertyChanged("LineColor");
                }
            }
        }


        /// <summary>
        /// Plain auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        public string Symbol { get; set; }

        public void Dispose()
        {
            Dispose (true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A repeated call with disposing true finds IsPlotted already false and raises only
        /// Disposed again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                this.Disposing = true;
                this.IsPlotted = false;
                // Copying the delegate first means an unsubscribe between the null check and the
                // call cannot cause a null reference.
                var handler = Disposed;
                if (handler != null) {
                    handler (this, EventArgs.Empty);
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
