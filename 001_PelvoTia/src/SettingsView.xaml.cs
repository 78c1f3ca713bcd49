/*
 * Shows a settings panel where WebDAV can only be switched on after a connection test succeeds.
 * The WebDavEnabled property reads and writes the shared Settings.Current, and turning it on goes
 * through EnableWebDav. While the test runs, a loading indicator is shown and the switch is
 * locked. Changes made to the shared setting elsewhere are re-raised here so bindings refresh.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        public SettingsView()
        {
            InitializeComponent();
            Settings.Current.PropertyChanged += Settings_PropertyChanged;
        }

        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only this property is forwarded, so bindings to other settings on this view do not
            // refresh from it.
            if (e.PropertyName == "WebDavEnabled")
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        public Settings Settings
        {
            get { return Settings.Current; }
        }

        public bool WebDavEnabled
        {
            get { return Settings.WebDavEnabled; }
            set
            {
                if (value != Settings.WebDavEnabled)
                {
                    EnableWebDav(value);

                }
            }
        }
        bool webDavEnabledEnabled = true;

        /// <summary>
        /// Is false while a test is running, so the user cannot toggle again mid-test.
        /// </summary>
        public bool WebDavEnabledEnabled
        {
            get { return webDavEnabledEnabled; }
            set
            {
                if (value != webDavEnabledEnabled)
                {
                    webDavEnabledEnabled = value;
                    OnPropertyChanged("WebDavEnabledEnabled");
                }
            }
        }

        /// <summary>
        /// Turning it off stores false at once. Turning it on stores true only if WebDavTest does
        /// not throw.
        /// </summary>
        async void EnableWebDav(bool value)
        {
            if (value)
            {
                loading.IsVisible = true;

                WebDavEnabledEnabled = false;
                try
                {
                    await WebDavImplementation.WebDavTest();
                }
                catch (Exception e)
                {
                    value = false;
                    WebDavImplementation.MessageOnException(e);
                }
                WebDavEnabledEnabled = true;
            }
            Settings.WebDavEnabled = value;
            // This is raised even when a failed test leaves the stored value false, so a switch
            // the user flipped on snaps back off.
            OnPropertyChanged("WebDavEnabled");

            loading.IsVisible = false;
        }
    }
}
