/*
 * Wraps an encoded payload into a composite string made of an eight-digit uppercase hex checksum
 * from CRCUtils.CreateCrc32, the payload itself and a one-character version, and takes such a
 * string apart again. ParseComposite first strips and checks the trailing version, then splits the
 * rest into checksum and payload and recomputes the checksum of the payload for comparison; any
 * failed step logs and returns null. For example, "0123ABCDxyz0" yields version "0", checksum
 * "0123ABCD" and payload "xyz", which is returned only if CreateCrc32("xyz") equals 0x0123ABCD.
 */
using System;
using System.Linq;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.util;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Creates the composite (checksum, encoded payload, version)
    /// and parses it back.
    /// </summary>
    internal static class RowCacheHelper
    {
        internal const string CurrentVersion = "0";
        internal static readonly int VersionLength = CurrentVersion.Length; // version has to be one character for the new encoding

        /// <summary>
        /// Parsing takes exactly the first 8 characters as the checksum, matching the X8 format
        /// used by CreateCRC32Checksum.
        /// </summary>
        private const int CrcLength = 8;

        public static string CreateComposite(string encodedPayload)
        {
            var crc = CreateCRC32Checksum(encodedPayload);
            return CreateComposite(encodedPayload, crc);
        }

        /// <summary>
        /// The checksum is prepended as given; ParseComposite can read it back only if it is
        /// exactly 8 hex digits.
        /// </summary>
        public static string CreateComposite(string encodedPayload, string checksum)
        {
            return checksum + encodedPayload + CurrentVersion;
        }

        #region static parsing functions moved from class RowCache

        /// <summary>
        /// Same as the three-argument overload, but the parsed checksum is discarded.
        /// </summary>
        public static string ParseComposite(String composite, out String ver)
        {
            uint crc;
            return ParseComposite(composite, out ver, out crc);
        }

        internal static string ParseComposite(string composite, out string ver, out uint crc)
        {
            // Assigned first so that crc is 0 on every early return before the checksum is parsed.
            crc = 0;

            // composite is replaced by the string without its version, so the later steps never
            // see the version character.
            ver = VerifyVersion(composite, CurrentVersion, out composite);
            if (string.IsNullOrEmpty(ver))
            {
                return null;
            }

            var crcInFile = GetChecksum(composite);

            if (string.IsNullOrEmpty(crcInFile))
            {
                return null;
            }

            var encodedPayload = GetPayload(composite);

            if (string.IsNullOrEmpty(encodedPayload))
            {
                return null;
            }

            if (!VerifyChecksum(crcInFile, encodedPayload, out crc))
            {
                return null;
            }

            return encodedPayload;
        }

        private static String GetPayload(string composite)
        {
            // Requires at least one character after the checksum, so a composite with an empty
            // payload is rejected.
            if (string.IsNullOrEmpty(composite) || composite.Length < (CrcLength + 1))
            {
                Logger.CommonLogger.LogVerbose("bad payload in composite string: {0}", composite);
                return null;
            }
            return composite.Substring(CrcLength);
        }

        internal static string VerifyVersion(string composite, string minVersion, out string stripped)
        {
            stripped = null;
            if (string.IsNullOrEmpty(composite) || composite.Length < VersionLength)
            {
                Logger.CommonLogger.LogVerbose("bad encoded string, version not found: {0}", composite);
                return null;
            }
            string ver = composite.Substring(composite.Length - VersionLength, VersionLength);
            // Requires an exact match with minVersion, not a comparison by order.
            if (!ver.Equals(minVersion))
            {
                Logger.CommonLogger.LogVerbose("bad encoded string, unsupported version found: {0}", composite);
                return null;
            }

            stripped = composite.Substring(0, composite.Length - VersionLength);
            return ver;
        }

        public static string CreateCRC32Checksum(string input)
        {
            return CRCUtils.CreateCrc32(input).ToString("X8"); // CRC is 32 bits, or 8 hex digits
        }

        private static string GetChecksum(string composite)
        {
            if (string.IsNullOrEmpty(composite) || composite.Length < CrcLength)
            {
                Logger.CommonLogger.LogVerbose("CRC not found in composite string: {0}", composite);
                return null;
            }
            return composite.Substring(0, CrcLength);
        }

        private static bool VerifyChecksum(string crcStr, string encodedPayload, out uint crc)
        {
            try
            {
                // Eight hex digits always fit a uint, so a well-formed checksum cannot overflow
                // here; non-hex text throws FormatException, which is handled below.
                crc = uint.Parse(crcStr, System.Globalization.NumberStyles.HexNumber);
                var calculatedCrc = CRCUtils.CreateCrc32(encodedPayload);
                if (calculatedCrc == crc)
                {
                    return true;
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("checksum mismatch for payload: {0} new: {1} old: {2}",
                                                    encodedPayload, calculatedCrc, crc);
                    return false;
                }
            }
            catch (FormatException excep)
            {
                Logger.CommonLogger.LogVerbose(excep, "CRC ({0}) not in correct format for payload: {1}", crcStr, encodedPayload);
                // The out value must be set on this path too; callers see 0 when the checksum text
                // is unreadable.
                crc = 0;
                return false;
            }
        }

        #endregion static parsing functions moved  from class RowCache
    }
}
