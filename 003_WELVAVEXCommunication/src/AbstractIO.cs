/*
 * Contract each connection kind implements, so DeviceManager can search for devices and open or
 * close them through the SubIO node whose Desc holds the implementation.
 */
using System.Threading.Tasks;

namespace WELVAVEX.Communication
{
    public abstract class AbstractIO
    {
        public abstract ConnectionType Connection { get; }

        public abstract bool IsConnecting { get; }
        
        public abstract void StartDeviceSearch();

        public abstract void StopDeviceSearch();

        public abstract Task OpenDevice(DeviceNode dev, int openTimeout_ms);
        
        public abstract Task CloseDevice(DeviceNode dev);
    }
}
