/*
 * Failure kinds for device communication, carried by an exception that holds only the kind and
 * leaves the message to the base default.
 */
using System;

namespace WELVAVEX.Communication
{
    public enum CommunicationError
    {
        READING,
        WRITING,
        USB_CANNOT_CLAIM,
        CANNOT_OPEN,
        BLUETOOTH_DISABLED,
        BLUETOOTH_NOT_SUPPORTED,
        USB_NOT_SUPPORTED,
        NETWORK_NOT_SUPPORTED,
        SERVER_CONNECTION_CLOSED,
        TIMEOUT,
        CassyCommunicationFailed
    }

    public class CommunicationException : Exception
    {
        private CommunicationError error;

        /// <summary>
        /// Reported through DeviceManager.ErrorDevice or thrown, for example CANNOT_OPEN by
        /// NetworkStreamIO.
        /// </summary>
        public CommunicationException(CommunicationError error)
            : base()
        {
            this.error = error;
        }

        public CommunicationError Error
        {
            get
            {
                return error;
            }
        }
    }
}
