using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELVAVEX.Communication
{
    /// <summary>
    /// A node in a tree of devices: each node knows its Parent and Children, and it raises
    /// PropertyChanged for its open and opening states.
    /// </summary>
    public class DeviceNode : EventArgs, INotifyPropertyChanged
    {
        private DeviceStream stream = null;
        public ConnectionType ConnectionType;
        private bool isOpening = false;

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Setting a different stream notifies "IsOpen" rather than "Stream", because IsOpen is
        /// computed from this stream.
        /// </summary>
        public DeviceStream Stream
        {
            get { return stream; }
            set { if (stream != value) { stream = value; OnPropertyChanged("IsOpen"); } }
        }

        public DeviceNode Parent { get; set; }
        public List<DeviceNode> Children { get; set; }
        public object Desc { get; set; }
        public int HardwareVersion { get; set; }
        public int CASSYType { get; set; }
        public NodeType NodeType { get; private set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Pin { get; set; }

        /// <summary>
        /// Children always starts as an empty list here. Pin defaults to an empty string, while id,
        /// name and desc default to null.
        /// </summary>
        public DeviceNode(NodeType type, ConnectionType connection, string id = null, string name = null, object desc = null, string pin = "")
        {
            Children = new List<DeviceNode>();
            NodeType = type;
            ConnectionType = connection;
            Id = id;
            Name = name;
            Desc = desc;
            Pin = pin;
        }

        public override string ToString()
        {
            return NodeType.ToString() + " " + ConnectionType + " " + Id + " " + Name;
        }

        /// <summary>
        /// Identity rests on only four fields: NodeType, ConnectionType, Id and Name. Desc, Pin,
        /// versions and the stream are ignored.
        /// </summary>
        public bool IsSameDevice(DeviceNode other)
        {
            if (NodeType == other.NodeType
                && ConnectionType == other.ConnectionType
                && Id == other.Id
                && Name == other.Name)
                return true;

            return false;
        }

        /// <summary>
        /// Matches IsSameDevice for use in hashed collections. The hash concatenates the same four
        /// fields, so any two nodes that compare equal also hash equally.
        /// </summary>
        public class Comparer : EqualityComparer<DeviceNode>
        {
            public override bool Equals(DeviceNode x, DeviceNode y)
            {
                return x.IsSameDevice(y);
            }

            public override int GetHashCode(DeviceNode obj)
            {
                return (obj.NodeType.ToString() + obj.ConnectionType + obj.Id + obj.Name).GetHashCode();
            }
        }

        /// <summary>
        /// Leaves Children null, so Children must be assigned before Add or Remove is called.
        /// </summary>
        public DeviceNode() { }

        /// <summary>
        /// Links both ways and returns the added node for chaining. Duplicates are not checked.
        /// </summary>
        public DeviceNode Add(DeviceNode node)
        {
            node.Parent = this;
            Children.Add(node);
            return node;
        }

        public bool HasSameConnectionPort(DeviceNode node)
        {
            // Desc is compared by object reference. For a WiFi node, the port also matches when
            // this Id equals the other node's Desc as text.
            return Desc == node.Desc
                || (ConnectionType == ConnectionType.WiFi && Id == node.Desc.ToString());
        }

        public void Remove(DeviceNode node)
        {
            // Every child matching by IsSameDevice is removed, including duplicates.
            Children.RemoveAll(x => x.IsSameDevice(node));
        }

        public bool IsOpen
        {
            get { return Stream != null && Stream.IsOpen; }
        }

        public bool IsOpening
        {
            get { return isOpening; }
            set { if (isOpening != value) { isOpening = value; OnPropertyChanged("IsOpening"); } }
        }

        public bool IsBase
        {
            get { return ConnectionType == ConnectionType.None && NodeType == NodeType.None; }
        }

        public bool IsSubIO
        {
            get { return ConnectionType != ConnectionType.None && NodeType == NodeType.SubIO; }
        }

        /// <summary>
        /// Among CASSY nodes, IsLocalDev and IsNetworkDev are exclusive, split only on whether the
        /// connection is WiFi.
        /// </summary>
        public bool IsLocalDev
        {
            get { return ConnectionType != ConnectionType.WiFi && NodeType == NodeType.CASSY; }
        }

        public bool IsNetworkDev
        {
            get { return ConnectionType == ConnectionType.WiFi && NodeType == NodeType.CASSY; }
        }
    }
}
