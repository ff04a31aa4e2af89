/*
 * Adds string helpers for regex tests and capture extraction, turning a string dictionary into an
 * escaped `key=value&key=value` string and back, lowercasing text with underscores, and formatting
 * a byte count with a size suffix.
 */
using System.Linq;

namespace util {
  internal static class StringExtensions {
    public static bool IsMatch(this string s, System.Text.RegularExpressions.Regex regex) {
      return regex.IsMatch(s);
    }
    public static bool IsMatch(this string s, string regex) {
      return s.IsMatch(new System.Text.RegularExpressions.Regex(regex));
    }
    public static string[] Match(this string s, System.Text.RegularExpressions.Regex regex) {
      System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
      System.Text.RegularExpressions.Match m = regex.Match(s);
      // Returns null rather than an empty array when nothing matches; otherwise element 0 is the
      // whole match and later elements are the capture groups in order.
      if (!m.Success) return null;
      for (int i=0; i<m.Groups.Count; ++i) result.Add(m.Groups[i].Value);
      return result.ToArray();
    }
    public static string[] Match(this string s, string regex) {
      return s.Match(new System.Text.RegularExpressions.Regex(regex));
    }

    public static string Serialize(this System.Collections.Generic.Dictionary<string, string> dic) {
      return string.Join("&", dic.Select((kvp) => System.Uri.EscapeDataString(kvp.Key) + "=" + System.Uri.EscapeDataString(kvp.Value)));
    }
    public static System.Collections.Generic.Dictionary<string, string> Deserialize(this string data) {
      string[] pairs = data.Split(new char[]{'&'});
      System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
      foreach (string pairStr in pairs) {
        string[] pair = pairStr.Split(new char[]{'='});
        // Pieces without exactly one '=' are dropped, and Add throws if an unescaped key appears
        // twice.
        if (pair.Length == 2)
          result.Add(System.Uri.UnescapeDataString(pair[0]), System.Uri.UnescapeDataString(pair[1]));
      }
      return result;
    }
    public static string ToSnakeCase(this string text) {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      bool prevUpper = false;

      foreach (char c in text) {
        bool isUpper = char.IsUpper(c);
        if (isUpper && prevUpper)
          builder.Append('_');

        builder.Append(char.ToLowerInvariant(c));
        // The flag holds whether the current character was not uppercase, so an underscore goes
        // before an uppercase letter that follows a non-uppercase one: "fooBar" gives "foo_bar",
        // while "ABc" gives "abc" with no underscore.
        prevUpper = !isUpper;
      }

      return builder.ToString();
    }
    public static string FormatBytes(long bytes, ByteSuffix inputBase = ByteSuffix.Byte, ByteUnitBase byteUnitBase = ByteUnitBase.Binary) {
      string[] Suffix = new string[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB" }; // Longs run out around EB
      int unit = (int) byteUnitBase;

      // The input is first scaled to plain bytes, so 2 with KiloByte and Binary becomes 2048.
      bytes *= (long) System.Math.Pow(unit, (double) inputBase);
      double readable = bytes;
      int i = 0;
      // Each step divides by the base until the value drops below it, so 1536 in Binary gives
      // readable 1.5 at index 1, printed as "1.5 KB".
      for (; i < Suffix.Length && bytes >= unit; i++, bytes /= unit) {
          readable = (double) bytes / unit;
      }
      return $"{readable:0.##} {Suffix[i]}";
    }
    public enum ByteSuffix { Byte, KiloByte, MegaByte, GigaByte, TerraByte, PetaByte, ExaByte, ZetaByte, }
    public enum ByteUnitBase { Decimal = 1000, Binary = 1024, }
  }
}
