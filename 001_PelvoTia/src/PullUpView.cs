/*
 * Hosts a background view and a panel that slides between a top offset of 0 and a bottom offset
 * equal to the pulled content's height. Pans and taps on a handle drive it, and so do taps on a
 * dimming overlay. Pan updates move the layout directly and fade the overlay in proportion to the
 * distance moved. A finished pan that moved the panel hands off to MoveToTop or MoveToBottom,
 * which animate the translation and only then record the new status. Ycurrent reads that status as
 * the starting point for the next drag, and changing Pullable reconfigures the layout and
 * repositions the panel.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [ContentProperty("BackgroundContent")]
    public partial class PullUpView : ContentView
    {
        /// <summary>
        /// Records which end the panel last settled at; it changes only after a move animation
        /// finishes, so during an animation it still holds the previous end.
        /// </summary>
        enum Position { Top, Bottom };
        Position status;

        /// <summary>
        /// Duration in milliseconds for every TranslateTo and FadeTo call, exposed through
        /// AnimationLength.
        /// </summary>
        private uint animationLength = 250;

        public PullUpView()
        {
            InitializeComponent();

            //pan gesture
            PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
            panGestureRecognizer.PanUpdated += OnPanUpdated;
            // Panning the handle drags the panel, while the tap recognizer added next on the same
            // handle toggles it.
            handle.GestureRecognizers.Add(panGestureRecognizer);

            //tap gesture on handle
            var topBoxGestureRecognizer = new TapGestureRecognizer();
            topBoxGestureRecognizer.Tapped += OnHandleTapped;
            handle.GestureRecognizers.Add(topBoxGestureRecognizer);

            //tap gesture on background
            var backgroundTapBoxGestureRecognizer = new TapGestureRecognizer();
            backgroundTapBoxGestureRecognizer.Tapped += OnBackgroundTapped;
            backgroundTapBox.GestureRecognizers.Add(backgroundTapBoxGestureRecognizer);
            // A pan on the overlay goes to the same handler as a tap, so panning there also sends
            // the panel to the bottom, once for every pan update event.
            PanGestureRecognizer backgroundPanForClickGestureRecognizer = new PanGestureRecognizer();
            backgroundPanForClickGestureRecognizer.PanUpdated += OnBackgroundTapped;
            backgroundTapBox.GestureRecognizers.Add(backgroundPanForClickGestureRecognizer);
        }

        //Pull content
        public Xamarin.Forms.View PullContent
        {
            set { content.Content = value; }
            get { return content.Content; }
        }

        //Background content
        public Xamarin.Forms.View BackgroundContent
        {
            set { backgroundContent.Content = value; }
            get { return backgroundContent.Content; }
        }

        //Length of animation
        public uint AnimationLength
        {
            set { animationLength = value; }
            get { return animationLength; }
        }

        //Handle width
        public double HandleWidth
        {
            set { handle.WidthRequest = value; }
            // Returns the laid-out Width rather than the requested value, so it can differ from
            // what was set until layout has run.
            get { return handle.Width; }
        }

        //Handle height
        public double HandleHeight
        {
            set { handle.HeightRequest = value; }
            get { return handle.Height; }
        }

        //-- Handle pullability
        public static BindableProperty PullableProperty = BindableProperty.Create
            ("Pullable", typeof(bool), typeof(PullUpView), true, BindingMode.OneWay, propertyChanged: OnPullableChanged);
        /// <summary>
        /// Defaults to true, and each change of value reruns InitPullability through
        /// OnPullableChanged.
        /// </summary>
        public bool Pullable
        {
            set { SetValue(PullableProperty, value); }
            get { return (bool)GetValue(PullableProperty); }
        }
        static void OnPullableChanged(BindableObject bindable, object oldVal, object newVal)
        {
            ((PullUpView)bindable).InitPullability();
        }
        /// <summary>
        /// Declared async void, so callers do not wait for it; in the pullable branch the panel
        /// goes to the bottom only after a one-second delay (100 × 10 = 1000 ms).
        /// </summary>
        async void InitPullability()
        {
            int delayTimeMs = 100 * 10;
            if (Pullable)  //If pullable, show the handle and start at the bottom
            {
                handle.IsVisible = true;
                // When pullable, the background spans both grid rows with a bottom margin;
                // otherwise it takes one row.
                Grid.SetRowSpan(backgroundContent, 2);
                backgroundContent.Margin = new Thickness(5, 0, 5, 10);

                await Task.Delay(delayTimeMs);
                MoveToBottom();
            }
            else //Else disable pulling and put it on top
            {
                handle.IsVisible = false;
                Grid.SetRowSpan(backgroundContent, 1);
                backgroundContent.Margin = new Thickness(5, 0);

                // MoveToTop skips the overlay fade here because Pullable is already false, and the
                // overlay is then hidden explicitly.
                MoveToTop();
                backgroundTapBox.IsVisible = false;
            }
        }

        //-- Handle color
        public static BindableProperty HandleColorProperty = BindableProperty.Create
            ("HandleColor", typeof(Color), typeof(PullUpView), Color.Red, BindingMode.OneWay, propertyChanged: OnHandleColorChanged);
        public Color HandleColor
        {
            set { SetValue(HandleColorProperty, value); }
            get { return (Color)GetValue(HandleColorProperty); }
        }
        static void OnHandleColorChanged(BindableObject bindable, object oldVal, object newVal)
        {
            ((PullUpView)bindable).handle.BackgroundColor = (Color)newVal;
        }

        //Get the max and min Y movement, and current Y position
        double Ytop()
        {
            return 0;
        }

        /// <summary>
        /// Equals the content's current rendered Height, so it is 0 before layout has run or when
        /// there is no content.
        /// </summary>
        double Ybottom()
        {
            if (PullContent == null)
            {
                return 0;
            }
            else
            {
                return PullContent.Height;
            }
        }

        double Ydistance()
        {
            return Ybottom() - Ytop();
        }

        double Ycurrent()
        {
            if (status == Position.Top)
            {
                return Ytop();
            }
            else
            {
                return Ybottom();
            }
        }

        //toggle view visibilty with gesture or tap
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    backgroundTapBox.IsVisible = true;
                    break;
                case GestureStatus.Running:

                    double dist;
                    // TotalY is cumulative from the start of the gesture, so it is added to the
                    // settled offset rather than to the live translation; for example, content 300
                    // high at Bottom dragged up by 120 gives dist 180 and overlay opacity 1 −
                    // 180/300 = 0.4.
                    dist = Ycurrent() + e.TotalY;  //Move pull up view with swipe gesture

                    //Constraint the view to Y(top) and Y(bottom)
                    if (dist < Ytop())
                        dist = Ytop();
                    else if (dist > Ybottom())
                        dist = Ybottom();

                    layout.TranslationY = dist;
                    backgroundTapBox.Opacity = 1 - dist / Ydistance();
                    break;
                // If the pan left the panel exactly at its settled offset, nothing happens; any
                // other displacement, however small, flips the panel to the opposite end rather
                // than snapping it to the nearer one.
                case GestureStatus.Completed:

                    //For iwthout moving out of top and down, do nothing
                    if (layout.TranslationY == Ycurrent())
                        return;

                    //If it is at top, we move it to down
                    if (status == Position.Top)
                    {
                        MoveToBottom();
                    }
                    else if (status == Position.Bottom)
                    {
                        MoveToTop();
                    }

                    break;
            }
        }

        //togge pullUpView when handle tapped
        void OnHandleTapped(object sender, EventArgs e)
        {
            // Uses the settled status, so a tap during an animation targets the end opposite the
            // one being left.
            if (status == Position.Top)
            {
                MoveToBottom();
            }
            else if (status == Position.Bottom)
            {
                MoveToTop();
            }
        }

        //move pullUpView down when background tapped
        void OnBackgroundTapped(object sender, EventArgs e)
        {
            // Moves down regardless of the current status.
            MoveToBottom();
        }

        //#### Motion functions
        async void MoveToTop()
        {
            // Without pull content neither move changes the position or the status.
            if (PullContent == null)
            {
                return;
            }

            if (Pullable)  //Only shadow the background when the view is pullable
            {
                backgroundTapBox.IsVisible = true;
                // FadeTo is not awaited, so the fade and the slide run at the same time.
                backgroundTapBox.FadeTo(1, AnimationLength);
            }

            await layout.TranslateTo(0, Ytop(), AnimationLength, Easing.SinOut);
            status = Position.Top;
        }

        async void MoveToBottom()
        {
            if (PullContent == null)
            {
                return;
            }

            backgroundTapBox.FadeTo(0, AnimationLength);

            await layout.TranslateTo(0, Ybottom(), AnimationLength, Easing.SinOut);
            status = Position.Bottom;
            // The overlay is hidden only after the slide completes, so it keeps receiving touches
            // during the animation.
            backgroundTapBox.IsVisible = false;
        }
    }
}
