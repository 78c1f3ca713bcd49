using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// The DeviceChanged event is declared here but never raised in this class.
    /// </summary>
    public class DeviceClassNotifier
    {
        #region Public methods

        /// <summary>
        /// Occurs when a device changed.
        /// </summary>
        public event EventHandler<DeviceChangedEventArgs> DeviceChanged;

        /// <summary>
        /// Disposes the class.
        /// </summary>
        public void Dispose() 
        {
        }
        #endregion
    }

    /// <summary>
    /// Represents a HID device changed notifier.
    /// </summary>
    public class HidDeviceClassNotifier : DeviceClassNotifier
    {
    }
}
