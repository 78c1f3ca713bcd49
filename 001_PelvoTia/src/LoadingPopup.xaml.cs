using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    /// <summary>
    /// Busy box shown in the middle of a page: a running indicator, a text and optional extra
    /// content, e.g. a button to cancel what is running.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(LoadingPopup), string.Empty);

        public static readonly BindableProperty AdditionalContentProperty =
            BindableProperty.Create("AdditionalContent", typeof(View), typeof(LoadingPopup), null,
                propertyChanged: (b, o, n) => ((LoadingPopup)b).additionalContent.Content = (View)n);

        public LoadingPopup()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public View AdditionalContent
        {
            get { return (View)GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }
    }
}
