using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    /// <summary>
    /// Square toolbar button of ButtonSize showing an embedded image or a symbol text, with an
    /// optional subtitle. With SelectedEnabled and a StyleId, a tap selects it: Selected becomes
    /// its StyleId and SelectedView the button, which opens the settings of that name; a second tap
    /// closes them. Otherwise a tap raises Clicked and runs Command.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconButton : ContentView
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create("Image", typeof(string), typeof(IconButton), null, propertyChanged: OnImageChanged);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(IconButton), null);

        public static readonly BindableProperty SubTitleProperty =
            BindableProperty.Create("SubTitle", typeof(string), typeof(IconButton), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(IconButton), null);

        /// <summary>
        /// False shows the face in red, as QuantityMenuItem does for an invalid quantity.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create("IsValid", typeof(bool), typeof(IconButton), true);

        public static readonly BindableProperty BlinkProperty =
            BindableProperty.Create("Blink", typeof(bool), typeof(IconButton), false, propertyChanged: (b, o, n) => ((IconButton)b).Animate());

        public static readonly BindableProperty ActivatedProperty =
            BindableProperty.Create("Activated", typeof(bool), typeof(IconButton), false, propertyChanged: OnActivatedChanged);

        public static readonly BindableProperty SelectedViewProperty =
            BindableProperty.Create("SelectedView", typeof(View), typeof(IconButton), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((IconButton)b).selectedBar.IsVisible = n == b);

        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create("Selected", typeof(string), typeof(IconButton), null, BindingMode.TwoWay);

        public static readonly BindableProperty SelectedEnabledProperty =
            BindableProperty.Create("SelectedEnabled", typeof(bool), typeof(IconButton), true);

        public static readonly BindableProperty ButtonMarginProperty =
            BindableProperty.Create("ButtonMargin", typeof(double), typeof(IconButton), 5.0,
                propertyChanged: (b, o, n) => ((IconButton)b).layout.Margin = (double)n);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(IconButton), Color.Gray,
                propertyChanged: (b, o, n) => ((IconButton)b).layout.BackgroundColor = (Color)n);

        bool blinking;

        public event EventHandler Clicked;

        public IconButton()
        {
            InitializeComponent();
            // No x:Name on the root: it would become the StyleId, which names the settings to open.
            layout.BindingContext = this;
        }

        /// <summary>
        /// File name of an image in PelvoTia.Resources; a leading '*' is not part of the name.
        /// </summary>
        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public bool Blink
        {
            get { return (bool)GetValue(BlinkProperty); }
            set { SetValue(BlinkProperty, value); }
        }

        public bool Activated
        {
            get { return (bool)GetValue(ActivatedProperty); }
            set { SetValue(ActivatedProperty, value); }
        }

        public View SelectedView
        {
            get { return (View)GetValue(SelectedViewProperty); }
            set { SetValue(SelectedViewProperty, value); }
        }

        public string Selected
        {
            get { return (string)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public bool SelectedEnabled
        {
            get { return (bool)GetValue(SelectedEnabledProperty); }
            set { SetValue(SelectedEnabledProperty, value); }
        }

        public double ButtonMargin
        {
            get { return (double)GetValue(ButtonMarginProperty); }
            set { SetValue(ButtonMarginProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Runs after Activated or Blink changed. While Blink is set the button fades in and out
        /// every 500 ms; the timer stops with the button shown fully.
        /// </summary>
        protected virtual Task Animate()
        {
            if (Blink && !blinking)
            {
                blinking = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    layout.Opacity = Blink && layout.Opacity == 1 ? 0.3 : 1;
                    return blinking = Blink || layout.Opacity != 1;
                });
            }
            return Task.CompletedTask;
        }

        static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var name = ((string)newValue)?.TrimStart('*');
            ((IconButton)bindable).image.Source = string.IsNullOrEmpty(name) ? null : ImageSource.FromResource("PelvoTia.Resources." + name, typeof(IconButton));
        }

        static void OnActivatedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (IconButton)bindable;
            // An activated button gets the red border; MenuButton.Animate also narrows its margin.
            button.BorderColor = (bool)newValue ? (Color)Application.Current.Resources["LDred"] : Color.Gray;
            button.Animate();
        }

        void Layout_Tapped(object sender, EventArgs e)
        {
            if (!IsEnabled)
                return;
            if (SelectedEnabled && StyleId != null)
            {
                if (SelectedView == this)
                {
                    Selected = null;
                    SelectedView = null;
                }
                else
                {
                    Selected = StyleId;
                    SelectedView = this;
                }
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
