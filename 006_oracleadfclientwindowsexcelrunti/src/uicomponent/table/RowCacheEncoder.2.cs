/*
 * Reversibly maps a string's UTF-8 bytes, each of which must lie between 32 and 122, onto other
 * bytes through four substitution tables taken in turn by position, and maps them back.
 * EncodePayload and DecodePayload convert between strings and UTF-8 bytes and hand the work to the
 * private byte loops, which share the tables and range constants. The byte at position i is
 * encoded and decoded with table i % 4, so a payload decodes only when it is whole and unshifted.
 * Any byte outside the range, or with no entry in its table, aborts the whole call, which logs the
 * byte and returns null.
 */
using System.Text;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  /// <summary>
  /// Payload encoding.  Strategy is to move all possible control characters, non-printable
  /// characters, and other delimiters out of the payload, so it can be safely hidden
  /// between '@' characters.
  /// </summary>
  internal static class RowCacheEncoder
  {
    #region Constants

    private const string LegalPayloadChars = "+!%'()*,-.0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";

    /// <summary>
    /// Inclusive bounds of the byte range that both directions accept; byte b is looked up at table
    /// index b - 32.
    /// </summary>
    private const byte FirstPayloadChar = 32; // ' '
    private const byte LastPayloadChar = 122; // 'z'

    /// <summary>
    /// Equals 122 - 32 + 1 = 91, the number of entries in each table below.
    /// </summary>
    private const int PayloadCharRangeSize = LastPayloadChar - FirstPayloadChar + 1;

    /// <summary>
    /// In plain text a '+' is looked up through the tables' first entry, the one for ' ', and a
    /// decoded ' ' is turned back into '+'.
    /// </summary>
    private const byte PlusChar = 43; // '+'
    private const byte SpaceChar = 32; // ' ', 32 == FirstPayloadChar

    /// <summary>
    /// A table entry of 255 means the byte at that index has no mapping in that table.
    /// </summary>
    private const byte NotLegalMarkerByte = byte.MaxValue;

    #endregion

    #region Encoding tables Ver0

    /// <summary>
    /// Entry k of an encoding table gives the output for input byte k + 32; DecodePayloadBytes
    /// looks up the encoded byte in the decoding table of the same number, so a round trip holds
    /// only while each encoding and decoding pair stays inverse.
    /// </summary>
    private static readonly byte[] EncodingTable0V0 = new byte[]
      {
        45, 102, 255, 255, 255, 56, 255, 76, 33, 67, 84, 255, 37, 106, 105, 255,
        122, 97, 86, 72, 73, 101, 41, 57, 117, 103, 255, 255, 255, 255, 255, 255,
        255, 95, 68, 99, 39, 116, 44, 104, 46, 87, 107, 77, 81, 113, 119, 70,
        85, 40, 115, 43, 79, 49, 112, 109, 100, 75, 111, 255, 255, 255, 255, 71,
        255, 74, 48, 42, 90, 51, 118, 88, 78, 110, 89, 54, 69, 121, 66, 82,
        108, 98, 53, 80, 65, 83, 55, 50, 120, 52, 114
      };

    private static readonly byte[] DecodingTable0V0 = new byte[]
      {
        255, 40, 255, 255, 255, 44, 255, 68, 81, 54, 99, 83, 70, 32, 72, 255,
        98, 85, 119, 101, 121, 114, 107, 118, 37, 55, 255, 255, 255, 255, 255, 255,
        255, 116, 110, 41, 66, 108, 79, 95, 51, 52, 97, 89, 39, 75, 104, 84,
        115, 76, 111, 117, 42, 80, 50, 73, 103, 106, 100, 255, 255, 255, 255, 65,
        255, 49, 113, 67, 88, 53, 33, 57, 71, 46, 45, 74, 112, 87, 105, 90,
        86, 77, 122, 82, 69, 56, 102, 78, 120, 109, 48
      };

    private static readonly byte[] EncodingTable1V0 = new byte[]
      {
        106, 118, 255, 255, 255, 117, 255, 81, 102, 99, 79, 255, 56, 89, 110, 255,
        114, 74, 112, 46, 87, 51, 67, 103, 83, 88, 255, 255, 255, 255, 255, 255,
        255, 71, 39, 42, 76, 65, 37, 78, 105, 109, 54, 113, 40, 98, 50, 44,
        49, 33, 80, 45, 70, 97, 108, 121, 90, 77, 82, 255, 255, 255, 255, 104,
        255, 107, 122, 84, 111, 72, 55, 100, 119, 66, 75, 41, 116, 52, 68, 115,
        69, 48, 101, 85, 95, 43, 57, 86, 120, 73, 53
      };

    private static readonly byte[] DecodingTable1V0 = new byte[]
      {
        255, 81, 255, 255, 255, 70, 255, 66, 76, 107, 67, 117, 79, 83, 51, 255,
        113, 80, 78, 53, 109, 122, 74, 102, 44, 118, 255, 255, 255, 255, 255, 255,
        255, 69, 105, 54, 110, 112, 84, 65, 101, 121, 49, 106, 68, 89, 71, 42,
        82, 39, 90, 56, 99, 115, 119, 52, 57, 45, 88, 255, 255, 255, 255, 116,
        255, 85, 77, 41, 103, 114, 40, 55, 95, 72, 32, 97, 86, 73, 46, 100,
        50, 75, 48, 111, 108, 37, 33, 104, 120, 87, 98
      };

    private static readonly byte[] EncodingTable2V0 = new byte[]
      {
        89, 55, 255, 255, 255, 83, 255, 40, 118, 42, 70, 255, 117, 75, 66, 255,
        53, 107, 108, 105, 109, 72, 99, 88, 43, 100, 255, 255, 255, 255, 255, 255,
        255, 104, 76, 84, 81, 95, 56, 119, 110, 121, 41, 98, 33, 48, 86, 37,
        97, 102, 85, 106, 44, 74, 69, 52, 111, 113, 115, 255, 255, 255, 255, 78,
        255, 54, 114, 79, 82, 46, 57, 90, 50, 68, 77, 67, 65, 73, 39, 80,
        116, 122, 51, 49, 71, 45, 103, 112, 120, 87, 101
      };

    private static readonly byte[] DecodingTable2V0 = new byte[]
      {
        255, 76, 255, 255, 255, 79, 255, 110, 39, 74, 41, 56, 84, 117, 101, 255,
        77, 115, 104, 114, 87, 48, 97, 33, 70, 102, 255, 255, 255, 255, 255, 255,
        255, 108, 46, 107, 105, 86, 42, 116, 53, 109, 85, 45, 66, 106, 95, 99,
        111, 68, 100, 37, 67, 82, 78, 121, 55, 32, 103, 255, 255, 255, 255, 69,
        255, 80, 75, 54, 57, 122, 81, 118, 65, 51, 83, 49, 50, 52, 72, 88,
        119, 89, 98, 90, 112, 44, 40, 71, 120, 73, 113
      };

    private static readonly byte[] EncodingTable3V0 = new byte[]
      {
        75, 57, 255, 255, 255, 43, 255, 33, 55, 84, 44, 255, 83, 77, 68, 255,
        101, 54, 69, 110, 121, 46, 42, 100, 45, 90, 255, 255, 255, 255, 255, 255,
        255, 78, 81, 79, 40, 71, 117, 50, 66, 52, 67, 48, 102, 122, 112, 56,
        74, 118, 49, 89, 37, 107, 116, 73, 82, 98, 80, 255, 255, 255, 255, 119,
        255, 41, 53, 70, 115, 105, 103, 111, 86, 39, 113, 99, 95, 87, 76, 85,
        65, 114, 72, 97, 104, 106, 88, 108, 120, 109, 51
      };

    private static readonly byte[] DecodingTable3V0 = new byte[]
      {
        255, 39, 255, 255, 255, 84, 255, 105, 68, 97, 54, 37, 42, 56, 53, 255,
        75, 82, 71, 122, 73, 98, 49, 40, 79, 33, 255, 255, 255, 255, 255, 255,
        255, 112, 72, 74, 46, 50, 99, 69, 114, 87, 80, 32, 110, 45, 65, 67,
        90, 66, 88, 44, 41, 111, 104, 109, 118, 83, 57, 255, 255, 255, 255, 108,
        255, 115, 89, 107, 55, 48, 76, 102, 116, 101, 117, 85, 119, 121, 51, 103,
        78, 106, 113, 100, 86, 70, 81, 95, 120, 52, 77
      };

    // Order of encoding and decoding tables for version 0 encoding.
    private static readonly byte[][] EncodingTablesV0
      = new byte[][] { EncodingTable0V0, EncodingTable1V0, EncodingTable2V0, EncodingTable3V0 };

    /// <summary>
    /// Must list the decoding tables in the same order as EncodingTablesV0, because position i uses
    /// table i % 4 in both directions.
    /// </summary>
    private static readonly byte[][] DecodingTablesV0
      = new byte[][] { DecodingTable0V0, DecodingTable1V0, DecodingTable2V0, DecodingTable3V0 };

    /** Number of alphabet encode/decode tables to cycle thru; ver 0 */
    private const int NumEncodingTablesV0 = 4;

    #endregion

    #region Public entry points

    /// <summary>
    /// Returns null, not an exception, when any character falls outside ' '..'z'; a non-ASCII
    /// character always fails because its UTF-8 bytes are 128 or more. An empty string gives an
    /// empty string.
    /// </summary>
    public static string EncodePayload(string plainPayload)
    {
      var encodedPayload = EncodePayloadBytes(Encoding.UTF8.GetBytes(plainPayload));
      return encodedPayload != null ? Encoding.UTF8.GetString(encodedPayload) : null;
    }

    public static string DecodePayload(string encodedPayload)
    {
      // The input must be the whole string EncodePayload produced, read from its first character,
      // since each position decides which table undoes it.
      var plainPayload = DecodePayloadBytes(Encoding.UTF8.GetBytes(encodedPayload));
      return plainPayload != null ? Encoding.UTF8.GetString(plainPayload) : null;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Writes each output byte at the same position as its input byte, so the result has the
    /// input's length; the first failing byte discards everything encoded so far.
    /// </summary>
    private static byte[] EncodePayloadBytes(byte[] input)
    {
      int len = input.Length;
      byte[] encodedBytes = new byte[len];
      byte curByteToEncode;

      // encodingTablesIndex advances only after a byte is stored and every failure returns, so it
      // stays equal to i and picks table i % 4, just as decoding does.
      for (int i = 0, encodingTablesIndex = 0; i < len; i++)
      {
        byte[] encodingTable = EncodingTablesV0[encodingTablesIndex % NumEncodingTablesV0];
        curByteToEncode = input[i];

        // check for illegal range
        if (curByteToEncode < FirstPayloadChar || curByteToEncode > LastPayloadChar)
        {
          Logger.CommonLogger.LogVerbose("illegal char cannot be encoded: {0}", curByteToEncode.ToString("X2"));
          return null;
        }

        // check for '+' special case; a '+' in the plain text is encoded via the ' ' entry of the lookup tables
        if (curByteToEncode == PlusChar)
        {
          // So a '+' (43) is looked up at index 0 instead of index 11.
          curByteToEncode = SpaceChar; // ' ' is special marker for '+'
        }

        // valid char, encode it; equate output value at this char to the ascii table entry for the appropriate output value
        int calculatedTableEntry = curByteToEncode - FirstPayloadChar;

        // lookup encoded char in appropriate table
        byte encodedByte = encodingTable[calculatedTableEntry];

        // char has no encoding in this table
        if (encodedByte == NotLegalMarkerByte)
        {
          // Reached when the entry for this byte in the current table is 255.
          Logger.CommonLogger.LogVerbose("illegal char cannot be encoded: {0}", curByteToEncode.ToString("X2"));
          return null; // abort encoding
        }

        encodedBytes[encodingTablesIndex++] = encodedByte;
      }
      return encodedBytes;
    }

    /// <summary>
    /// Decode a payload using the correct alphabet lookup tables.
    /// </summary>
    /// <param name="encodedBytes">Bytes to decode</param>
    /// <returns>Decoded bytes, or null if couldn't decode (bad encoded char, etc.)</returns>
    private static byte[] DecodePayloadBytes(byte[] encodedBytes)
    {
      int len = encodedBytes.Length;
      byte[] plainTextBytes = new byte[len];

      for (int i = 0; i < len; i++)
      {
        // The table choice must match the encoder's: for example, the byte at position 5 uses
        // table 1 in both directions.
        byte[] decodingTable = DecodingTablesV0[i % NumEncodingTablesV0];

        byte curByteToDecode = encodedBytes[i];

        // check for illegal range
        if (curByteToDecode < FirstPayloadChar || curByteToDecode > LastPayloadChar)
        {
          Logger.CommonLogger.LogVerbose("illegal char cannot be decoded: {0}", curByteToDecode.ToString("X2"));
          return null; // abort decoding
        }

        // For example, an encoded 'A' (65) is looked up at index 65 - 32 = 33 of the table for its
        // position.
        byte decodedByte = decodingTable[curByteToDecode - FirstPayloadChar];

        // char has no decoding in this table
        if (decodedByte == NotLegalMarkerByte)
        {
          Logger.CommonLogger.LogVerbose("illegal char cannot be decoded: {0}", curByteToDecode.ToString("X2"));
          return null; // abort decoding
        }

        // check for '+' special case, that marked by ' ' in decode table
        if (decodedByte == SpaceChar)
        {
          // Every decoded ' ' becomes '+', mirroring the encoder's substitution.
          decodedByte = PlusChar;
        }

        plainTextBytes[i] = decodedByte;
      }
      return plainTextBytes;
    }

    #endregion
  }
}
