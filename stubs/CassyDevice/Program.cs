// Plain stand-in for a CASSY device on loopback: it announces itself by UDP to 127.0.0.1:9001 every second
// (CASSY=<type>,<hw>,<name>, sent from the port it listens on by TCP), answers "CASSY?" and answers the
// request frames of the link (sequence byte in LAN mode, status byte 01, then the data of the command).
// Usage: CassyDevice --type 3 [--hw 1] [--name Name] [--pin 1234] [--port 0]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CassyDevice
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            string Get(string key, string def) => options.TryGetValue(key, out string v) ? v : def;

            using (var device = new CassyStandIn(int.Parse(Get("type", "3")), int.Parse(Get("hw", "1")), Get("name", "CASSY"), Get("pin", null), int.Parse(Get("port", "0"))))
            {
                device.Start();
                Console.WriteLine("CASSY stand-in type " + device.Type + " on 127.0.0.1:" + device.Port + ", Enter to stop");
                Console.ReadLine();
            }
        }
    }

    /// <summary>
    /// One device: announcement, query answer and the link on the same port.
    /// </summary>
    public class CassyStandIn : IDisposable
    {
        public const int AnnouncePort = 9001;
        public const int QueryPort = 9002;

        private readonly TcpListener listener;
        private readonly UdpClient udp;
        private UdpClient query;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// Payload length of each command the stand-in knows, and its reply data after the status byte.
        /// </summary>
        private readonly Dictionary<int, (int PayloadLength, Func<byte[], byte[]> Answer)> commands = new Dictionary<int, (int, Func<byte[], byte[]>)>();

        public int Type { get; }
        public int HardwareVersion { get; }
        public string Name { get; }
        public string Pin { get; }
        public int Port { get; }

        public CassyStandIn(int type, int hardwareVersion, string name, string pin = null, int port = 0)
        {
            Type = type;
            HardwareVersion = hardwareVersion;
            Name = name;
            Pin = pin;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));

            commands[0x01] = (0, p => new[] { (byte)Type, (byte)HardwareVersion });
        }

        public string Announcement => "CASSY=" + Type + "," + HardwareVersion + "," + Name + (Pin != null ? "{\"pin\":\"" + Pin + "\"}" : "");

        public void Start()
        {
            Task.Run(AnnounceLoop);
            Task.Run(AcceptLoop);
            try
            {
                query = new UdpClient();
                query.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                query.Client.Bind(new IPEndPoint(IPAddress.Any, QueryPort));
                Task.Run(QueryLoop);
            }
            catch (SocketException)
            {
                query = null;
            }
        }

        /// <summary>
        /// Stops announcing, answering and all links.
        /// </summary>
        public void Dispose()
        {
            stop.Cancel();
            listener.Stop();
            udp.Close();
            query?.Close();
            lock (clients)
                clients.ForEach(c => c.Close());
        }

        private void Announce()
        {
            byte[] data = Encoding.UTF8.GetBytes(Announcement);
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, AnnouncePort));
        }

        private async Task AnnounceLoop()
        {
            try
            {
                while (!stop.IsCancellationRequested)
                {
                    Announce();
                    await Task.Delay(1000, stop.Token);
                }
            }
            catch (Exception) { }
        }

        private async Task QueryLoop()
        {
            try
            {
                while (!stop.IsCancellationRequested)
                {
                    UdpReceiveResult r = await query.ReceiveAsync();
                    if (Encoding.UTF8.GetString(r.Buffer) == "CASSY?")
                        Announce();
                }
            }
            catch (Exception) { }
        }

        private async Task AcceptLoop()
        {
            try
            {
                while (!stop.IsCancellationRequested)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    lock (clients)
                        clients.Add(client);
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    while (true)
                    {
                        byte[] reply = ReadFrame(stream);
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception) { }
        }

        private static int Next(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        /// <summary>
        /// Reads one request frame ([1B FF] [1B 2x] 1B addr cmd [1B] payload, payload 1B doubled) and
        /// returns the reply, or null for a frame sent to all devices.
        /// </summary>
        private byte[] ReadFrame(Stream stream)
        {
            int sequence = -1, address, command;
            while (Next(stream) != 0x1B) { }
            address = Next(stream);
            while (true)
            {
                if (address >= 0x20 && address <= 0x3F)
                {
                    sequence = address;
                }
                else
                {
                    command = Next(stream);
                    if (command != 0x1B)
                        break;
                    int after = Next(stream);
                    if (address == 0xFF && after >= 0x20 && after <= 0x3F)
                    {
                        // 1B FF was the LAN marker, 1B 2x the sequence
                        sequence = after;
                    }
                    else
                    {
                        break;
                    }
                }
                while (Next(stream) != 0x1B) { }
                address = Next(stream);
            }

            bool known = commands.TryGetValue(command, out var handler);
            byte[] payload = new byte[known ? handler.PayloadLength : 0];
            for (int i = 0; i < payload.Length; i++)
            {
                payload[i] = (byte)Next(stream);
                if (payload[i] == 0x1B)
                    Next(stream);
            }
            if (address == 0)
            {
                if (known)
                    handler.Answer(payload);
                return null;
            }

            var reply = new List<byte>();
            if (sequence >= 0)
                reply.Add((byte)sequence);
            reply.Add(1);
            if (known)
                reply.AddRange(handler.Answer(payload));
            return reply.ToArray();
        }
    }
}
