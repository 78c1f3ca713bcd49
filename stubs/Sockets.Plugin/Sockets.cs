// Stand-in for the socket package (rda.SocketsForPCL), which the registry does not serve: the members
// that WELVAVEX.Communication calls, over System.Net.Sockets.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Sockets.Plugin.Abstractions
{
    public class SocketException : Exception
    {
        public SocketException(Exception inner) : base(inner.Message, inner) { }
    }
}

namespace Sockets.Plugin
{
    public class TcpSocketClient
    {
        private readonly TcpClient client = new TcpClient();

        public Stream ReadStream { get; private set; }

        public Stream WriteStream { get; private set; }

        /// <summary>
        /// The secure argument is ignored here and the link always stays a plain TCP stream, unlike
        /// the real package, which wraps the connection in an SSL stream when secure is true.
        /// </summary>
        public async Task ConnectAsync(string address, int port, bool secure = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (cancellationToken.Register(() => client.Close()))
            {
                try
                {
                    await client.ConnectAsync(address, port).ConfigureAwait(false);
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            ReadStream = WriteStream = client.GetStream();
        }

        public Task DisconnectAsync()
        {
            client.Close();
            return Task.CompletedTask;
        }
    }

    public class UdpSocketClient
    {
        private readonly UdpClient client = new UdpClient { EnableBroadcast = true };

        public Task SendToAsync(byte[] data, string address, int port)
        {
            return client.SendAsync(data, data.Length, address, port);
        }
    }

    public class UdpSocketMessageReceivedEventArgs : EventArgs
    {
        public UdpSocketMessageReceivedEventArgs(string remoteAddress, string remotePort, byte[] byteData)
        {
            RemoteAddress = remoteAddress;
            RemotePort = remotePort;
            ByteData = byteData;
        }

        public string RemoteAddress { get; }

        public string RemotePort { get; }

        public byte[] ByteData { get; }
    }

    public class UdpSocketReceiver
    {
        private UdpClient client;

        public event EventHandler<UdpSocketMessageReceivedEventArgs> MessageReceived;

        public Task StartListeningAsync(int port)
        {
            if (client != null)
                throw new InvalidOperationException("Already listening.");
            try
            {
                client = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new Abstractions.SocketException(e);
            }
            Task.Run(() => ReceiveLoop(client));
            return Task.CompletedTask;
        }

        public Task StopListeningAsync()
        {
            client?.Close();
            client = null;
            return Task.CompletedTask;
        }

        private async Task ReceiveLoop(UdpClient udp)
        {
            try
            {
                while (true)
                {
                    UdpReceiveResult result = await udp.ReceiveAsync().ConfigureAwait(false);
                    MessageReceived?.Invoke(this, new UdpSocketMessageReceivedEventArgs(
                        result.RemoteEndPoint.Address.ToString(), result.RemoteEndPoint.Port.ToString(), result.Buffer));
                }
            }
            catch (ObjectDisposedException) { }
            catch (System.Net.Sockets.SocketException) { }
        }
    }
}
