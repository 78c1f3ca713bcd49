// Plain stand-in for a CASSY device on loopback: it announces itself by UDP to 127.0.0.1:9001 every second
// (CASSY=<type>,<hw>,<name>, sent from the port it listens on by TCP), answers "CASSY?" and answers the
// request frames of the link (sequence byte in LAN mode, status byte 01, then the data of the command).
// Usage: CassyDevice --type 3 [--hw 1] [--name Name] [--pin 1234] [--port 0]
//        [--in A=2.5] [--in B=sine:1.5:50[:offset[:phase°[:decay]]]] [--in C=ramp:offset:slope[:square]] [--box A=524044|none]
//        [--serial N] [--fw N] [--rom N] [--leds N] [--board N] [--dut 7100002]
// It stands in for Sensor (1), Sensor2 (3), Mobile2 (28), Power Analyser (40), Machine Test (43), X-ray (48),
// Power (2) and Micro (16, 17, 20, 23) devices. Every reply is computed from these inputs when it is asked
// (Device.cs). --in gives the signal of an input: keys A..D; AI..DI the current channel, AF..DF timer input F,
// A2/A3 the second and third value of a box, N speed, K and NTC the type K socket. --box gives the sensor box
// an input reports (GetSensorBox); the others the identity words (serial number, firmware and ROM version,
// LED scheme, extension board byte, machine id).
using System;
using System.Collections.Generic;
using System.Globalization;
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
            using (var device = CassyStandIn.FromArgs(args))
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
    public partial class CassyStandIn : IDisposable
    {
        public const int AnnouncePort = 9001;
        public const int QueryPort = 9002;

        private readonly TcpListener listener;
        private readonly UdpClient udp;
        private UdpClient query;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Dictionary<int, byte[]> received = new Dictionary<int, byte[]>();

        /// <summary>
        /// Payload length of each command the stand-in knows (-1: a sample stream ended by 0x20), and its reply
        /// data after the status byte.
        /// </summary>
        private readonly Dictionary<int, (int PayloadLength, Handler Answer)> commands = new Dictionary<int, (int, Handler)>();

        public int Type { get; }
        /// <summary>
        /// The type announced by UDP; the type query answers Type.
        /// </summary>
        public int AnnouncedType { get; set; }
        public int HardwareVersion { get; }
        public string Name { get; }
        public string Pin { get; }
        public int Port { get; }

        /// <summary>
        /// inputs: signal per input key (see Signal.Parse), boxes: sensor box per input ("A", "B"; -1 none).
        /// </summary>
        public CassyStandIn(int type, int hardwareVersion, string name, string pin = null, int port = 0,
            IDictionary<string, string> inputs = null, IDictionary<string, int> boxes = null)
        {
            Type = AnnouncedType = type;
            HardwareVersion = hardwareVersion;
            Name = name;
            Pin = pin;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));

            foreach (var input in inputs ?? new Dictionary<string, string>())
                SetInput(input.Key, input.Value);
            foreach (var box in boxes ?? new Dictionary<string, int>())
                SetBox(box.Key, box.Value);
            AddCommands();
        }

        /// <summary>
        /// Builds a stand-in from command line arguments (see the file header).
        /// </summary>
        public static CassyStandIn FromArgs(string[] args)
        {
            var options = new Dictionary<string, string>();
            var inputs = new Dictionary<string, string>();
            var boxes = new Dictionary<string, int>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string key = args[i].TrimStart('-'), value = args[i + 1];
                string[] pair = value.Split(new[] { '=' }, 2);
                if (key == "in")
                    inputs[pair[0]] = pair[1];
                else if (key == "box")
                    boxes[pair[0]] = pair[1] == "none" ? -1 : int.Parse(pair[1], CultureInfo.InvariantCulture);
                else
                    options[key] = value;
            }
            string Get(string key, string def) => options.TryGetValue(key, out string v) ? v : def;
            int Number(string key, int def) => int.Parse(Get(key, def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

            var device = new CassyStandIn(Number("type", 3), Number("hw", 1), Get("name", "CASSY"), Get("pin", null), Number("port", 0), inputs, boxes);
            device.SerialNumber = Number("serial", device.SerialNumber);
            device.FirmwareVersion = Number("fw", device.FirmwareVersion);
            device.RomVersion = Number("rom", device.RomVersion);
            device.LedScheme = Number("leds", device.LedScheme);
            device.BoardStatus = Number("board", device.BoardStatus);
            device.Dut = Get("dut", null);
            return device;
        }

        /// <summary>
        /// The payload of the last frame of a command the stand-in answered, or null.
        /// </summary>
        public byte[] LastPayload(int command)
        {
            lock (sync)
                return received.TryGetValue(command, out byte[] payload) ? payload : null;
        }

        public string Announcement => "CASSY=" + AnnouncedType + "," + HardwareVersion + "," + Name + (Pin != null ? "\n{\"pin\":\"" + Pin + "\"}" : "");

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
        /// One payload byte: a doubled 1B stands for one.
        /// </summary>
        private static int NextPayload(Stream stream)
        {
            int b = Next(stream);
            if (b == 0x1B)
                Next(stream);
            return b;
        }

        /// <summary>
        /// Reads one request frame ([1B FF] [1B 2x] 1B addr cmd [1B] payload, payload 1B doubled) and
        /// returns the reply, or null for a frame sent to all devices, to another device of a cascade
        /// (this one is the first, address FF) or for a command answered by nothing (reset, watchdog).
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
            var payload = new List<byte>();
            if (known && handler.PayloadLength < 0)
            {
                // a sample stream: tokens of one to three bytes as the oscilloscope sends them, ended by 0x20
                for (int b; (b = NextPayload(stream)) != 0x20; )
                {
                    payload.Add((byte)b);
                    for (int more = (b & 0xE0) == 0 || (b & 0xF8) == 0x38 ? 1 : b == 0x30 ? 2 : 0; more > 0; more--)
                        payload.Add((byte)NextPayload(stream));
                }
            }
            for (int i = 0; i < (known ? handler.PayloadLength : 0); i++)
                payload.Add((byte)NextPayload(stream));
            if (address != 0 && address != 0xFF)
                return null;

            var answer = new Reply();
            if (known)
                lock (sync)
                {
                    handler.Answer(payload.ToArray(), answer);
                    received[command] = payload.ToArray();
                }
            if (address == 0 || command == 0x00 || command == 0x0D)
                return null;

            var reply = new List<byte>();
            if (sequence >= 0)
                reply.Add((byte)sequence);
            reply.Add((byte)answer.Status);
            reply.AddRange(answer.Data);
            return reply.ToArray();
        }
    }
}
