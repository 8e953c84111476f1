/*
 * Stand-in for the commercial Dart.Snmp component, which no registry serves. It holds only the
 * members that src/talvolio and the other stubs call, written from those callers: a MIB of named
 * nodes, variables with their values, and a socket that speaks SNMP v1/v2c over UDP (BER-encoded
 * Get and GetNext requests, a walk of a subtree until it leaves the subtree, timeouts and retries).
 * Setting: the environment variable SNMP_AGENT_PORT, when set, sends every request addressed to
 * port 161 to that port instead, so a run here can reach the printer stand-in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Dart.Snmp
{
    /// <summary>Protocol version; the values are those carried in the message.</summary>
    public enum SnmpVersion { Ver1 = 0, Two = 1 }

    /// <summary>The MIB-II nodes that the library knows by name.</summary>
    public enum NodeName { sysDescr, sysUpTime, sysName, ifPhysAddress }

    public class MibNode
    {
        public MibNode(string name, string oid)
        {
            Name = name;
            Oid = oid;
        }

        public string Name { get; private set; }
        public string Oid { get; private set; }
        public string DisplayHint { get; set; }
    }

    /// <summary>Named nodes of the MIB; a variable's definition is the longest node above it.</summary>
    public class MibNodes
    {
        private readonly Dictionary<string, MibNode> _byName = new Dictionary<string, MibNode>();
        private readonly Dictionary<string, MibNode> _byOid = new Dictionary<string, MibNode>();

        /// <summary>
        /// This stub registers only these four MIB-II nodes by name. Any other name passed to
        /// GetByNodeName, such as the printer nodes that the readers look up, must first be
        /// registered through Add. Otherwise the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        public MibNodes()
        {
            Add(NodeName.sysDescr, "1.3.6.1.2.1.1.1");
            Add(NodeName.sysUpTime, "1.3.6.1.2.1.1.3");
            Add(NodeName.sysName, "1.3.6.1.2.1.1.5");
            Add(NodeName.ifPhysAddress, "1.3.6.1.2.1.2.2.1.6");
        }

        public void Add(Enum name, string oid)
        {
            var node = new MibNode(name.ToString(), oid);
            _byName[node.Name] = node;
            _byOid[oid] = node;
        }

        public MibNode GetByNodeName(Enum name)
        {
            return _byName[name.ToString()];
        }

        public MibNode Find(string oid)
        {
            for (var id = oid; id.Length > 0; id = id.Substring(0, Math.Max(0, id.LastIndexOf('.'))))
            {
                MibNode node;
                if (_byOid.TryGetValue(id, out node) && id != oid)
                    return node;
            }
            var cut = oid.LastIndexOf('.');
            return new MibNode(null, cut > 0 ? oid.Substring(0, cut) : oid);
        }
    }

    public class Manager
    {
        public Manager(IContainer container)
        {
            Mib = new MibNodes();
        }

        public MibNodes Mib { get; private set; }
    }

    /// <summary>A value as it travels in a variable binding, with its BER tag.</summary>
    public abstract class SimpleType
    {
        public abstract byte Tag { get; }
        public abstract byte[] ToArray();

        public class Integer : SimpleType
        {
            public Integer(int value) { Value = value; }
            public int Value { get; private set; }
            public override byte Tag { get { return 0x02; } }
            public override byte[] ToArray() { return Ber.IntegerContent(Value); }
            public override string ToString() { return Value.ToString(); }
        }

        /// <summary>Octet string, IpAddress (0x40) or Opaque: the raw octets.</summary>
        public class OctetString : SimpleType
        {
            private readonly byte _tag;
            private readonly byte[] _octets;
            public OctetString(byte[] octets, byte tag = 0x04) { _octets = octets; _tag = tag; }
            public override byte Tag { get { return _tag; } }
            public override byte[] ToArray() { return (byte[])_octets.Clone(); }
            public override string ToString() { return Encoding.UTF8.GetString(_octets); }
        }

        /// <summary>Counter32 (0x41), Gauge32 (0x42), TimeTicks (0x43) or Counter64 (0x46).</summary>
        public class Unsigned : SimpleType
        {
            private readonly byte _tag;
            public Unsigned(ulong value, byte tag) { Value = value; _tag = tag; }
            public ulong Value { get; private set; }
            public override byte Tag { get { return _tag; } }
            public override byte[] ToArray() { return Ber.UnsignedContent(Value); }
            public override string ToString() { return Value.ToString(); }
        }

        public class ObjectIdentifier : SimpleType
        {
            public ObjectIdentifier(string value) { Value = value; }
            public string Value { get; private set; }
            public override byte Tag { get { return 0x06; } }
            public override byte[] ToArray() { return Ber.OidContent(Value); }
            public override string ToString() { return Value; }
        }

        /// <summary>Null (0x05) and the v2 exceptions noSuchObject, noSuchInstance, endOfMibView.</summary>
        public class Null : SimpleType
        {
            private readonly byte _tag;
            public Null(byte tag = 0x05) { _tag = tag; }
            public override byte Tag { get { return _tag; } }
            public override byte[] ToArray() { return new byte[0]; }
            public override string ToString() { return string.Empty; }
        }
    }

    public class Variable
    {
        public Variable(string id) : this(id, new SimpleType.Null(), null) { }

        public Variable(string id, SimpleType value, MibNodes mib)
        {
            Id = id;
            Value = value;
            Definition = mib != null ? mib.Find(id) : new MibNode(null, id);
        }

        public string Id { get; private set; }
        public SimpleType Value { get; private set; }
        public MibNode Definition { get; private set; }

        /// <summary>
        /// Formats an octet string by its definition's display hint (RFC 2579 DISPLAY-HINT: octet
        /// count, format d/x/o/a/t, optional separator; the last part repeats), else as text.
        /// </summary>
        public string FormatValue()
        {
            var hint = Definition.DisplayHint;
            if (string.IsNullOrEmpty(hint) || !(Value is SimpleType.OctetString))
                return Value.ToString();
            var parts = new List<Tuple<int, char, string>>();
            for (var i = 0; i < hint.Length;)
            {
                var start = i;
                while (i < hint.Length && char.IsDigit(hint[i])) i++;
                var count = int.Parse(hint.Substring(start, i - start));
                var format = hint[i++];
                var separator = i < hint.Length && !char.IsDigit(hint[i]) && hint[i] != '*' ? hint[i++].ToString() : string.Empty;
                parts.Add(Tuple.Create(count, format, separator));
            }
            var octets = Value.ToArray();
            var text = new StringBuilder();
            for (int pos = 0, p = 0; pos < octets.Length; p = Math.Min(p + 1, parts.Count - 1))
            {
                var part = parts[p];
                var take = Math.Min(part.Item1, octets.Length - pos);
                if (part.Item2 == 'a' || part.Item2 == 't')
                    text.Append(Encoding.UTF8.GetString(octets, pos, take));
                else
                {
                    ulong number = 0;
                    for (var k = 0; k < take; k++) number = (number << 8) | octets[pos + k];
                    text.Append(part.Item2 == 'x' ? number.ToString("x") : part.Item2 == 'o' ? Convert.ToString((long)number, 8) : number.ToString());
                }
                pos += take;
                if (pos < octets.Length) text.Append(part.Item3);
            }
            return text.ToString();
        }
    }

    public class VariableCollection : List<Variable>
    {
    }

    /// <summary>Variables keyed by their OID, kept in OID order.</summary>
    public class VariableList : SortedList<string, Variable>
    {
        public VariableList() : base(new OidComparer()) { }

        public void Add(Variable variable)
        {
            Add(variable.Id, variable);
        }

        /// <summary>The variable after id; past the end, an empty end-of-view variable.</summary>
        public Variable GetNext(string id)
        {
            var index = IndexOfKey(id) + 1;
            return index > 0 && index < Count ? Values[index] : new Variable(string.Empty);
        }
    }

    public class OidComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            var a = Ber.Arcs(x);
            var b = Ber.Arcs(y);
            for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Length.CompareTo(b.Length);
        }
    }

    public class IPEndPoint
    {
        public IPEndPoint(string address, AddressFamily family, int port)
        {
            Address = address;
            Family = family;
            Port = port;
        }

        public string Address { get; private set; }
        public AddressFamily Family { get; private set; }
        public int Port { get; private set; }
    }

    /// <summary>An SNMP message: version, community and one PDU.</summary>
    public class Message
    {
        public const byte GetRequest = 0xA0, GetNextRequest = 0xA1, Response = 0xA2;

        public Message(byte pduType)
        {
            PduType = pduType;
            Community = "public";
            Variables = new VariableCollection();
        }

        public SnmpVersion Version { get; set; }
        public string Community { get; set; }
        public byte PduType { get; set; }
        public int RequestId { get; set; }
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }
        public VariableCollection Variables { get; private set; }

        public byte[] Encode()
        {
            var bindings = new List<byte>();
            foreach (var v in Variables)
                bindings.AddRange(Ber.Tlv(0x30, Ber.Tlv(0x06, Ber.OidContent(v.Id)).Concat(Ber.Tlv(v.Value.Tag, v.Value.ToArray())).ToArray()));
            var pdu = Ber.Tlv(0x02, Ber.IntegerContent(RequestId))
                .Concat(Ber.Tlv(0x02, Ber.IntegerContent(ErrorStatus)))
                .Concat(Ber.Tlv(0x02, Ber.IntegerContent(ErrorIndex)))
                .Concat(Ber.Tlv(0x30, bindings.ToArray())).ToArray();
            return Ber.Tlv(0x30, Ber.Tlv(0x02, Ber.IntegerContent((int)Version))
                .Concat(Ber.Tlv(0x04, Encoding.UTF8.GetBytes(Community ?? string.Empty)))
                .Concat(Ber.Tlv(PduType, pdu)).ToArray());
        }

        public static Message Decode(byte[] data, MibNodes mib)
        {
            var reader = new Ber(data);
            var message = new Ber(reader.Read(0x30));
            var version = (SnmpVersion)Ber.ToInteger(message.Read(0x02));
            var community = Encoding.UTF8.GetString(message.Read(0x04));
            byte pduType;
            var pdu = new Ber(message.Read(out pduType));
            var result = pduType == Response ? new ResponseMessage() : pduType == GetRequest ? new GetMessage() : new Message(pduType);
            result.Version = version;
            result.Community = community;
            result.RequestId = Ber.ToInteger(pdu.Read(0x02));
            result.ErrorStatus = Ber.ToInteger(pdu.Read(0x02));
            result.ErrorIndex = Ber.ToInteger(pdu.Read(0x02));
            var bindings = new Ber(pdu.Read(0x30));
            while (!bindings.AtEnd)
            {
                var binding = new Ber(bindings.Read(0x30));
                var id = Ber.ToOid(binding.Read(0x06));
                byte tag;
                var content = binding.Read(out tag);
                result.Variables.Add(new Variable(id, Ber.ToValue(tag, content), mib));
            }
            return result;
        }
    }

    public class GetMessage : Message
    {
        public GetMessage() : base(GetRequest) { }
    }

    public class ResponseMessage : Message
    {
        public ResponseMessage() : base(Response) { }
    }

    /// <summary>A UDP socket bound from construction until Dispose.</summary>
    public class SnmpSocket : IDisposable
    {
        private readonly Manager _manager;
        private readonly UdpClient _udp;
        private static readonly Random _ids = new Random();

        public SnmpSocket(Manager manager) : this(manager, new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0)) { }

        public SnmpSocket(Manager manager, System.Net.IPEndPoint local)
        {
            _manager = manager;
            _udp = new UdpClient(local.AddressFamily);
            _udp.Client.Bind(local);
        }

        public void Dispose()
        {
            _udp.Close();
        }

        /// <summary>
        /// Walks the subtree below rootOid with GetNext requests until an answer leaves it, ends
        /// the view or reports an error. timeout is in milliseconds per try.
        /// </summary>
        public VariableList Walk(string rootOid, SnmpVersion version, string community, object security, IPEndPoint peer, int retries, int timeout)
        {
            var list = new VariableList();
            var current = rootOid;
            while (true)
            {
                var request = new Message(Message.GetNextRequest) { Version = version, Community = community };
                request.Variables.Add(new Variable(current));
                var response = Send(request, peer.Address, peer.Port, retries, timeout);
                if (response.ErrorStatus != 0 || response.Variables.Count == 0)
                    return list;
                var v = response.Variables[0];
                if (v.Value.Tag >= 0x80 || !v.Id.StartsWith(rootOid + ".") || list.ContainsKey(v.Id))
                    return list;
                list.Add(v);
                current = v.Id;
            }
        }

        public ResponseMessage GetResponse(GetMessage request, string address, int port)
        {
            return Send(request, address, port, 3, 1000);
        }

        /// <summary>The port a request for the given port goes to (see the setting above).</summary>
        public static int AgentPort(int port)
        {
            var redirect = Environment.GetEnvironmentVariable("SNMP_AGENT_PORT");
            return port == 161 && !string.IsNullOrEmpty(redirect) ? int.Parse(redirect) : port;
        }

        private ResponseMessage Send(Message request, string address, int port, int retries, int timeout)
        {
            var target = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(address), AgentPort(port));
            _udp.Client.ReceiveTimeout = Math.Max(1, timeout);
            for (var attempt = 0; attempt <= retries; attempt++)
            {
                lock (_ids) request.RequestId = _ids.Next(1, int.MaxValue);
                var data = request.Encode();
                _udp.Send(data, data.Length, target);
                var until = DateTime.UtcNow.AddMilliseconds(timeout);
                try
                {
                    while (DateTime.UtcNow < until)
                    {
                        var from = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                        var answer = Message.Decode(_udp.Receive(ref from), _manager.Mib) as ResponseMessage;
                        if (answer != null && answer.RequestId == request.RequestId)
                            return answer;
                    }
                }
                catch (SocketException)
                {
                    // timed out (or refused): try again
                }
            }
            throw new TimeoutException("No SNMP answer from " + address + ":" + port);
        }
    }

    /// <summary>Basic Encoding Rules as SNMP uses them (definite lengths, single-byte tags).</summary>
    public class Ber
    {
        private readonly byte[] _data;
        private int _pos;

        public Ber(byte[] data) { _data = data; }

        public bool AtEnd { get { return _pos >= _data.Length; } }

        public byte[] Read(byte expectedTag)
        {
            byte tag;
            var content = Read(out tag);
            if (tag != expectedTag) throw new FormatException("BER tag " + tag + " where " + expectedTag + " was expected");
            return content;
        }

        public byte[] Read(out byte tag)
        {
            tag = _data[_pos++];
            int length = _data[_pos++];
            if (length > 0x80)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++) length = (length << 8) | _data[_pos++];
            }
            var content = new byte[length];
            Array.Copy(_data, _pos, content, 0, length);
            _pos += length;
            return content;
        }

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var result = new List<byte> { tag };
            if (content.Length < 0x80)
                result.Add((byte)content.Length);
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                result.Add((byte)(0x80 | length.Length));
                result.AddRange(length);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        public static byte[] IntegerContent(long value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
                bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        public static byte[] UnsignedContent(ulong value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().SkipWhile(b => b == 0).ToList();
            if (bytes.Count == 0 || bytes[0] >= 0x80) bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        public static int ToInteger(byte[] content)
        {
            long value = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
            foreach (var b in content) value = (value << 8) | b;
            return (int)value;
        }

        public static ulong[] Arcs(string oid)
        {
            return string.IsNullOrEmpty(oid) ? new ulong[0] : oid.Trim('.').Split('.').Select(ulong.Parse).ToArray();
        }

        public static byte[] OidContent(string oid)
        {
            var arcs = Arcs(oid);
            var result = new List<byte>();
            if (arcs.Length < 2) return new byte[] { (byte)(arcs.Length == 1 ? arcs[0] * 40 : 0) };
            var values = new[] { arcs[0] * 40 + arcs[1] }.Concat(arcs.Skip(2));
            foreach (var arc in values)
            {
                var chunk = new List<byte> { (byte)(arc & 0x7F) };
                for (var rest = arc >> 7; rest > 0; rest >>= 7) chunk.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                result.AddRange(chunk);
            }
            return result.ToArray();
        }

        public static string ToOid(byte[] content)
        {
            var arcs = new List<ulong>();
            ulong arc = 0;
            foreach (var b in content)
            {
                arc = (arc << 7) | (ulong)(b & 0x7F);
                if ((b & 0x80) != 0) continue;
                if (arcs.Count == 0)
                {
                    arcs.Add(Math.Min(arc / 40, 2));
                    arcs.Add(arc - arcs[0] * 40);
                }
                else
                    arcs.Add(arc);
                arc = 0;
            }
            return string.Join(".", arcs);
        }

        public static SimpleType ToValue(byte tag, byte[] content)
        {
            switch (tag)
            {
                case 0x02: return new SimpleType.Integer(ToInteger(content));
                case 0x06: return new SimpleType.ObjectIdentifier(ToOid(content));
                case 0x41: case 0x42: case 0x43: case 0x46:
                    ulong value = 0;
                    foreach (var b in content) value = (value << 8) | b;
                    return new SimpleType.Unsigned(value, tag);
                case 0x05: case 0x80: case 0x81: case 0x82: return new SimpleType.Null(tag);
                default: return new SimpleType.OctetString(content, tag);
            }
        }
    }
}
