/*
 * Computes the standard reflected CRC-32 checksum, either over bytes or over a string's UTF-8
 * bytes. The static constructor fills a 256-entry lookup table once, before any call, and both
 * overloads read it. Each byte is folded into a running accumulator through one table lookup. The
 * table, the all-ones start and the final inversion must match the peer's exactly for client and
 * server checksums to agree.
 */
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.common.util {
  /// <summary>
  /// This class contains a collection of utilities for computing cyclic redundancy checks
  /// (CRC) that may be useful across different applications.
  /// </summary>
  public static class CRCUtils {

    // polynomial table used to compute a 32 bit cyclic redundancy checksum.
    // This table is constructed off of the standard polynomial.
    // WARNING:  THIS SHOULD NOT BE CHANGED, SINCE IT WILL PROVIDE INCORRECT CHECKSUMS
    // IN CLIENT-SERVER COMMUNICATIONS.
    //
    // Correctness of the table may be validated by observing the results of 
    // http://www.febooti.com/products/filetweak/members/hash-and-crc/source-code.html
    // which may also be cross checked via perl by running
    //
    //   use String::CRC32
    //   crc32([string])
    //
    private static uint[] s_polynomialTable;
    
    static CRCUtils() {
      s_polynomialTable = new uint[256];
      // This is the reflected form of the standard CRC-32 polynomial, which matches the
      // right-shifting, low-bit-first loop below.
      uint polynomial = 0xedb88320;
      for (uint i = 0; i < 256; i++) {
        uint partialResult = i;
        // Each entry runs eight single-bit division steps: a set low bit shifts right and xors in
        // the polynomial, and a clear one only shifts. Index 0 gives 0; index 128 shifts seven
        // times down to 1 and then yields the polynomial itself.
        for (uint j = 8; j > 0; j--) {
          if ((partialResult & 1) == 1) {
            partialResult = (partialResult >> 1) ^ polynomial;
          } else {
            partialResult >>= 1;
          }
        }
        s_polynomialTable[i] = partialResult;
      }
    }

    /// <summary>
    /// Creates a cyclic redundancy check (CRC) of an array of bytes.
    /// </summary>
    /// <param name="bytes">bytes whose CRC should be computed</param>
    /// <returns>CRC for the array of bytes.  It should never return 0.</returns>
    public static uint CreateCrc32(byte[] bytes) {
      // The accumulator starts at all ones and is inverted on return. An empty array therefore
      // returns ~uint.MaxValue, which is 0, and a null array throws when Length is read.
      uint accumlator = uint.MaxValue;

      //
      // xor each byte of the input string against the previous result of 
      // the accumlator and a known polynomial.  save the result of each 
      // partial computation in the accumlator.
      //
      int byteArrayLength = bytes.Length;
      for (int i = 0; i < byteArrayLength; i++) {
        // The low byte of input xor accumulator selects the table entry, while the rest of the
        // accumulator moves down eight bits. For a first byte of 0x00 the index is 0xFF.
        accumlator = (accumlator >> 8)
                           ^ s_polynomialTable[(bytes[i] ^ accumlator) & 0xff];
      }
      
      return ~accumlator;
    }

    /// <summary>
    /// Creates a cyclic redundancy check (CRC) of a string.
    /// </summary>
    /// <param name="input">string whose CRC should be computed</param>
    /// <returns>CRC for the string.  It should never return 0.</returns>
    public static uint CreateCrc32(string input) {
      // The checksum covers the UTF-8 bytes, so the peer must hash the same encoding of the
      // string.
      byte[] inputBytes = EncodingUtils.GetUTF8Bytes(input);
      return CreateCrc32(inputBytes);
    }
  }
}
