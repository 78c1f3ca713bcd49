/*
 * Splits the bound device list into devices with a PIN and devices without one, and rebuilds both
 * lists on the main thread whenever the list changes. Properties derived from OpenCassy are
 * recomputed on read. Their change notifications are raised by hand when OpenCassy or the list
 * changes. The PIN entry enables the connect button only while its text matches a device's PIN.
 * Connecting runs OpenCASSYCommand and clears the entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using WELVAVEX.Api;
using WELVAVEX.Communication;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    /// <summary>
    /// The connected device and the devices found. A device with a PIN is connected by entering
    /// its PIN; the others are tapped in the list. Both run OpenCASSYCommand with the device.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceListView : ContentView
    {
        /// <summary>
        /// Setting DeviceList moves the CollectionChanged subscription to the new collection and
        /// rebuilds the split lists at once.
        /// </summary>
        public static readonly BindableProperty DeviceListProperty =
            BindableProperty.Create("DeviceList", typeof(ObservableCollection<DeviceNode>), typeof(DeviceListView), null, propertyChanged: OnDeviceListChanged);

        public static readonly BindableProperty RequestedCASSYProperty =
            BindableProperty.Create("RequestedCASSY", typeof(CASSYTypes), typeof(DeviceListView), CASSYTypes.None);

        /// <summary>
        /// CassyConnected, NameAndType and ShowDevices derive from this, so a change notifies all
        /// three.
        /// </summary>
        public static readonly BindableProperty OpenCassyProperty =
            BindableProperty.Create("OpenCassy", typeof(DeviceNode), typeof(DeviceListView), null, propertyChanged: OnOpenCassyChanged);

        public static readonly BindableProperty OpenCASSYCommandProperty =
            BindableProperty.Create("OpenCASSYCommand", typeof(ICommand), typeof(DeviceListView), null);

        public DeviceListView()
        {
            InitializeComponent();
        }

        public ObservableCollection<DeviceNode> DeviceList
        {
            get { return (ObservableCollection<DeviceNode>)GetValue(DeviceListProperty); }
            set { SetValue(DeviceListProperty, value); }
        }

        /// <summary>
        /// Type of device the current settings are for; the list marks devices of other types.
        /// </summary>
        public CASSYTypes RequestedCASSY
        {
            get { return (CASSYTypes)GetValue(RequestedCASSYProperty); }
            set { SetValue(RequestedCASSYProperty, value); }
        }

        public DeviceNode OpenCassy
        {
            get { return (DeviceNode)GetValue(OpenCassyProperty); }
            set { SetValue(OpenCassyProperty, value); }
        }

        public ICommand OpenCASSYCommand
        {
            get { return (ICommand)GetValue(OpenCASSYCommandProperty); }
            set { SetValue(OpenCASSYCommandProperty, value); }
        }

        /// <summary>
        /// False while no device is connected or found; then the help on connecting is shown.
        /// </summary>
        public bool ShowDevices
        {
            // This property is computed and not bindable; bindings see changes only through the
            // OnPropertyChanged calls.
            get { return CassyConnected || (DeviceList != null && DeviceList.Count > 0); }
        }

        public bool CassyConnected
        {
            get { return OpenCassy != null; }
        }

        public string NameAndType
        {
            get { return OpenCassy == null ? string.Empty : CASSYTypeName.TypeAndNameToString((CASSYTypes)OpenCassy.CASSYType, OpenCassy.Name); }
        }

        /// <summary>
        /// These two collections are cleared and refilled in place, so bindings to them stay
        /// attached.
        /// </summary>
        public ObservableCollection<DeviceNode> DevicesWithPin { get; } = new ObservableCollection<DeviceNode>();

        public ObservableCollection<DeviceNode> DevicesWithoutPin { get; } = new ObservableCollection<DeviceNode>();

        static void OnDeviceListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DeviceListView)bindable;
            if (oldValue != null)
                ((ObservableCollection<DeviceNode>)oldValue).CollectionChanged -= view.DeviceList_CollectionChanged;
            if (newValue != null)
                ((ObservableCollection<DeviceNode>)newValue).CollectionChanged += view.DeviceList_CollectionChanged;
            // Null event arguments are fine here because the handler ignores them and always
            // rebuilds from the whole DeviceList.
            view.DeviceList_CollectionChanged(newValue, null);
        }

        static void OnOpenCassyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (DeviceListView)bindable;
            view.OnPropertyChanged(nameof(CassyConnected));
            view.OnPropertyChanged(nameof(NameAndType));
            view.OnPropertyChanged(nameof(ShowDevices));
        }

        /// <summary>
        /// Sorts the devices into those with and those without a PIN, keeping their order.
        /// </summary>
        void DeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A snapshot array is taken so the loop does not enumerate DeviceList while it is
                // being changed; a null list gives empty results.
                var devices = DeviceList == null ? new DeviceNode[0] : DeviceList.ToArray();
                DevicesWithPin.Clear();
                DevicesWithoutPin.Clear();
                foreach (var device in devices)
                    (string.IsNullOrEmpty(device.Pin) ? DevicesWithoutPin : DevicesWithPin).Add(device);
                // Joins the names of the devices with a PIN, e.g. "A, B".
                cassysWithPinLabel.Text = string.Join(", ", DevicesWithPin.Select(x => x.Name));
                // A device matching the typed PIN may have appeared or gone, so the button state
                // is checked again.
                pinEntry_TextChanged(pinEntry, null);
                OnPropertyChanged(nameof(ShowDevices));
            });
        }

        DeviceNode DeviceOfPin
        {
            // Exact text match, first hit wins. An empty or null entry matches nothing, since
            // every device here has a non-empty Pin.
            get { return DevicesWithPin.FirstOrDefault(x => x.Pin == pinEntry.Text); }
        }

        void pinEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            pinConnectButton.IsEnabled = DeviceOfPin != null;
        }

        void pinEntry_Completed(object sender, EventArgs e)
        {
            // Pressing Enter in the entry goes through the same checks as the button.
            pinConnectButton_Clicked(sender, e);
        }

        void pinConnectButton_Clicked(object sender, EventArgs e)
        {
            var device = DeviceOfPin;
            // Checked again here because the list or the command may have changed since the button
            // was enabled.
            if (device != null && OpenCASSYCommand != null && OpenCASSYCommand.CanExecute(device))
            {
                OpenCASSYCommand.Execute(device);
                // The entry is cleared only after a run, so a PIN that is not accepted stays in
                // the entry.
                pinEntry.Text = string.Empty;
            }
        }
    }
}
