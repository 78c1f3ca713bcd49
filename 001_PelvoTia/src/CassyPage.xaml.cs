using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
	public partial class CassyPage : ContentPage
	{
        public CassyPage()
        {
            InitializeComponent();

            // need to set this in code because binding is not available in resource dictionary
            MessagingCenter.Subscribe<object>(this, "scaling factor", (o) =>
            {
                // Rounds the 2-unit margin up to a whole multiple of the scaling factor, e.g.
                // factor 0.75 gives Ceiling(2.67)=3, so margin 2.25. The message payload must be a
                // boxed double or the cast throws.
                Resources["margin2"] = new Style(typeof(BoxView))
                {
                    Setters = { new Setter
                        {
                            Property = View.MarginProperty,
                            Value = Math.Ceiling(2 / (double)o) * (double)o
                        }
                    }
                };
            });

            this.SizeChanged += OnSizeChanged;

            if (Device.Idiom != TargetIdiom.Phone)
            {
                // One recognizer is shared by both overlay backgrounds, so tapping outside either
                // settings panel closes it.
                TapGestureRecognizer hideSettingsTapGestureRecognizer = new TapGestureRecognizer();
                hideSettingsTapGestureRecognizer.Tapped += (s, e) =>
                {
                    CloseSettings();
                };
                tableSettingsBackground.GestureRecognizers.Add(hideSettingsTapGestureRecognizer);
                diagramSettingsBackground.GestureRecognizers.Add(hideSettingsTapGestureRecognizer);

                // position of curvesSettings layoout depends on width and height -> can't be set in xaml
                AbsoluteLayout.SetLayoutBounds(diagramSettings, new Rectangle(0.5, 0, 0.8, 0.9));
            }

            // The table width also depends on the column count, so it is recomputed when active
            // channels change, not just on resize.
            if (Device.RuntimePlatform == Device.Android)
            {
                ((ViewModel)Resources["cassyModel"]).CurveSettingsVM.ActiveChannelsChanged += (s, e) =>
                {
                    SetTableWidth();
                };
            }
        }

        public bool OnIPhoneWithNotch
        {
            get
            {
                // Treats any iOS phone whose longer side exceeds 800 units as notched; the check
                // depends on the current Width and Height, so it is only meaningful after layout.
                return Device.RuntimePlatform == Device.iOS &&
                    Device.Idiom == TargetIdiom.Phone &&
                    Math.Max(Width, Height) > 800;
            }
        }

        // re-layout children when CassyPage changes size
        protected void OnSizeChanged(object s, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone) // set padding for iPhone X and 8 Plus
            {
                // Starts from zero on every resize, so this replaces the XAML iOS padding of 20 on
                // top; landscape without a notch ends up with no padding.
                Thickness padding = new Thickness(0);

                if (Width > Height) // horizontal
                {
                    if (OnIPhoneWithNotch)
                    {
                        // status bar/home button placed on left/right
                        // add padding -> prevents content from being behind home button
                        padding.Left = 30;
                        padding.Right = 30;
                        padding.Bottom = 10;
                    }
                }
                else
                {
                    if (OnIPhoneWithNotch)
                    {
                        // status bar on top
                        // add padding -> prevents content from being behind the status bar
                        padding.Top = 30;
                        padding.Bottom = 10;
                    }
                    else
                    {
                        padding.Top = 20; // iOS 11 has an unnecessarily high status bar height
                    }
                }

                Padding = padding;
            }

            // Tablets get a narrower settings panel in landscape (60% of the width) than in
            // portrait (90%).
            if (Device.Idiom != TargetIdiom.Phone)
            {
                if (Width > Height)
                {
                    AbsoluteLayout.SetLayoutBounds(tableSettings, new Rectangle(0.5, 1, 0.6, 0.9));
                }
                else
                {
                    AbsoluteLayout.SetLayoutBounds(tableSettings, new Rectangle(0.5, 1, 0.9, 0.9));
                }
            }

            double buttonSize = (double)Application.Current.Resources["ButtonSize"];

            // Y and height stay absolute so the overlay starts just below the toolbar row of
            // ButtonSize and fills the remaining height. Height changes on every resize, so this
            // cannot live in XAML.
            AbsoluteLayout.SetLayoutBounds(settings, new Rectangle(0, buttonSize, 1, Height - buttonSize));
            // Only X and width are proportional: X 0 and width 1 span the full page width.
            AbsoluteLayout.SetLayoutFlags(settings, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);

            if (Device.RuntimePlatform == Device.Android)
            {
                SetTableWidth();
            }
        }

        // navigate to the view, determined by viewName
        public void ToggleTo(string viewName)
        {
            menuLayout.ToggleTo(viewName, 0);
        }

        /// <summary>
        /// Returns true only when an open overlay was actually hidden, so a caller can tell whether
        /// the back press was consumed.
        /// </summary>
        public bool CloseSettings()
        {
            if (((ViewModel)Resources["cassyModel"]).SettingsVisible)
            {
                ((ViewModel)Resources["cassyModel"]).SettingsVisible = false;
                return true;
            }
            return false;
        }

        public bool Back()
        {
            // The save view handles the back button itself; otherwise back only closes settings,
            // and false means nothing was handled.
            if (menuLayout.CurrentView is LoadSaveView)
            {
                return loadSaveView.DeviceBackButtonPressed();
            }
            else // else close settings
            {
                return CloseSettings();
            }
        }

        // for Android: make the list get wider if it doesn't fit horizontally
        private void SetTableWidth()
        {
            // The table needs one label width per column plus 10. The list is stretched to the
            // page width when that is larger, otherwise the list overflows and the horizontal
            // ScrollView takes over.
            double optimalWidth = ((ViewModel)Resources["cassyModel"]).QuantitiesTuples.ColumnCount * ValuesCell.LabelWidth + 10;
            if (Width > optimalWidth)
            { // fit display
                tableListView.WidthRequest = Width - 10; // this ensures no jitterig at screen-boarders
            }
            else
            { // exceed display
                tableListView.WidthRequest = optimalWidth;
            }
        }
    }
}
