/*
 * Hosts an OpenGLView with a render loop and passes drawing to a platform IOpenGLCanvas resolved
 * through DependencyService. On each frame OnDisplay runs Init when needed, raises RedrawRequested
 * if the panel was invalidated, runs at most one queued action from Display, then calls Draw.
 * Changes to the view's Renderer, Width or Height clear initDone, so the next frame runs Init
 * again. The native canvas requests redraws through its Invalidated event, and size changes are
 * pushed to its FormsSize.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.ComponentModel;

namespace PelvoTia
{
	public class PanelOpenGL: ContentView, IPanel
    {
        public static readonly BindableProperty AutoScaleProperty =
            BindableProperty.Create("AutoScale", typeof(bool), typeof(PanelOpenGL), true, propertyChanged: OnAutoScaleChanged);


        private IOpenGLCanvas nativeGL;
        private OpenGLView view;

        public PanelOpenGL()
        {
            view = new OpenGLView
            {
                HasRenderLoop = true
            };
            // NewInstance gives each panel its own native canvas instead of one shared instance.
            nativeGL = DependencyService.Get<IOpenGLCanvas>(DependencyFetchTarget.NewInstance);
            nativeGL.Panel = this;
            nativeGL.Invalidated += nativeGL_Invalidated;
            view.OnDisplay = OnDisplay;
            view.PropertyChanged += view_PropertyChanged;
            Content = view;
            // Passes the view's Display method as a delegate, so the native canvas can request a
            // frame.
            nativeGL.Display = view.Display;
            view.SizeChanged += view_SizeChanged;
            Display = new Queue<Action>();
        }


        void nativeGL_Invalidated (object sender, EventArgs e)
        {
            Invalidate ();
        }

        /// <summary>
        /// Set by Invalidate or after Init, and cleared on the next frame once RedrawRequested has
        /// been raised.
        /// </summary>
        bool invalidate = false;

        bool initDone = false;

        private void Invalidate()
        {
            invalidate = true;
        }

        /// <summary>
        /// Any of these changes forces the next frame to call Init again before drawing.
        /// </summary>
        void view_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName) {
            case "Renderer":
            case "Width":
            case "Height":
                initDone = false;
                break;
            }
        }

        private void OnDisplay(Rectangle r)
        {
            if (!initDone) {
                nativeGL.Init ();
                initDone = true;
                // A fresh Init always triggers a redraw request in the same frame.
                invalidate = true;
            }
            if (invalidate) {
                invalidate = false;
                EventHandler handler = RedrawRequested;
                if (handler != null) {
                    handler (this, EventArgs.Empty);
                }
            }
            // Only one action runs per frame; three queued actions run over the next three frames,
            // each followed by Draw.
            if (Display.Count > 0) {
                Action action = Display.Dequeue ();
                action ();
            }
            nativeGL.Draw ();
        }

        #region IPanel implementation

        public event EventHandler RedrawRequested;

		public bool AutoScale {
	        get {
	            return (bool)GetValue (AutoScaleProperty);
	        }
	        set {
	            SetValue (AutoScaleProperty, value);
	        }
	    }

	    public ICanvas Canvas {
	        get {
	            return nativeGL;
	        }
	    }

        Rectangle IPanel.Bounds {
            get {
                return this.Bounds; 
            }
        }
        /// <summary>
        /// Queued actions run inside OnDisplay, before that frame's Draw.
        /// </summary>
        public Queue<Action> Display { get; private set;}

        #endregion
        /// <summary>
    /// Called when the user has set the autoscale property
    /// </summary>
	private static void OnAutoScaleChanged (BindableObject bindable, object oldValue, object newValue)
	{
	    (bindable as PanelOpenGL).OnAutoScaleChanged ((bool)oldValue, (bool)newValue);
	}

	    /// <summary>
	    /// Called when the user has set the autoscale property
	    /// </summary>
		private void OnAutoScaleChanged (bool oldValue, bool newValue)
		{
	    if (Canvas != null)
	        Canvas.AutoScale = newValue;
	}

        /// <summary>
        /// Keeps the native canvas told of the view's size in Forms layout units.
        /// </summary>
        private void view_SizeChanged(object s, EventArgs e)
        {
            nativeGL.FormsSize = view.Bounds.Size;
        }
    }
}
