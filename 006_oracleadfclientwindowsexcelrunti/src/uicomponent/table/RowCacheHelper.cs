/*
 * Wraps an encoded payload with an integrity check and a version tag to make the text stored for a
 * row, and unwraps and verifies that text again. The layout is eight uppercase hex digits of a
 * CRC-32 over the encoded payload, then the payload, then the one-character version "0".
 * ParseComposite peels these off in order: version from the end, then checksum from the front,
 * then the payload in between. It returns null at the first failure and logs the reason verbosely.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.util;
using System.Globalization;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal static class RowCacheHelper
    {
        internal const string CurrentVersion = "0";
        /// <summary>
        /// A 32-bit value in "X8" form is always eight digits, so the checksum can be cut off by
        /// length alone.
        /// </summary>
        private const int CrcLength = 8;

        #region Helper methods
        public static string CreateComposite(string ver, string encodedPayload)
        {
            string checksum = CreateCRC32Checksum(encodedPayload);
            return CreateComposite(ver, encodedPayload, checksum);
        }

        public static string CreateComposite(string ver, string encodedPayload, string checksum)
        {
            // Example: payload "abc" gives its eight checksum digits, then "abc", then "0", 12
            // characters in all.
            return checksum + encodedPayload + CurrentVersion;
        }
        #endregion

        public static string ParseComposite(string composite, out string ver)
        {
            uint crc; // swallowed value
            return ParseComposite(composite, out ver, out crc);
        }

        private static string ParseComposite(string composite, out string ver, out uint crc)
        {
            crc = 0;
            // The version is checked and removed first, so the later steps see only checksum plus
            // payload.
            ver = VerifyVersion(composite, CurrentVersion, CurrentVersion, out composite);
            if(string.IsNullOrEmpty(ver))
            {
                return null;
            }

            string checksum = GetChecksum(composite, ver);
            if (string.IsNullOrEmpty(checksum))
            {
                return null;
            }

            string encodedPayload = GetPayload(composite, ver);
            if (string.IsNullOrEmpty(encodedPayload))
            {
                return null;
            }

            if (!VerifyChecksum(checksum, encodedPayload, ver, out crc))
            {
                return null;
            }

            return encodedPayload;
        }

        private static string GetPayload(string composite, string ver)
        {
            // After the version is stripped, at least 8 + VersionLength = 9 characters are needed,
            // so at least one payload character must follow the checksum.
            if(string.IsNullOrEmpty(composite) || composite.Length < (8 + VersionLength))
            {
                Logger.CommonLogger.LogVerbose(
                    "bad payload in composite string: {0}", composite);
                return null;
            }

            return composite.Substring(8);
        }

        internal static readonly int VersionLength = CurrentVersion.Length;
        internal static string VerifyVersion(string composite, string minVersion, string maxVersion, out string stripped)
        {
            stripped = null;
            if (String.IsNullOrEmpty(composite) || composite.Length < VersionLength)
            {
                Logger.CommonLogger.LogVerbose("bad encoded string, version not found: {0}", composite);
                return null;
            }

            // always session-locked to current version for now, this is not used
            // right now, but is intended for the day when we need to read the 
            // various encoded versions for synchronization of items across 
            // sessions.
            string version = composite.Substring(composite.Length - VersionLength, VersionLength);
            if(!version.Equals(minVersion))
            {
                Logger.CommonLogger.LogVerbose("bad encoded string, unsupported version found: {0}", composite);
                return null;
            }

            stripped = composite.Substring( 0, composite.Length - VersionLength );
            return version;
        }        

        public static string CreateCRC32Checksum(string input) 
        {
            // CRCUtils.CreateCrc32 is used on both the writing and the checking side, so it must
            // give the same value for the same text on both.
            return CRCUtils.CreateCrc32(input).ToString("X8");
        }

        private static string GetChecksum(string composite, string ver)
        {
            if(String.IsNullOrEmpty(composite) || composite.Length < 8)
            {
                Logger.CommonLogger.LogVerbose("CRC not found in composite string: {0}", composite);
                return null;
            }

            return composite.Substring(0, 8);
        }

        private static bool VerifyChecksum(string crcStr, string encodedPayload, string ver, out uint crc)
        {
            try
            {
                // Eight hex digits always fit in a uint; any non-hex digit raises FormatException,
                // handled below.
                crc = uint.Parse(crcStr, NumberStyles.HexNumber);

                // Recomputed over the received payload, so a changed, dropped or added payload
                // character makes the values differ and the row is rejected before decoding.
                uint oldCrc = CRCUtils.CreateCrc32(encodedPayload);
                if(oldCrc == crc)
                {
                    return true;
                }

                Logger.CommonLogger.LogVerbose(
                    "checksum mismatch for payload: {0} new: {1} old: {2}", encodedPayload, oldCrc, crc);
                return false;
            }
            catch (FormatException e)
            {
                Logger.CommonLogger.LogVerbose(e,
                    "CRC ({0}) not in correct format for payload: {1}", crcStr, encodedPayload); 
                // A malformed checksum yields crc 0 and a failed check, never an exception to the
                // caller.
                crc = 0;
                return false;
            }
        }
    }
}
