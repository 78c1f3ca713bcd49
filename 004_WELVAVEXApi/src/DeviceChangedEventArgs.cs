using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Contains the device changed event.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        private DeviceChangedType eventType;
        private string devicePath;

        /// <summary>
        /// Gets the type of the event in the device.
        /// </summary>
        public DeviceChangedType EventType
        {
            get { return this.eventType; }
        }

        /// <summary>
        /// Gets the path that holds the device.
        /// </summary>
        public string DevicePath
        {
            get { return this.devicePath; }
        }

        /// <summary>
        /// Create an new instance of the <see cref="DeviceChangedEventArgs"/> class.
        /// </summary>
        /// <param name="eventType">The type of the event.</param>
        /// <param name="devicePath">The path to the device.</param>
        public DeviceChangedEventArgs(DeviceChangedType eventType, string devicePath)
        {
            this.eventType = eventType;
            this.devicePath = devicePath;
        }

        /// <summary>
        /// Checks whether the given device path matches the device path in this event args.
        /// This method checks for an equality of the device path strings.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool DeviceMatches(string device)
        {
            // The comparison ignores case, so paths that differ only in letter case match. Two
            // null paths also match, and null against any other path does not.
            return string.Compare(this.DevicePath, device, StringComparison.OrdinalIgnoreCase) == 0;
        }
     }
}
