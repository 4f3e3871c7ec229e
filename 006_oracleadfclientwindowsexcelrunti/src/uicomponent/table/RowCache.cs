/*
 * Holds one table row's tracking state and converts it to and from the text stored in the sheet.
 * The text constructor first unwraps the composite through RowCacheHelper, which checks the
 * checksum and version. It then unscrambles the payload with RowCacheEncoder and splits the
 * comma-separated fields. Any failure marks the object invalid instead of throwing. GetCacheString
 * runs the same path in reverse. Once the object is invalid, most accessors throw
 * RowcacheDataInvalidException, while RowMode, RowRef and ErrorRowRef return Unknown or null so
 * callers can probe a damaged value without catching.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.runtime.res;
using System.Web;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal sealed class RowCache
    {
        /// <summary>
        /// RowRef and ErrorRowRef are written without URL encoding, so they must not contain a
        /// comma or every later field would shift when parsed.
        /// </summary>
        private const string RowCacheSeparator = ",";

        private const string RowCacheInsertMode = "I";
        private const string RowCacheEditMode = "E";

        #region Constructors
        /// <summary>
        /// A new row starts in insert mode, not uploaded, with every identifier null, which
        /// serializes to the payload "I,False".
        /// </summary>
        public RowCache()
        {
        }

        public RowCache(string value)
        {
            string ver;
            // Three stages can fail in turn: checksum or version, unscrambling, then field
            // parsing; each failure only sets m_invalid, leaving any fields parsed so far
            // unreachable behind the validity checks.
            string encodedPayload = RowCacheHelper.ParseComposite(value, out ver);

            if (encodedPayload == null)
            {
                m_invalid = true;
            }
            else
            {
                string plainPayload = RowCacheEncoder.DecodePayload(ver, encodedPayload);
                if (plainPayload == null)
                {
                    m_invalid = true;
                }
                else
                {
                    if (!ParseCacheString(plainPayload))
                    {
                        m_invalid = true;
                    }
                }
            }
        }
        #endregion

        public bool IsInvalidCacheString
        {
            get
            {
                return m_invalid;
            }
        }

        public RTTableComponent.RowMode RowMode
        {
            get
            {
                // Unknown instead of an exception lets callers test the mode of an unreadable
                // value.
                return (IsInvalidCacheString ? RTTableComponent.RowMode.Unknown : m_mode);
            }
            set
            {
                AssertValidCacheString();
                m_mode = value;
            }
        }

        public bool Uploaded
        {
            get
            {
                AssertValidCacheString();
                return m_uploaded;
            }
            set
            {
                AssertValidCacheString();
                m_uploaded = value;
            }
        }

        public string RowId
        {
            get
            {
                AssertValidCacheString();
                return m_rowId;
            }
            set
            {
                AssertValidCacheString();
                m_rowId = value;
            }
        }

        public string RowKey
        {
            get
            {
                AssertValidCacheString();
                return m_rowKey;
            }
            set
            {
                AssertValidCacheString();
                m_rowKey = value;
            }
        }

        public string RowRef
        {
            get
            {
                // Returns null instead of throwing when the value could not be read.
                return (IsInvalidCacheString ? null : m_rowRef);
            }
            set
            {
                AssertValidCacheString();
                m_rowRef = value;
            }
        }


        internal string ErrorRowRef
        {
            get
            {
                return (IsInvalidCacheString ? null : m_errorsRowRef);
            }
            set
            {
                AssertValidCacheString();
                m_errorsRowRef = value;
            }
        }

        public string RowChangeIndicator
        {
            get
            {
                AssertValidCacheString();
                return m_rowChangeIndicator;
            }
            set
            {
                AssertValidCacheString();
                m_rowChangeIndicator = value;
            }
        }
        
        public string GetCacheString()
        {
            AssertValidCacheString();

            string plainPayload = CreateCacheString();
            // Example: an edit row with id "a b" gives the payload "E,a+b"; the encoder folds the
            // plus into a space, decoding turns it back into plus, and UrlDecode restores "a b".
            string encodedPayload = RowCacheEncoder.EncodePayload("0", plainPayload);
            // Encoding fails when the payload holds a byte the tables reject, such as a non-ASCII
            // character in the raw RowRef; the object is then marked invalid and the assert
            // throws, leaving this instance unusable afterwards.
            if (encodedPayload == null)
            {
                Logger.CommonLogger.LogVerbose("bad payload");
                m_invalid = true;
                AssertValidCacheString();
            }
            return RowCacheHelper.CreateComposite(RowCacheHelper.CurrentVersion, encodedPayload);
        }

        private void AssertValidCacheString()
        {
            if (m_invalid)
            {
                throw new RTErrors.RowcacheDataInvalidException();
            }
        }

        private bool ParseCacheString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Split keeps empty fields, so "E,id,,key" gives four parts with an empty RowRef.
            string[] parts = value.Split(s_split);
            int numParts = parts.Length;

            // More than six fields means the text was not written by CreateCacheString.
            if (numParts > MaxParts)
            {
                return false;
            }
            string part = parts[0];

            // The mode must be parsed first because it sets RowMode, which decides how the second
            // field is read.
            if (!IsValidRowModePart(part))
            {
                return false;
            }

            if (numParts == 1)
            {
                return true;
            }
            part = parts[1];

            // Edit rows carry a URL-encoded row id in the second field, insert rows a True/False
            // uploaded flag.
            bool isUpdateMode = RowMode == RTTableComponent.RowMode.UpdateOnly;
            if (isUpdateMode)
            {
                if (!IsValidRowIdPart(part))
                {
                    return false;
                }
            }
            else
            {
                if (!IsValidUploadedPart(part))
                {
                    return false;
                }
            }

            // Later fields are optional; stopping early leaves them at their defaults.
            if (numParts == 2)
            {
                return true;
            }

            if (!IsValidRowRefPart(parts[2]))
            {
                return false;
            }

            if (numParts == 3)
            {
                return true;
            }

            // The fourth and fifth fields are read in either mode; an insert row written with only
            // an ErrorRowRef has empty slots here, which decode to empty strings.
            if (!IsValidRowKeyPart(parts[3]))
            {
                return false;
            }

            if (numParts == 4)
            {
                return true;
            }

            if (!IsValidRowChangeIndicatorPart(parts[4]))
            {
                return false;
            }

            if (numParts == 5)
            {
                return true;
            }

            if (!IsValidErrorRowRefPart(parts[5]))
            {
                return false;
            }

            return true;
        }

        private bool IsValidRowModePart(string part)
        {
            bool isEdit = part.Equals(RowCacheEditMode);
            if (!isEdit && !part.Equals(RowCacheInsertMode))
            {
                return false;
            }

            // The assignment goes through the setter's validity assert, which passes because
            // m_invalid is still false while parsing.
            RowMode = isEdit
                ? RTTableComponent.RowMode.UpdateOnly
                : RTTableComponent.RowMode.InsertOnly;

            return true;
        }

        private bool IsValidRowIdPart(string part)
        {
            string rowId;
            if (!TryUrlDecode(part, out rowId))
            {
                return false;
            }

            RowId = rowId;
            return true;
        }

        private bool IsValidUploadedPart(string part)
        {
            bool uploaded;
            // bool.TryParse ignores case and surrounding white space, so it accepts the "True" and
            // "False" written by bool.ToString.
            if (!bool.TryParse(part, out uploaded))
            {
                return false;
            }

            Uploaded = uploaded;
            return true;
        }

        private bool IsValidRowRefPart(string part)
        {
            // Stored as it stands because it is written without encoding, so this field never
            // fails.
            RowRef = part;
            return true;
        }

        private bool IsValidRowKeyPart(string part)
        {
            string rowKey;
            if (!TryUrlDecode(part, out rowKey))
            {
                return false;
            }

            RowKey = rowKey;
            return true;
        }

        private bool IsValidRowChangeIndicatorPart(string part)
        {
            string rowChangeIndicator;
            if (!TryUrlDecode(part, out rowChangeIndicator))
            {
                return false;
            }

            RowChangeIndicator = rowChangeIndicator;
            return true;
        }

        private bool IsValidErrorRowRefPart(string part)
        {
            ErrorRowRef = part;
            return true;
        }

        private static bool TryUrlDecode(string encoded, out string decoded)
        {
            // Any exception from decoding counts as a bad field instead of propagating out of the
            // constructor.
            try
            {
                decoded = HttpUtility.UrlDecode(encoded);
            }
            catch (Exception)
            {
                decoded = null;
                return false;
            }
            return true;
        }

        private string CreateCacheString()
        {
            // Unused slots stay null, and string.Join writes them as empty strings, keeping each
            // field at its position; an edit row with RowKey "k" but no RowRef gives "E,<id>,,k".
            string[] parts = new string[MaxParts];

            bool isUpdateMode = RTTableComponent.RowMode.UpdateOnly == RowMode;
            parts[0] = isUpdateMode ? RowCacheEditMode : RowCacheInsertMode;
            parts[1] = isUpdateMode
                                   ? HttpUtility.UrlEncode(RowId)
                                   : Uploaded.ToString();

            // The count ends up as the highest filled slot plus one, so trailing empty slots are
            // dropped while gaps before a later field remain.
            int validPartsCount = 2;
            if (!string.IsNullOrEmpty(RowRef))
            {
                parts[2] = RowRef;
                validPartsCount = 3;
            }
            // RowKey and RowChangeIndicator are written only for edit rows; insert rows leave
            // slots 3 and 4 empty.
            if (isUpdateMode)
            {
                if (!string.IsNullOrEmpty(RowKey))
                {
                    parts[3] = HttpUtility.UrlEncode(RowKey);
                    validPartsCount = 4;
                }
                if (!string.IsNullOrEmpty(RowChangeIndicator))
                {
                    parts[4] = HttpUtility.UrlEncode(RowChangeIndicator);
                    validPartsCount = 5;
                }
            }
            if (!string.IsNullOrEmpty(ErrorRowRef))
            {
                parts[5] = ErrorRowRef;
                validPartsCount = 6;
            }

            return string.Join(RowCacheSeparator, parts, 0, validPartsCount);
        }

        private RTTableComponent.RowMode m_mode = RTTableComponent.RowMode.InsertOnly;
        private string m_rowId;
        private string m_rowRef;
        private string m_rowKey;
        private string m_rowChangeIndicator;
        private bool m_uploaded;
        private string m_errorsRowRef;

        /// <summary>
        /// Set by the text constructor or by a failed GetCacheString, and never cleared.
        /// </summary>
        private bool m_invalid;

        private static readonly char[] s_split = RowCacheSeparator.ToCharArray();
        private const int MaxParts = 6;
    }
}
