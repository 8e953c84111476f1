/*
 * Stand-in for a printer: answers SNMP v1/v2c Get and GetNext requests on the local address and
 * port given on the command line, serving the values of a plain data file (printer.txt beside
 * the program unless a third argument names another). A line of the file is "OID TYPE VALUE",
 * TYPE one of int, str, hex, counter, gauge, ticks, oid; "community NAME" sets the community it
 * answers (default public); '#' starts a comment.
 * Usage: PrinterStandIn ADDRESS PORT [DATAFILE]
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dart.Snmp;

namespace PrinterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: PrinterStandIn ADDRESS PORT [DATAFILE]");
                return 2;
            }
            var dataFile = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.txt");
            string community;
            var values = Load(dataFile, out community);
            using (var udp = new UdpClient(new System.Net.IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1]))))
            {
                Console.WriteLine("Serving " + values.Count + " values on " + udp.Client.LocalEndPoint);
                while (true)
                {
                    var from = new System.Net.IPEndPoint(IPAddress.Any, 0);
                    var data = udp.Receive(ref from);
                    try
                    {
                        var answer = Answer(Message.Decode(data, null), values, community);
                        if (answer != null)
                        {
                            var bytes = answer.Encode();
                            udp.Send(bytes, bytes.Length, from);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Bad request from " + from + ": " + ex.Message);
                    }
                }
            }
        }

        public static VariableList Load(string path, out string community)
        {
            community = "public";
            var values = new VariableList();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "community")
                {
                    community = parts[1];
                    continue;
                }
                var text = parts.Length > 2 ? parts[2] : string.Empty;
                values.Add(new Variable(parts[0], Parse(parts[1], text), null));
            }
            return values;
        }

        private static SimpleType Parse(string type, string text)
        {
            switch (type)
            {
                case "int": return new SimpleType.Integer(int.Parse(text, CultureInfo.InvariantCulture));
                case "str": return new SimpleType.OctetString(Encoding.UTF8.GetBytes(text));
                case "hex": return new SimpleType.OctetString(Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray());
                case "counter": return new SimpleType.Unsigned(ulong.Parse(text), 0x41);
                case "gauge": return new SimpleType.Unsigned(ulong.Parse(text), 0x42);
                case "ticks": return new SimpleType.Unsigned(ulong.Parse(text), 0x43);
                case "oid": return new SimpleType.ObjectIdentifier(text);
                default: throw new FormatException("Unknown type " + type);
            }
        }

        /// <summary>The response to a Get or GetNext; null for a wrong community or another PDU.</summary>
        public static Message Answer(Message request, VariableList values, string community)
        {
            // Other request types get no reply here, GetBulk and Set among them, while an SNMP v2c
            // agent answers GetBulk and answers Set with at least an error response.
            if (request.Community != community || (request.PduType != Message.GetRequest && request.PduType != Message.GetNextRequest))
                return null;
            var response = new ResponseMessage { Version = request.Version, Community = request.Community, RequestId = request.RequestId };
            var comparer = new OidComparer();
            for (var i = 0; i < request.Variables.Count; i++)
            {
                var id = request.Variables[i].Id;
                Variable found;
                if (request.PduType == Message.GetRequest)
                    values.TryGetValue(id, out found);
                else
                    found = values.Values.FirstOrDefault(v => comparer.Compare(v.Id, id) > 0);
                // A Get that finds nothing always answers noSuchInstance here, whereas an SNMP v2c
                // agent answers noSuchObject when it does not implement the object type at all.
                if (found != null)
                    response.Variables.Add(found);
                else if (request.Version == SnmpVersion.Ver1)
                {
                    // v1 has no exceptions: noSuchName for the whole request
                    response.ErrorStatus = 2;
                    response.ErrorIndex = i + 1;
                    response.Variables.Clear();
                    response.Variables.AddRange(request.Variables);
                    return response;
                }
                else
                    response.Variables.Add(new Variable(id, new SimpleType.Null(request.PduType == Message.GetRequest ? (byte)0x81 : (byte)0x82), null));
            }
            return response;
        }
    }
}
