/*
 * Holds the single app-wide DeviceTree and tells listeners when devices appear, disappear, open,
 * close or fail. The tree has Root, below it one SubIO node per connection kind whose Desc is the
 * AbstractIO for that kind, and below those the device nodes. Add and remove requests change the
 * tree first and raise events only when it changed. Open and close are passed to the AbstractIO of
 * the node's parent. Opened and closed events are posted to the Xamarin.Forms main thread, while
 * the other events fire on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WELVAVEX.Communication
{
    public sealed class DeviceManager
    {

        public static DeviceManager Instance { get; } = new DeviceManager();

        public DeviceTree Tree;

        public bool IsFinding = false;

        public event EventHandler<DeviceNode> DeviceAdded;

        public event EventHandler<DeviceNode> DeviceRemoved;

        public event EventHandler<CommunicationException> DeviceError;

        public event EventHandler<bool> DeviceTimeoutStatusChanged;

        private void OnDeviceAdded(DeviceNode dev)
        {
            var handler = DeviceAdded;
            if (handler != null)
            {
                handler(this, dev);
            }
        }

        private void OnDeviceRemoved(DeviceNode dev)
        {
            var handler = DeviceRemoved;
            if (handler != null)
            {
                handler(this, dev);
            }
        }

        public void ErrorDevice(CommunicationException err)
        {
            OnDeviceError(err);
        }

        private void OnDeviceError(CommunicationException err)
        {
            DeviceError?.Invoke(this, err);
        }

        /// <summary>
        /// Raises DeviceTimeoutStatusChanged with true; ResetTimeout raises it with false.
        /// </summary>
        public void SetTimeout()
        {
            DeviceTimeoutStatusChanged?.Invoke(this, true);
        }

        public void ResetTimeout()
        {
            DeviceTimeoutStatusChanged?.Invoke(this, false);
        }

        public event EventHandler<DeviceNode> DeviceOpened;

        public event EventHandler<DeviceNode> DeviceClosed;

        private void OnDeviceOpened(DeviceNode dev)
        {
            var handler = DeviceOpened;
            if (handler != null)
            {
                handler(this, dev);
            }
        }
        private void OnDeviceClosed(DeviceNode dev)
        {
            DeviceClosed?.Invoke(this, dev);
        }

        public DeviceManager()
        {
            Tree = new DeviceTree();
        }

        public void AddDevice(DeviceNode node)
        {
            // Tree.Add refuses duplicates and base nodes, so DeviceAdded fires once per device.
            if (Tree.Add(node))
            {
                OnDeviceAdded(node);
            }
        }

        public void RemoveDevice(DeviceNode node)
        {
            if (Tree.Remove(node))
            {
                OnDeviceRemoved(node);
            }
        }

        public async Task CloseAsync(DeviceNode node)
        {
            if (node.IsOpen)
            {
                // Nodes directly under Root are SubIO nodes, and Root's Desc holds no AbstractIO,
                // so these nodes are skipped.
                if (node == null || node.Parent == null || node.Parent.IsBase)
                {
                    return;
                }

                var io = (AbstractIO)node.Parent.Desc;

                // ConfigureAwait(false) lets the rest run off the UI thread, so the event is
                // posted back explicitly.
                await io.CloseDevice(node).ConfigureAwait(false);

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    OnDeviceClosed(node);
                });
            }
            
        }

        public async Task OpenAsync(DeviceNode node, int openTimeout_ms)
        {
            // SubIO nodes stand for connection kinds, not devices, so there is nothing to open.
            if (node == null || node.IsSubIO)
            {
                return;
            }

            var io = (AbstractIO)node.Parent.Desc;

            // Failures come out of here as exceptions; NetworkStreamIO throws
            // CommunicationException with CANNOT_OPEN when the TCP connect fails or times out.
            await io.OpenDevice(node, openTimeout_ms).ConfigureAwait(false);

            // An io that returns without setting Stream leaves a half-opened node, which
            // CloseAsync tidies; DeviceOpened is then not raised.
            if (node.Stream == null)
            {
                await CloseAsync(node).ConfigureAwait(false);
                return;
            }
            
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                OnDeviceOpened(node);
            });
        }

        public void AddSubIO(AbstractIO io)
        {
            var node = new DeviceNode(NodeType.SubIO, io.Connection, io.Connection.ToString(), io.Connection.ToString(), io);

            // Goes straight to Root instead of through Tree.Add, so no duplicate check is made and
            // DeviceAdded fires on every call.
            Tree.Root.Add(node);

            OnDeviceAdded(node);
        }

        public void RemoveSubIO(ConnectionType connection)
        {
            DeviceNode node = Tree.Iter().FirstOrDefault(x => x.IsSubIO && x.ConnectionType == connection);

            if (node != null)
            {
                // The devices go first, each with its own DeviceRemoved, before the SubIO node
                // itself is removed.
                RemoveAllDevices((x) => x.ConnectionType == connection);
                Tree.Root.Remove(node);

                ((AbstractIO)node.Desc).CloseDevice(node);

                OnDeviceRemoved(node);
            }
        }

        public void ForEachLocalDevice(Action<DeviceNode> f)
        {
            // Visits every SubIO branch except WiFi.
            foreach (DeviceNode n in Tree.Iter().Where(x => x.IsSubIO && x.ConnectionType != ConnectionType.WiFi))
            {
                foreach (DeviceNode m in n.Children)
                {
                    f.Invoke(m);
                }
            }
        }

        public void RemoveAllDevices(Predicate<DeviceNode> f)
        {
            // Only the device level, two steps below Root, is searched; DeviceRemoved is raised
            // inside RemoveAll for each match, and null entries stay in place.
            foreach (DeviceNode n in Tree.Root.Children)
            {
                n.Children.RemoveAll(new Predicate<DeviceNode>((x) => {
                    if (x != null && f(x))
                    {
                        OnDeviceRemoved(x);
                        return true;
                    }
                    return false;
                }));
            }
        }

        public AbstractIO FirstSubIO(ConnectionType type)
        {
            DeviceNode n = Tree.Iter().FirstOrDefault(x => x.IsSubIO && x.ConnectionType == type);

            if (n != null)
            {
                return (AbstractIO)n.Desc;
            }

            return null;
        }

        public DeviceNode FindSimilar(DeviceNode node)
        {
            if (node.ConnectionType != ConnectionType.WiFi)
            {
                return node;
            }

            // Example: a CASSY found over WiFi maps to the local node with the same Id, such as
            // its USB or Bluetooth node; the result is null when the device has no local link.
            return Tree.Iter().FirstOrDefault(x => x.ConnectionType != ConnectionType.WiFi && x.Id == node.Id);
        }
    }
}
