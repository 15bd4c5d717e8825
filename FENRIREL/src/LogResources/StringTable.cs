/*
 * Supplies all of the logger's fixed text from one byte buffer that the static constructor unmasks
 * once. Each getter returns its cached string or decodes a fixed UTF-8 slice of EncodedBytes into
 * its StringCache slot, so each slice is decoded on first use and reused afterwards.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

namespace LogResources
{
  /// <summary>
  /// A lazy string provider
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  static class StringTable
  { 
    internal static byte[] EncodedBytes;
    /// <summary>
    /// One slot per getter, indexes 0 to 12; null means that slice has not been decoded yet.
    /// </summary>
    internal static string[] StringCache = new string[13];

    /// <summary>
    /// The result is stored before it is returned, so the next call for this index hits the cache;
    /// concurrent first calls may both decode.
    /// </summary>
    private static string Decode(int index, int offset, int length)
    {
      string value = Encoding.UTF8.GetString(EncodedBytes, offset, length);
      StringCache[index] = value;
      return value;
    }

    public static string GetEmptyString()  // 0
    {
      return StringCache[0] ?? Decode(0, 0, 0);
    }

    /// <summary>
    /// The seven level labels are 10-byte slices laid end to end from offset 0 to 69, in the same
    /// order as Log.Lvl.
    /// </summary>
    public static string GetNoneLabel()  // 10
    {
      return StringCache[1] ?? Decode(1, 0, 10);
    }

    public static string GetDebugLabel()  // 10
    {
      return StringCache[2] ?? Decode(2, 10, 10);
    }

    public static string GetInfoLabel()  // 10
    {
      return StringCache[3] ?? Decode(3, 20, 10);
    }

    public static string GetWarningLabel()  // 10
    {
      return StringCache[4] ?? Decode(4, 30, 10);
    }

    public static string GetErrorLabel()  // 10
    {
      return StringCache[5] ?? Decode(5, 40, 10);
    }

    public static string GetCriticalLabel()  // 10
    {
      return StringCache[6] ?? Decode(6, 50, 10);
    }

    public static string GetAlwaysLabel()  // 10
    {
      return StringCache[7] ?? Decode(7, 60, 10);
    }

    public static string GetLevelSeparator()  // 1
    {
      return StringCache[8] ?? Decode(8, 70, 1);
    }

    public static string GetEncodingName()  // 5
    {
      return StringCache[9] ?? Decode(9, 71, 5);
    }

    public static string GetEncoderFallbackText()  // 3
    {
      return StringCache[10] ?? Decode(10, 76, 3);
    }

    public static string GetDecoderFallbackText()  // 7
    {
      return StringCache[11] ?? Decode(11, 79, 7);
    }

    /// <summary>
    /// The slices are contiguous, and this last one ends at offset 105, which is the buffer's full
    /// length.
    /// </summary>
    public static string GetLogFileErrorPrefix()  // 19
    {
      return StringCache[12] ?? Decode(12, 86, 19);
    }


    static StringTable()
    {
      byte[] buffer = new byte[] {
        241,139,136,231,193,193,201,141,130,254,251,129,134,227,193,199,
        207,220,152,228,229,159,156,244,220,213,223,145,150,234,239,226,
        235,249,230,224,224,232,172,208,217,198,242,243,233,245,164,165,
        186,198,195,218,236,246,232,244,241,242,252,204,205,183,180,181,
        202,203,200,201,206,178,204,184,182,165,205,217,206,216,205,205,
        159,137,138,150,140,214,191,146,135,159,148,209,152,152,128,213,
        189,185,161,189,171,239,184,162,226
      };
      // Each byte is XORed in place with its own index and with 170; the getters' offsets assume
      // that this unmasking has already run, and the static constructor runs before any member is
      // used.
      for (var i = 0; i < buffer.Length; i++)
      {
        buffer[i] = (byte)(buffer[i] ^ i ^ 170);
      };
      StringTable.EncodedBytes = buffer;
    }
  }
}
