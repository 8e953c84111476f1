using System.IO;
using System.Net.Sockets;
using Dart.Snmp;
using De.Lantavo.BroadcastSearch;
using talvolio;
using Xunit;
using static DorrelorStatus.Tests.TestPrinters;

namespace DorrelorStatus.Tests
{
    public class StatusReadTests
    {
        [Fact]
        public void AFullWalkOfAPrinterWithAPlainDeviceDescriptionFillsItsStatus()
        {
            Isolate();
            VariableList walk;
            using (var socket = new SnmpSocket(new Manager(null)))
                walk = socket.Walk("1.3.6.1", SnmpVersion.Two, "public", null, new Dart.Snmp.IPEndPoint(Jammed, AddressFamily.InterNetwork, 161), 3, 1000);
            var status = new drarezoStatusInfo();

            status.Fill(walk);

            Assert.Equal(new byte[] { 0x44, 0x00 }, status.hrPrinterDetectedErrorState);
            Assert.Null(status.ModelName);
        }

        [Fact]
        public void StatusReadsCloseTheirSockets()
        {
            Isolate();
            var agent = LantavoAddressGetter.ManualAgent(Found, "public");
            drarezoStatusInfo status = null;
            Assert.True(DrarezoPrinterInfo.ReadOnce(agent, ref status));
            // The baseline is taken after one read so that handles opened once are counted; twenty
            // more reads must not raise the count under /proc/self/fd, which exists only on Linux.
            var open = Directory.GetFileSystemEntries("/proc/self/fd").Length;

            for (var i = 0; i < 20; i++)
                Assert.True(DrarezoPrinterInfo.ReadOnce(agent, ref status));

            Assert.InRange(Directory.GetFileSystemEntries("/proc/self/fd").Length, 0, open);
        }
    }
}
