/*
 * Test helpers: printer stand-ins served in this process on loopback addresses (127.0.0.1 is
 * found by discovery, 127.0.0.2 is entered as a custom printer, 127.0.0.4 reports a paper jam,
 * nothing answers on 127.0.0.3), a fresh settings folder for each manager, and a pump for the
 * WPF dispatcher that the manager posts its results to.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;
using De.Lantavo.DorrelorStatus;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorrelorStatus.Tests
{
    public static class TestPrinters
    {
        public const string Found = "127.0.0.1";
        public const string Custom = "127.0.0.2";
        public const string Silent = "127.0.0.3";
        public const string Jammed = "127.0.0.4";

        static TestPrinters()
        {
            int port;
            using (var probe = new UdpClient(new System.Net.IPEndPoint(IPAddress.Loopback, 0)))
                port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
            Environment.SetEnvironmentVariable("SNMP_AGENT_PORT", port.ToString());
            Environment.SetEnvironmentVariable("SNMP_BROADCAST_ADDRESS", Found);
            var folder = Path.GetDirectoryName(new Uri(typeof(TestPrinters).Assembly.CodeBase).LocalPath);
            foreach (var args in new[] { new[] { Found, "printer.txt" }, new[] { Custom, "printer.txt" }, new[] { Jammed, "jammed.txt" } }.Select(a => new[] { a[0], port.ToString(), Path.Combine(folder, a[1]) }))
                new Thread(() => PrinterStandIn.Program.Main(args)) { IsBackground = true }.Start();
            // Each stand-in is ready once it answers.
            var until = DateTime.UtcNow.AddSeconds(20);
            foreach (var address in new[] { Found, Custom, Jammed })
                while (LantavoAddressGetter.ManualAgent(address, "public") == null && DateTime.UtcNow < until)
                    Thread.Sleep(50);
        }

        /// <summary>A manager over its own settings file (written first when given), after its discovery.</summary>
        public static DorrelorPrinterManager NewManager(DorrelorStatusSetting settings = null)
        {
            Isolate();
            if (settings != null)
                LantavoXmlManager.SerializeInto(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRELOR Status", "DorrelorStatusSetting.xml"), settings);
            var manager = new DorrelorPrinterManager();
            Pump(() => !manager.IsDiscovering);
            return manager;
        }

        /// <summary>A fresh settings folder and messenger, and the dispatcher of this test's thread.</summary>
        public static void Isolate()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "dorrelor-tests", Guid.NewGuid().ToString("N")));
            Messenger.Reset();
            LantavoDispatcherHelper.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public static DorrelorStatusSetting WithCustomPrinter(string address)
        {
            var settings = new DorrelorStatusSetting();
            settings.CustomPrinters.Add(new CustomPrinter { IPAddressOrHostname = address });
            return settings;
        }

        /// <summary>Runs the dispatcher's queued work until the condition holds.</summary>
        public static void Pump(Func<bool> done, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!done() && DateTime.UtcNow < until)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(20);
            }
            Assert.True(done(), "timed out");
        }
    }
}
