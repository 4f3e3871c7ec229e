/*
 * Hashing for the workbook's tamper check: the same metadata text must give the same hash at
 * publish time and at run time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace oracle.adf.client.windows.excel.common.util
{
  /// <summary>
  /// Security related utilities.
  /// </summary>
  public static class SecurityUtils
  {
    /// <summary>
    /// SHA-1 hash of the string's UTF-8 bytes, Base64 encoded.
    /// </summary>
    public static string ComputeSHA1Hash(string value)
    {
      using (SHA1 sha1 = SHA1.Create())
      {
        return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)));
      }
    }
  }
}
