/*
 * Opens and closes TCP connections for WiFi device nodes, turning a node's host:port Desc into a
 * NetworkStream stored on the node.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using System.Text;
using Sockets.Plugin;

namespace WELVAVEX.Communication
{
    public class NetworkStreamIO
    {
        public Task worker;
        
        DeviceStream Stream;

        public enum Modi { Local, Streaming };

        public bool HasClient;
        
        public NetworkStreamIO()
        {
            HasClient = false;
        }

        public void Close()
        {
        }

        public void PrintByteArray(string pref, byte[] bytes, int length)
        {
            StringBuilder sb = new StringBuilder("byte[] { ");
            for(int i=0; i<length; i++)
            {
                sb.Append(bytes[i].ToString() + ", ");
            }
            sb.Append("}");
        }

        public async Task OpenDevice(DeviceNode node, int timeout_ms)
        {
            // IsOpening is true only while the connect runs; the failure path and the success path
            // both reset it.
            node.IsOpening = true;

            string[] address = ((string)node.Desc).Split(':');

            TcpSocketClient client;

            try
            {
                client = new TcpSocketClient();

                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                // The connect is cancelled after timeout_ms; a cancellation, a malformed Desc or a
                // refused connection all end in CANNOT_OPEN.
                cancellationTokenSource.CancelAfter(timeout_ms);

                await client.ConnectAsync(address[0], Int32.Parse(address[1]), cancellationToken: cancellationTokenSource.Token);
            }
            catch (Exception)
            {
                node.IsOpening = false;
                throw new CommunicationException(CommunicationError.CANNOT_OPEN);
            }

            Stream = new NetworkStream(client);
            node.Stream = Stream;
            node.IsOpening = false;
        }

        public async Task CloseDevice(DeviceNode node)
        {
            if (node.Stream != null)
            {
                try
                {
                    // Any error while disconnecting is swallowed, and the node then keeps its
                    // Stream.
                    await ((NetworkStream)node.Stream).Close();
                    node.Stream = null;
                }
                catch (Exception)
                { }
            }
        }
    }
}
