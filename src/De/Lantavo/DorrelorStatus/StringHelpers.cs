/*
 * String extensions that title-case text in the current culture and turn an IP address string into
 * an http base address.
 */
using System;

namespace De.Lantavo.DorrelorStatus
{
  public static class StringHelpers
  {
    public static string TitleCase(this string input) {
      if (String.IsNullOrEmpty(input)) {
        return String.Empty;
      }

      // Lowercasing first matters because ToTitleCase leaves words that are already all uppercase
      // unchanged, so "LASER PRINTER" becomes "Laser Printer".
      return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase (input.ToLower ());
    }

    public static string ToIpVersionDependentUrl(this string input) {
      string res = String.Empty;
      if (!String.IsNullOrEmpty (input)) {
        try {
          res = System.Net.IPAddress.Parse (input).AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "http://[" + input + "]" : "http://" + input;
        } catch (Exception) {
          res = String.Empty;
        }
      }

      return res;
    }
  }
}
