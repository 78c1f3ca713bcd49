/*
 * WiFi connection kind: device search is handed to a CASSYDiscover instance, and opening or
 * closing is handed to a NetworkStreamIO.
 */
using System.Threading.Tasks;

namespace WELVAVEX.Communication
{
    public class NetworkIO : AbstractIO
    {
        NetworkStreamIO tcp;

        public static NetworkIO GetInstance
        {
            get
            {
                // Null until a NetworkIO has been registered through DeviceManager.AddSubIO.
                return (NetworkIO)DeviceManager.Instance.FirstSubIO(ConnectionType.WiFi);
            }
        }

        public CASSYDiscover discover;
        
        public bool HasClient
        {
            get
            {
                return tcp.HasClient;
            }
        }

        public override ConnectionType Connection { get { return ConnectionType.WiFi; } }

        public override bool IsConnecting { get { return false; } }

        public override void StartDeviceSearch()
        {
            // CASSYDiscover starts listening and its query timer in its constructor, so the search
            // begins at once.
            discover = new CASSYDiscover(this);
        }
        
        public override void StopDeviceSearch()
        {
            if (discover != null)
            {
                discover.Dispose();
                discover = null;
            }
        }

        public override Task OpenDevice(DeviceNode node, int openTimeout_ms)
        {
            return tcp.OpenDevice(node, openTimeout_ms);
        }

        public override Task CloseDevice(DeviceNode node)
        {
            // Closing the WiFi SubIO node itself also stops the discovery receiver.
            if (node.IsSubIO && node.ConnectionType == ConnectionType.WiFi && discover != null)
            {
                discover.Close();
            }
            
            return tcp.CloseDevice(node);
        }

        public NetworkIO()
            : base()
        {
            tcp = new NetworkStreamIO();
        }
    }
}
