/*
 * Three-level tree of Root, one SubIO node per connection kind, and the device nodes, kept by
 * DeviceManager. Every lookup walks the whole tree through Iter.
 */
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Communication
{
    public class DeviceTree
    {
        public DeviceNode Root { get; private set; }
        
        public IEnumerable<DeviceNode> Iter()
        {
            // Depth-first and pre-order; children are pushed in order, so siblings come out
            // last-first, and the enumeration is lazy.
            var nodes = new Stack<DeviceNode>(new[] { Root });

            while (nodes.Any())
            {
                DeviceNode node = nodes.Pop();

                yield return node;

                if (node.Children != null)
                {
                    foreach (var n in node.Children)
                    {
                        nodes.Push(n);
                    }
                }
            }
        }

        public bool HasAny()
        {
            bool ret = false;

            // True as soon as any connection kind holds a device.
            foreach(var sio in Root.Children)
            {
                if (sio.Children.Any())
                {
                    ret = true;
                }
            }

            return ret;
        }

        public bool Add(DeviceNode node)
        {
            // IsSameDevice is checked across the whole tree, so a device already under any branch
            // is refused.
            if (Iter().Any(x => x.IsSameDevice(node)) || node.IsBase)
            {
                return false;
            }

            if (node.IsSubIO)
            {
                Root.Add(node);
            }
            else
            {
                // First throws InvalidOperationException when no SubIO node of the device's
                // connection kind has been added yet.
                Iter().First(x => x.IsSubIO && x.ConnectionType == node.ConnectionType).Add(node);
            }

            return true;
        }

        public bool Remove(DeviceNode node)
        {
            if (!Iter().Any(x => x.IsSameDevice(node)) || node.IsBase)
            {
                return false;
            }
            
            if (node.IsSubIO)
            {
                Root.Remove(node);
            }
            else
            {
                Iter().First(x => x.IsSubIO && x.ConnectionType == node.ConnectionType).Remove(node);
            }

            return true;
        }

        public DeviceTree()
        {
            Root = new DeviceNode(NodeType.None, ConnectionType.None, null, null, null);
        }
    }
}
