/*
 * Finds CASSY devices on the network and keeps them listed in DeviceManager's tree while they keep
 * answering. A 5 s timer sends a CASSY? query over UDP to port 9002, and a receiver on port 9001
 * parses each reply into a WiFi DeviceNode. Reply counters in timerDict decide the listing: the
 * first reply adds the device on the UI thread, and each reply starts a 4 s wait after which the
 * device is removed if no newer reply arrived. Dispose stops the receiver and removes every device
 * this instance listed.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using Sockets.Plugin.Abstractions;
using Sockets.Plugin;
using System.Threading.Tasks;

namespace WELVAVEX.Communication
{
    public class CASSYDiscover : IDisposable
    {
        /// <summary>
        /// Seconds a device stays listed after its latest reply.
        /// </summary>
        private const int discoverTimeout = 4;

        private static int UDP_PORT = 9001;

        private NetworkIO networkio;

        private UdpSocketReceiver udpReceiver;

        /// <summary>
        /// Matches the reply's CASSY=type,version,name header; the comma before the name is
        /// optional and the name may be empty.
        /// </summary>
        private Regex packetPattern;

        /// <summary>
        /// Pulls a four-digit pin out of a JSON-like part of the reply; a reply without one gets an
        /// empty pin.
        /// </summary>
        private Regex pinPattern;

        private Regex websocketPattern;
        
        private Regex vncPattern;

        /// <summary>
        /// Replies whose websocket value is above this are ignored; with the default 0, only
        /// replies that lack the field, have an unparsable value or give 0 or less are kept.
        /// </summary>
        private int maxWebSocketCount;

        /// <summary>
        /// Same rule as maxWebSocketCount, applied to the vnc value.
        /// </summary>
        private int maxVncCount;

        /// <summary>
        /// Reply count per device, keyed with DeviceNode.Comparer so that the fresh node built from
        /// each packet finds the entry for the same device.
        /// </summary>
        private ConcurrentDictionary<DeviceNode, int> timerDict = new ConcurrentDictionary<DeviceNode, int>(new DeviceNode.Comparer());

        public CASSYDiscover(NetworkIO netio, int maxWebSocketCount = 0, int maxVncCount = 0)
        {
            {
                networkio = netio;
                this.maxWebSocketCount = maxWebSocketCount;
                this.maxVncCount = maxVncCount;
                packetPattern = new Regex(@"CASSY=(?<CASSYType>\d+),(?<HardwareVersion>\d+),?(?<Name>.*)");
                pinPattern = new Regex("{.*\"pin\":\"(\\d{4})\".*}");
                websocketPattern = new Regex("{.*\"websocket\":(\\d+).*}");
                vncPattern = new Regex("{.*\"vnc\":(\\d+).*}");

                // triggers search for known devices informing client about his existence
                var udpClient = new UdpSocketClient();
                // Returning true keeps the timer repeating every 5 s; CASSY_DISCOVER_ADDRESS
                // replaces the broadcast target when set.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(5000), () => {
                    udpClient.SendToAsync(Encoding.UTF8.GetBytes("CASSY?"), Environment.GetEnvironmentVariable("CASSY_DISCOVER_ADDRESS") ?? "255.255.255.255", 9002);
                    return true;
                });
            }

            udpReceiver = new UdpSocketReceiver();
            udpReceiver.MessageReceived += udpReceiver_MessageReceived;

            // Runs without being awaited, so the constructor returns before the port is bound.
            startListen();
        }

        /// <summary>
        /// Retries every second until the port binds, e.g. while another listener still holds 9001, or until
        /// the search is disposed.
        /// </summary>
        private async void startListen()
        {
            Boolean started;

            do
            {
                started = true;
                try
                {
                    await udpReceiver.StartListeningAsync(UDP_PORT);
                }
                catch (InvalidOperationException)
                {
                    started = false;
                }
                catch (Sockets.Plugin.Abstractions.SocketException)
                {
                    started = false;
                }
                // The pause also follows a successful bind, so the method ends a second later; the
                // loop condition stops retries once Dispose has cleared udpReceiver.
                await Task.Delay(1000);
            } while (!started && udpReceiver != null);
        }

        public async void udpReceiver_MessageReceived(object sender, UdpSocketMessageReceivedEventArgs args)
        {
            var udp = (UdpSocketReceiver)sender;

            string buffer = Encoding.UTF8.GetString(args.ByteData, 0, args.ByteData.Length);

            if (buffer != null)
            {
                Match packetMatch = packetPattern.Match(buffer);

                int CASSYType;
                // Groups.Count is the whole match plus the three named groups.
                if (packetMatch.Success && packetMatch.Groups.Count == 4 && Int32.TryParse(packetMatch.Groups["CASSYType"].Value, out CASSYType))
                {
                    Match wsMatch = websocketPattern.Match(buffer);
                    int wsPort;
                    // Example with maxWebSocketCount 0: a reply with "websocket":1 is dropped
                    // here, while one with "websocket":0 or no such field goes on.
                    if (!wsMatch.Success || !Int32.TryParse(wsMatch.Groups[1].Value, out wsPort) || wsPort <= maxWebSocketCount)
                    {
                        Match vncMatch = vncPattern.Match(buffer);
                        int vncPort;
                        if (!vncMatch.Success || !Int32.TryParse(vncMatch.Groups[1].Value, out vncPort) || vncPort <= maxVncCount)
                        {
                            string devName = packetMatch.Groups["Name"].Value;
                            string devAddress = args.RemoteAddress;
                            // Desc holds the sender's address and port as host:port, which
                            // NetworkStreamIO.OpenDevice splits on the colon to connect over TCP.
                            string devDesc = args.RemoteAddress + ":" + args.RemotePort;

                            Match pinMatch = pinPattern.Match(buffer);
                            string pin = pinMatch.Success ? pinMatch.Groups[1].Value : "";

                            DeviceNode node = new DeviceNode(NodeType.CASSY, ConnectionType.WiFi, devAddress, devName, devDesc, pin) { CASSYType = CASSYType };

                            // AddOrUpdate returns 0 only for a new entry, so the tree hears of a
                            // device once. Example: replies at 0 s and 2 s give counts 0 and 1;
                            // the first wait ends at 4 s with 0, and the second ends at 6 s with
                            // -1, which removes the device.
                            if (timerDict.AddOrUpdate(node, 0, (n, c) => c + 1) == 0)
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    DeviceManager.Instance.AddDevice(node);
                                });
                            }

                            // Timer

                            await Task.Delay(discoverTimeout * 1000);

                            // Every packet starts its own delay; the count drops below zero only
                            // when no packet arrived during the last window, e.g. one packet: 0 ->
                            // -1 after 4 s, so the device is removed.
                            // A stopped search leaves the tree to the next one.
                            if (udpReceiver != null && timerDict.AddOrUpdate(node, 0, (n, c) => c - 1) < 0)
                            {
                                // The key kept since the first reply is the instance that went
                                // into the tree, so DeviceRemoved reports that same object.
                                DeviceNode oldNode = timerDict.Keys.First(x => x.IsSameDevice(node));
                                
                                timerDict.TryRemove(node, out int _);

                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    DeviceManager.Instance.RemoveDevice(oldNode);
                                });
                            }
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            if (udpReceiver != null)
            {
                udpReceiver.StopListeningAsync().Wait();
                // Clearing the field ends startListen's retry loop and makes pending waits in the
                // handler skip removal.
                udpReceiver = null;
                // The devices this search listed go with it; a new search lists those it sees.
                foreach (DeviceNode node in timerDict.Keys)
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => DeviceManager.Instance.RemoveDevice(node));
            }
        }

        public void Close()
        {
            // Starts stopping the receiver without waiting and leaves the field set, so Dispose
            // can still do its cleanup later.
            udpReceiver.StopListeningAsync();
        }
    }
}
