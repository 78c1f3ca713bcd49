using Xamarin.Forms;

namespace PelvoTia
{
    /// <summary>
    /// Normal picker with fixed size.
    /// </summary>
    public class SimplePicker : Picker
    {
        public SimplePicker()
        {
            //UWP(windows) hack so the picker has no header
            if (Device.RuntimePlatform == Device.UWP)
                PropertyChanged += PropertyChanged_IgnoreTitle;  //needed , binding doesent work
        }

        private void PropertyChanged_IgnoreTitle(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Checking for empty stops the reset to null from looping.
            if (e.PropertyName == nameof(this.Title) && !string.IsNullOrEmpty(this.Title))
                this.Title = null;
        }
    }
}
