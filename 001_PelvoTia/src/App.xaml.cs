/*
 * Sets up the Xamarin.Forms application. The constructor picks button and font sizes by device
 * idiom, applies the device locale on platforms other than UWP, and shows CassyPage. The lifecycle
 * hooks drive a NetworkIO: OnStart creates it, starts its device search and registers it with
 * DeviceManager. OnSleep and OnResume find it again among the device tree's root children to stop
 * or restart the search, so OnStart must have run first.
 */
using WELVAVEX.Communication;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App ()
		{
            Device.SetFlags(new[] { "Shapes_Experimental" });
            InitializeComponent();

            // Phones get the smaller sizes, and every other idiom gets the larger ones, under the
            // same resource keys.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                Resources.Add("ButtonSize", 65d);
                Resources.Add("ButtonFontSize", 20d);
                Resources.Add("ButtonSubTitleFontSize", 9d);
                Resources.Add("ScaleFontSize", 15d);
            }
            else
            {
                Resources.Add("ButtonSize", 80d);
                Resources.Add("ButtonFontSize", 25d);
                Resources.Add("ButtonSubTitleFontSize", 11d);
                Resources.Add("ScaleFontSize", 20d);
            }
            if (Device.RuntimePlatform != Device.UWP)
            {
                // The first culture the platform localizer returns becomes the locale. Both the
                // app's and the API's language resources then use the resulting translated
                // culture.
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                DependencyService.Get<ILocalize>().SetLocale(ci[0]);
                Languages.Culture = Localization.TranslatedCulture;
                WELVAVEX.Api.Localization.Culture = Localization.TranslatedCulture;
            }

            MainPage = new CassyPage();
		}

		protected override void OnStart ()
		{
            var netio = new NetworkIO();
            netio.StartDeviceSearch();
            DeviceManager.Instance.AddSubIO(netio);
		}

		protected override void OnSleep ()
		{
            ((NetworkIO)DeviceManager.Instance.Tree.Root.Children.FirstOrDefault(x => x.Desc is NetworkIO).Desc).StopDeviceSearch();
            // Subscribers hear "app sleeping" only after the network search has stopped.
            MessagingCenter.Send(this, "app sleeping");
        }

		protected override void OnResume ()
		{
            ((NetworkIO)DeviceManager.Instance.Tree.Root.Children.FirstOrDefault(x => x.Desc is NetworkIO).Desc).StartDeviceSearch();
            MessagingCenter.Send(this, "app resuming");
        }
	}
}
