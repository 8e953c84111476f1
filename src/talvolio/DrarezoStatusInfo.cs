/*
 * Collects one printer's status snapshot over SNMP and holds the decoded values in public fields.
 * Read walks a fixed set of subtrees with SNMPv1, then sends one Get request for four single
 * values, and returns both results merged in one VariableList. Fill passes that list to
 * DrarezoPrinterInfo.FillStatus, which sets the fields. Reset clears only the two status codes, and
 * Default puts in a single supply entry named Black.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Dart.Snmp;
using System.Xml.Serialization;


namespace talvolio
{
    [Serializable]
    public class drarezoStatusInfo : SnmpRead
    {
        public string DeviceDescr;
        public uint DeviceUpTime;
        public byte[] MACAddress;
        public byte[] DeviceID;
        public string sysName;
        public string ModelName;
        public string PrinterName;
        public Int32 hrDeviceType;
        public Int32 hrDeviceStatus;
        public Int32 hrPrinterStatus;
        public int NumberOfColorants { get; set; }
        public string dorrelorQueueCurrentDisplayPrinterState;
        /// <summary>
        /// Kept as raw bytes because the Host Resources MIB defines this value as a bit string of
        /// error flags, not as a number.
        /// </summary>
        public byte[] hrPrinterDetectedErrorState;
        public string prtGeneralCurrentLocalization;
        public gvdprtInput[] InputInfos;
        public gvdkipCounter[] CounterInfos;
        public gvdprtMarker[] MarkerInfos;
        public gvdprtMarkerSupplies[] MarkerSuppliesInfos;
        public gvdprtMarkerColorant[] MarkerColorantInfos;
        public drarezoCurrentJob dorrelorQueueCurrentJob;

        public drarezoStatusInfo()
        {
            rootOid = "1.3.6.1";
            // The colorant count starts at zero and stays there until Fill sets it.
            NumberOfColorants = 0;
            TickTimeout = 100000000;
        }


        /// <summary>
        /// Holds the OIDs this reader uses: subtrees that Read walks one by one, plus single
        /// instance OIDs for scalar values.
        /// </summary>
        class SimpleStatus
        {
            /// <summary>
            /// Read walks each entry in list order and adds every variable it gets back to the
            /// result, so adding a subtree here adds its whole contents to the reply.
            /// </summary>
            public static readonly List<string> basicRootOIDs = new List<string>(new[] { 
                                                                        "1.3.6.1.2.1.43.10.2",
                                                                        "1.3.6.1.2.1.43.11.1",
                                                                        "1.3.6.1.2.1.43.12.1",
                                                                        "1.3.6.1.2.1.43.8.2.1",
                                                                        "1.3.6.1.4.1.21687.1.1.1.4.4.1",
                                                                        "1.3.6.1.4.1.21687.1.1.1.20.2"
                                                                     });

            // single Oids
            public const string hrPrinterStatus = "1.3.6.1.2.1.25.3.5.1.1.1";
            public const string hrPrinterDetectedErrorState = "1.3.6.1.2.1.25.3.5.1.2.1";
            public const string dorrelorAccounting = "1.3.6.1.4.1.21687.1.1.1.3";
            public const string uiDisplayMessage = "1.3.6.1.4.1.21687.1.1.1.20.6.0";
        }

        /// <summary>
        /// Clears only the device and printer status codes; all other fields, the arrays included,
        /// keep their previous values.
        /// </summary>
        public override void Reset()
        {
            hrDeviceStatus = 0;
            hrPrinterStatus = 0;
        }

        /// <summary>
        /// Turning the list into field values is left to DrarezoPrinterInfo.FillStatus.
        /// </summary>
        public override void Fill(VariableList x)
        {
            DrarezoPrinterInfo.FillStatus(this, x);
        }

        public override VariableList Read(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent agent, Manager manager,
                                        string snmpCommunity = "public")
        {
            // Get the list of objects and their values
            IPAddress agentAddress = IPAddress.Parse(agent.IpAddress);
            // An IPv6 agent needs a socket bound to the IPv6 wildcard address with port 0, so the
            // system picks the port; for other agents the manager's default socket is used.
            // The socket is closed when the read ends, whether it succeeds or throws.
            using SnmpSocket mFrom = (agentAddress.AddressFamily == AddressFamily.InterNetworkV6) ? new SnmpSocket(manager, new System.Net.IPEndPoint(IPAddress.IPv6Any, 0)) : new SnmpSocket(manager);
            // 161 is the standard SNMP agent port, and the Get request below uses it too.
            Dart.Snmp.IPEndPoint mPeer = new Dart.Snmp.IPEndPoint(agent.IpAddress, agentAddress.AddressFamily, 161);
            VariableList l = new VariableList();
            VariableCollection k = new VariableCollection();
            // These four scalars are fetched with one Get request after the walks, instead of
            // being walked.
            k.Add(new Variable("1.3.6.1.2.1.25.3.5.1.1.1"));  // hrPrinterStatus
            k.Add(new Variable("1.3.6.1.2.1.25.3.5.1.2.1"));  // hrPrinterDetectedErrorState
            k.Add(new Variable("1.3.6.1.4.1.21687.1.1.1.20.6.0"));  // uiDisplayMessage
            k.Add(new Variable("1.3.6.1.2.1.2.2.1.6.1"));   // IF-MIB MAC address

            foreach (string basicRootOID in SimpleStatus.basicRootOIDs)
            {
                SortedList<string, Variable> varList;
                // Each subtree is walked with SNMPv1 and the given community; the sorted results
                // are copied into the combined list under their OID keys.
                varList = mFrom.Walk(basicRootOID, SnmpVersion.Ver1, snmpCommunity, null, mPeer, 3, 100);
                foreach (KeyValuePair<string, Variable> pair in varList)
                    l.Add(pair.Key, pair.Value);
            }

            // Create a request that contains all the variables and their values        
            GetMessage msgGet = new GetMessage();
            // The Get request uses the same community and version as the walks.
            msgGet.Community = snmpCommunity;
            msgGet.Version = SnmpVersion.Ver1;
            foreach (Variable v in k)
                msgGet.Variables.Add(v);

            // Send the request and wait for a response        
            ResponseMessage msgResponse = mFrom.GetResponse(msgGet, agent.IpAddress, 161);
            // The response variables are appended after the walked ones, so the caller sees one
            // flat list for both kinds of read.
            foreach (Variable v in msgResponse.Variables)
                l.Add(v);

            return l;
        }

        /// <summary>
        /// Fallback content: one supply entry labelled Black and no colorants, while the other
        /// arrays are left as they are.
        /// </summary>
        public override void Default()
        {
            MarkerSuppliesInfos = new[] { new gvdprtMarkerSupplies() };
            MarkerSuppliesInfos[0].Description = "Black";
            NumberOfColorants = 0;
        }
    }
}
