using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using WELVAVEX.Communication;

namespace WELVAVEX.Api
{
    /// <summary>
    /// The link of one head unit. Its only transport is the stream of a DeviceNode that
    /// DeviceManager has opened; this class neither opens nor owns a port of its own. The serial
    /// and USB settings are kept as plain values for the devices and files that carry them.
    /// </summary>
    public class UsbSerial : Component
    {
        DeviceNode node;

        /// <summary>
        /// The node whose stream carries the requests. A WiFi node speaks the LAN frame (marker
        /// and sequence byte), so setting one switches Connection to Lan.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DeviceNode Node
        {
            get => node;
            set
            {
                node = value;
                if (node != null && node.ConnectionType == ConnectionType.WiFi) Connection = Connection.Lan;
            }
        }

        [Browsable(false)]
        public virtual bool IsOpen => node != null && node.IsOpen;

        [Browsable(false)]
        public Connection Connection { get; set; }

        [Browsable(false)]
        public Pids Pid { get; set; }

        /// <summary>"USB", "COMx" or "/dev/tty…".</summary>
        [Browsable(false)]
        public string CommPort { get; set; }

        /// <summary>The node's description, for a WiFi node "ip:port".</summary>
        [Browsable(false)]
        public string DevicePath => node?.Desc as string;

        /// <summary>None of the links here carries a data-logger drive, so this is null.</summary>
        [Browsable(false)]
        public string DriveName => null;

        [Browsable(false)]
        public long BluetoothAddress { get; set; }

        [Browsable(false)]
        public bool FullDuplex { get; set; }

        /// <summary>
        /// Above 0, every request starts on an empty input: a reply that came after its timeout
        /// would otherwise be read as the reply to the next request.
        /// </summary>
        [Browsable(false)]
        public int ResyncTimeout { get; set; }

        [Browsable(false)]
        public int BaudRate { get; set; }

        [Browsable(false)]
        public int DataBits { get; set; } = 8;

        [Browsable(false)]
        public Parity Parity { get; set; }

        [Browsable(false)]
        public bool DtrEnable { get; set; }

        [Browsable(false)]
        public bool RtsEnable { get; set; }

        [Browsable(false)]
        public int UsbInReportSize { get; set; }

        [Browsable(false)]
        public int UsbOutReportSize { get; set; }

        /// <summary>Set while the USB link idles; the next reply then gets 1000 ms more.</summary>
        [Browsable(false)]
        public bool UsbIdle { get; set; }

        /// <summary>
        /// Pause in ms after each byte sent, for devices that are busy sampling.
        /// </summary>
        [Browsable(false)]
        protected virtual int TxdDelay { get; set; }

        public event EventHandler DeviceChanged;


        public UsbSerial(IContainer container)
        {
            container?.Add(this);
        }


        /// <summary>
        /// The node is opened by DeviceManager, so this only reports whether it is open.
        /// </summary>
        public virtual bool Open()
        {
            return IsOpen;
        }


        /// <summary>
        /// Closes the link through DeviceManager, which raises DeviceClosed. The node stays set, so
        /// its owner can still tell which device it was.
        /// </summary>
        public virtual void Close()
        {
            if (node != null && node.IsOpen) _ = DeviceManager.Instance.CloseAsync(node);
        }


        /// <summary>
        /// Moves the link of other to this instance. other is left without a node, so disposing it
        /// sends nothing to the device.
        /// </summary>
        public void TakePortFrom(UsbSerial other)
        {
            Connection       = other.Connection;
            CommPort         = other.CommPort;
            BluetoothAddress = other.BluetoothAddress;
            Node             = other.Node;
            other.Node       = null;
        }


        /// <summary>
        /// Returns the bytes received so far, at most maxLength, or 0; the stream waits at most a
        /// few ms for them.
        /// </summary>
        public virtual int Read(byte[] buffer, int offset, int maxLength)
        {
            DeviceStream stream = node?.Stream;
            return stream == null ? 0 : stream.Read(buffer, offset, maxLength);
        }


        public void Write(byte[] buffer, int length)
        {
            Write(buffer, 0, length);
        }


        protected virtual void Write(byte[] buffer, int offset, int length)
        {
            DeviceStream stream = node?.Stream;
            if (stream == null) return;

            if (ResyncTimeout > 0) stream.DiscardInBuffer();

            if (TxdDelay <= 0)
            {
                stream.Write(buffer, offset, length);
                return;
            }
            for (int i = 0; i < length; i++)
            {
                stream.Write(buffer, offset + i, 1);
                Thread.Sleep(TxdDelay);
            }
        }


        protected void OnDeviceChanged()
        {
            DeviceChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
