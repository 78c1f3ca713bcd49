using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace PelvoTia.Droid
{
    /// <summary>
    /// The launcher activity: starts Xamarin.Forms and the shared app, gives the device back button to the
    /// page first, and sends a file opened with the app as the "file opened" message.
    /// </summary>
    [Activity(Label = "PelvoTia", MainLauncher = true, LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.UiMode)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The running activity, whose window the keyboard listener and the screenshots use.
        /// </summary>
        internal static MainActivity Current { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
            OpenFile(Intent);
        }

        // Single task: a file opened while the app runs comes here.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            OpenFile(intent);
        }

        public override void OnBackPressed()
        {
            // When the page has nothing to close, the activity goes back as usual.
            if (!(Xamarin.Forms.Application.Current?.MainPage is CassyPage page && page.Back()))
                base.OnBackPressed();
        }

        private static void OpenFile(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                MessagingCenter.Send<MobileLabFile>(new MobileLabFileNative(intent.Data), "file opened");
        }
    }
}
