/*
 * Encodes strings to UTF-8 bytes and decodes them back through the shared Encoding.UTF8 instance.
 */
using System.Text;

namespace oracle.adf.client.windows.common
{
    public static class EncodingUtils
    {
        /// <summary>
        /// Convenience method to get the utf-8 encoded byte array for a string
        /// </summary>
        public static byte[] GetUTF8Bytes(string input)
        {
            // A null string throws ArgumentNullException, and no byte-order mark is written.
            return Encoding.UTF8.GetBytes(input);
        }

        /// <summary>
        /// Convenience method to get a string using utf-8 decoding over the bytes specified.
        /// </summary>
        public static string GetUTF8String(byte[] input)
        {
            // Invalid byte sequences decode to the replacement character instead of throwing.
            return Encoding.UTF8.GetString(input);
        }
    }
}
