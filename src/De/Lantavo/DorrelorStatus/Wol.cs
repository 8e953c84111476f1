/*
 * Sends a Wake-on-LAN packet as a UDP broadcast and tests reachability with a single ping. Both
 * methods swallow errors.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.DorrelorStatus
{
  public static class Wol
  {
    public static void SendWakeOnLan(byte[] _macAddress)
    {
      System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();
      for (int i = 0; i < 6; i++) {
        data.Add (255);
      }
      // The packet is 6 bytes of 0xFF followed by the address repeated 16 times, so a 6-byte MAC
      // gives 6 + 96 = 102 bytes.
      for (int i = 0; i < 16; i++) {
        data.AddRange (_macAddress);
      }
      try {
        using (System.Net.Sockets.UdpClient udpClient = new System.Net.Sockets.UdpClient()) {
          udpClient.Connect (System.Net.IPAddress.Broadcast, 7);
          udpClient.Send (data.ToArray (), data.Count);
        }
      } catch {
      }
    }

    public static bool IsAlive(string _ipAddress)
    {
      using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
      try {
        // Waits up to 2000 ms; a status other than Success, or an exception, gives false.
        System.Net.NetworkInformation.PingReply pr = ping.Send(_ipAddress, 2000);
        if (pr.Status != System.Net.NetworkInformation.IPStatus.Success) {
          return false;
        }
        return true;
      } catch {
        return false;
      }
    }
  }
}
