/*
 * The settings that the configuration panel writes and the printer manager reads, stored as XML.
 * A new object holds the defaults: community "public", discovery on, refresh every five minutes.
 */
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.DorrelorStatus
{
    public class DorrelorStatusSetting
    {
        public bool IPv4Only { get; set; }
        public bool UseWOL { get; set; }
        public bool DiscoveryEnabled { get; set; } = true;
        public string SNMPCommunity { get; set; } = "public";
        public int RefreshInterval { get; set; } = 5;
        public LantavoUnitSystem UnitSystem { get; set; }
        public List<CustomPrinter> CustomPrinters { get; set; } = new List<CustomPrinter>();
    }

    public class CustomPrinter
    {
        public string IPAddressOrHostname { get; set; }
        public string Model { get; set; }
    }
}
