/*
 * Stand-in for the maker's library De.Lantavo.BroadcastSearch, which no registry serves. It holds
 * only the members that the program calls, written from those callers. An agent is an SNMP agent
 * that answered a Get of its name, description, device description, serial number and MAC address.
 * Setting: the environment variable SNMP_BROADCAST_ADDRESS names the address that discovery probes
 * (default 255.255.255.255); the port follows Dart.Snmp's SNMP_AGENT_PORT setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dart.Snmp;

namespace De.Lantavo.BroadcastSearch
{
    public class LantavoDorrelorAgent
    {
        private byte[] _uniqueId;
        private byte[] _macAddress;

        public string IpAddress { get; set; }
        public string HostName { get; set; }
        public string DisplayName { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string SnmpCommunity { get; set; }

        public byte[] GetMacAddress() { return _macAddress; }

        /// <summary>The unique id is the agent's MAC address.</summary>
        public byte[] GetUniqueId() { return _uniqueId; }

        public void SetUniqueId(byte[] id) { _uniqueId = id; }

        public string UniqueString()
        {
            return _uniqueId == null ? string.Empty : BitConverter.ToString(_uniqueId).Replace("-", string.Empty);
        }

        public static byte[] GetIdFromIdString(string idString)
        {
            return Enumerable.Range(0, idString.Length / 2).Select(i => Convert.ToByte(idString.Substring(i * 2, 2), 16)).ToArray();
        }

        public static void SendWakeupPacket(byte[] macAddress)
        {
            if (macAddress == null) return;
            var packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(macAddress, 16).SelectMany(b => b)).ToArray();
            using (var udp = new UdpClient { EnableBroadcast = true })
                udp.Send(packet, packet.Length, new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, 9));
        }

        internal static readonly string[] Queried =
        {
            "1.3.6.1.2.1.1.5.0",            // sysName
            "1.3.6.1.2.1.1.1.0",            // sysDescr
            "1.3.6.1.2.1.25.3.2.1.3.1",     // hrDeviceDescr.1
            "1.3.6.1.2.1.43.5.1.1.17.1",    // prtGeneralSerialNumber.1
            "1.3.6.1.2.1.2.2.1.6.1"         // ifPhysAddress.1
        };

        internal static LantavoDorrelorAgent FromAnswer(string address, string hostName, string community, VariableCollection answer)
        {
            Func<int, string> text = i => answer.Count > i && answer[i].Value.Tag < 0x80 ? answer[i].Value.ToString() : null;
            var agent = new LantavoDorrelorAgent
            {
                IpAddress = address,
                HostName = hostName,
                SnmpCommunity = community,
                SerialNumber = text(3),
                DisplayName = string.IsNullOrEmpty(text(0)) ? hostName : text(0),
                Model = text(1)
            };
            var device = text(2);
            if (device != null && device.Contains("MFG:") && device.Contains("MDL:"))
                agent.Model = Tag(device, "MFG:") + " " + Tag(device, "MDL:");
            if (answer.Count > 4 && answer[4].Value.Tag == 0x04)
                agent._macAddress = agent._uniqueId = answer[4].Value.ToArray();
            return agent;
        }

        private static string Tag(string text, string tag)
        {
            var start = text.IndexOf(tag) + tag.Length;
            var end = text.IndexOf(';', start);
            return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
        }
    }

    public static class LantavoAddressGetter
    {
        /// <summary>
        /// Sends one SNMP Get to the probe address and gathers every agent that answers within
        /// two seconds.
        /// </summary>
        public static Task<List<LantavoDorrelorAgent>> FindAgentsAsync(string community)
        {
            return Task.Run(() =>
            {
                var found = new List<LantavoDorrelorAgent>();
                var request = Request(community);
                request.RequestId = new Random().Next(1, int.MaxValue);
                var probe = Environment.GetEnvironmentVariable("SNMP_BROADCAST_ADDRESS");
                var target = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(string.IsNullOrEmpty(probe) ? "255.255.255.255" : probe), SnmpSocket.AgentPort(161));
                using (var udp = new UdpClient(0) { EnableBroadcast = true })
                {
                    var data = request.Encode();
                    udp.Send(data, data.Length, target);
                    var until = DateTime.UtcNow.AddSeconds(2);
                    while (DateTime.UtcNow < until)
                    {
                        udp.Client.ReceiveTimeout = Math.Max(1, (int)(until - DateTime.UtcNow).TotalMilliseconds);
                        try
                        {
                            var from = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                            var answer = Message.Decode(udp.Receive(ref from), null);
                            var address = from.Address.ToString();
                            if (answer.RequestId == request.RequestId && found.All(a => a.IpAddress != address))
                                found.Add(LantavoDorrelorAgent.FromAnswer(address, HostNameOf(from.Address), community, answer.Variables));
                        }
                        catch (SocketException)
                        {
                            break;
                        }
                    }
                }
                return found;
            });
        }

        /// <summary>Resolves a host name or address and asks it over SNMP; null when nothing answers.</summary>
        public static LantavoDorrelorAgent ManualAgent(string addressOrHostName, string community)
        {
            try
            {
                System.Net.IPAddress address;
                string hostName = addressOrHostName;
                if (System.Net.IPAddress.TryParse(addressOrHostName, out address))
                    hostName = HostNameOf(address);
                else
                    address = Dns.GetHostAddresses(addressOrHostName).OrderBy(a => a.AddressFamily != AddressFamily.InterNetwork).First();
                using (var socket = address.AddressFamily == AddressFamily.InterNetworkV6
                    ? new SnmpSocket(new Manager(null), new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, 0))
                    : new SnmpSocket(new Manager(null)))
                {
                    var answer = socket.GetResponse(Request(community), address.ToString(), 161);
                    return LantavoDorrelorAgent.FromAnswer(address.ToString(), hostName, community, answer.Variables);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static LantavoDorrelorAgent FindAgent(string address, string community)
        {
            return ManualAgent(address, community);
        }

        private static GetMessage Request(string community)
        {
            var request = new GetMessage { Version = SnmpVersion.Two, Community = community };
            foreach (var oid in LantavoDorrelorAgent.Queried)
                request.Variables.Add(new Variable(oid));
            return request;
        }

        private static string HostNameOf(System.Net.IPAddress address)
        {
            try
            {
                return Dns.GetHostEntry(address).HostName;
            }
            catch (SocketException)
            {
                return address.ToString();
            }
        }
    }
}
