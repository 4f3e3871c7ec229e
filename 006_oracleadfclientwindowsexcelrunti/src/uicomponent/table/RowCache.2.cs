/*
 * Holds bookkeeping for one table row (row mode, upload flag, row id, row key, row change
 * indicator, and the cells holding the row reference and the error note) and converts it to and
 * from a compact string. The string is a comma-separated payload of up to six parts, passed
 * through RowCacheEncoder and wrapped by RowCacheHelper into a composite. Building from a string
 * unwraps, decodes and parses it in that order. Any failure in those steps marks the object
 * invalid; after that, most accessors throw RowcacheDataInvalidException, while RowMode, RowRef
 * and ErrorRowRef report Unknown or null. The parameterless constructor shares one cached
 * insert-row string across all instances.
 */
using System;
using System.Web;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal sealed class RowCache
    {
        /* Separator char  */
        private static readonly char[] s_split = RowCacheSeparator.ToCharArray();

        /* Separator char  */
        private const string RowCacheSeparator = ",";

        /* Delimiter for cache string value when row was inserted. */
        private const string RowCacheInsertMode = "I";

        /* Delimiter for cache string value when row fetched. */
        private const string RowCacheEditMode = "E";

        /* Max cache columns expected. First index is zero based. */
        private const int MaxParts = 6;

        #region Fields and Constructors
        
        // cached cache string for an Add
        private static string s_insertCacheString;

        /// <summary>
        /// Row id, row key and row change indicator are URL-encoded in the payload; the two cell
        /// references are stored as plain text.
        /// </summary>
        private string m_rowId;
        private string m_rowRef;
        private string m_rowKey;
        private string m_rowChangeIndicator;
        private bool m_uploaded;
        private string m_errorsRowRef;

        /// <summary>
        /// New objects start as insert rows; ParseRowModePart overwrites this from the first
        /// payload part.
        /// </summary>
        private RTBaseTable.RowMode m_mode = RTBaseTable.RowMode.InsertOnly;

        /// <summary>
        /// Holds the string this object was built from. It is never reassigned, so RevertChanges
        /// can parse it again.
        /// </summary>
        private string RowCacheString { set; get; }
        private bool m_invalid;

        public RowCache()
        {
            // The first call builds the string from default field values (insert mode, not
            // uploaded, everything else empty), which gives the payload I,False. Later instances
            // reuse it without encoding again.
            if (s_insertCacheString == null)
            {
                s_insertCacheString = GetCacheString();
            }
            // Fields are not parsed from this string; they already hold the same defaults the
            // string was built from.
            RowCacheString = s_insertCacheString;
        }

        public RowCache(string value)
        {
            RowCacheString = value;
            // Parsing failures do not throw here; they only set m_invalid, which callers can check
            // through IsInvalidCacheString.
            InitializeFromRowCacheString();
        }

        #endregion


        #region Public Methods

        public bool IsInvalidCacheString
        {
            get { return m_invalid; }
        }

        /// <summary>
        /// Gets/sets the Rowmode.
        /// </summary>
        public RTBaseTable.RowMode RowMode
        {
            get
            {
                // Reports Unknown instead of throwing, so callers can still classify a row whose
                // cache string is damaged.
                if (!IsInvalidCacheString)
                {
                    return m_mode;
                }
                return RTBaseTable.RowMode.Unknown;
            }
            set
            {
                AssertValidCacheString();
                m_mode = value;
            }
        }

        /// <summary>
        /// Gets/sets whether this row has been uploaded into the table.
        /// </summary>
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

        /// <summary>
        /// Gets/sets the rowid for this row.
        /// Only valid for editable rows.
        /// </summary>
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

        /// <summary>
        /// Gets/sets the rowKey for this row.
        /// Only valid for editable rows.
        /// </summary>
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

        /// <summary>
        /// Gets/sets shift delta for RowRef.
        /// </summary>
        /// <value>Row Ref</value>
        public string RowRef
        {
            get {
                // Returns null instead of throwing when the object is invalid, unlike the
                // asserting accessors.
                if (!IsInvalidCacheString)
                {
                    return m_rowRef;
                }
                return null;
            }
            set
            {
                AssertValidCacheString();
                m_rowRef = value;
            }
        }

        /// <summary>
        /// Gets/sets the cell reference that indicates the row the error note
        /// has been placed in. It is presumed to be like the RowRef but 
        /// indicate where a cell with errors markup are located.
        /// </summary>
        /// <value>Row Ref</value>
        internal string ErrorRowRef
        {
            get
            {
                if (!IsInvalidCacheString)
                {
                    return m_errorsRowRef;
                }
                return null;
            }
            set
            {
                AssertValidCacheString();
                m_errorsRowRef = value;
            }
        }

        /// <summary>
        /// Gets/sets RCI for this row.
        /// </summary>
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


        /// <summary>
        /// Gets the encoded/encrypted string representation
        /// of this cache object.
        /// </summary>
        /// <returns>cache string</returns>
        public string GetCacheString()
        {
            AssertValidCacheString();
            // Builds the payload from the current property values; an invalid object throws before
            // anything is encoded.
            string encodedPayload = RowCacheEncoder.EncodePayload(CreateCacheString());
            
            if (encodedPayload == null)
            {
                Logger.CommonLogger.LogVerbose("bad payload");
                m_invalid = true;
                // A null payload leaves the object invalid for good, so this call and every later
                // asserting call throw.
                AssertValidCacheString(); // will assert since now invalid
            }

            return RowCacheHelper.CreateComposite(encodedPayload);
        }

        public void RevertChanges()
        {
            AssertValidCacheString();
            // Fields are cleared to constructor defaults first because parsing only assigns the
            // parts present in the string. Without this step, a value set after construction, such
            // as a row key when the string has none, would survive the revert.
            m_rowId = null;
            m_rowRef = null;
            m_rowKey = null;
            m_rowChangeIndicator = null;
            m_uploaded = false;
            m_errorsRowRef = null;
            m_mode = RTBaseTable.RowMode.InsertOnly;
            // Parses the original construction string again; for a parameterless instance this is
            // the shared insert string, which sets the same defaults.
            InitializeFromRowCacheString();
        }

        #endregion

        #region Non-public Methods

        private void AssertValidCacheString()
        {
            if (m_invalid)
            {
                throw new RTErrors.RowcacheDataInvalidException();
            }
        }

        private bool ParseCacheString(string value)
        {
            // An empty string fails, so a payload must at least name a row mode.
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            string[] parts = value.Split(s_split);  

            int nParts = parts.Length;
            // More than MaxParts parts are rejected. Fewer are accepted, and parsing stops after
            // the last part present.
            if (nParts > MaxParts)
            {
                // bad value
                return false;
            }

            string part = parts[0];
            if (!ParseRowModePart(part))
            {
                // bad value
                return false;
            }

            if (nParts == 1)
            {
                // that's it
                return true;
            }

            part = parts[1];
            // Part 1 is the row id for edit rows and the uploaded flag for insert rows, matching
            // what CreateCacheString writes.
            bool updateOnly = RowMode == RTBaseTable.RowMode.UpdateOnly;

            if (updateOnly)
            {
                // should become the rowid..
                if (!ParseRowIdPart(part))
                {
                    // bad value
                    return false;
                }                
            }
            else
            {
                // Boolean.TryParse accepts the True/False text written by Uploaded.ToString(),
                // ignoring case.
                if (!ParseUploadedPart(part))
                {
                    // bad value
                    return false;
                }
            }

            if (nParts == 2)
            {
                // that's it
                return true;
            }

            // An empty part is allowed because CreateCacheString leaves skipped slots empty. For
            // example, E,a%2cb,,k parses with row id a,b, no row reference and row key k.
            if (!ParseRowRefPart(parts[2]))
            {
                // bad value
                return false;
            }

            if (nParts == 3)
            {
                // that's it
                return true;
            }

            if (!ParaseRowKeyPart(parts[3]))
            {
                // bad value
                return false;
            }

            if (nParts == 4)
            {
                // that's it
                return true;
            }

            if (!ParseRowChangeIndicatorPart(parts[4]))
            {
                // bad value
                return false;
            }

            // Sanity check: new row should not have rci in it
            if (!updateOnly && !String.IsNullOrEmpty(RowChangeIndicator))
            {
                // An insert row with a non-empty row change indicator is rejected, while an empty
                // part placed before an error reference still passes.
                return false;
            }

            if (nParts == 5)
            {
                // that's it
                return true;
            }

            // The error reference is stored without validation, unlike the row reference.
            SetErrorRowRefPart(parts[5]);

            return true;
        }

        private bool ParseRowModePart(string part)
        {
            bool isEdit = part.Equals(RowCacheEditMode);
            if (!isEdit && !part.Equals(RowCacheInsertMode))
            {
                return false;
            }

            // Assigned through the property setter, which only requires that the object is not
            // already invalid.
            RowMode = isEdit?
                RTBaseTable.RowMode.UpdateOnly:
                RTBaseTable.RowMode.InsertOnly;
                
            return true;
        }

        private bool ParseRowIdPart(string part)
        {
            string rowId;
            if (!TryUrlDecode(part, out rowId))
            {
                return false;
            }
            RowId = rowId;
            return true;
        }

        private bool ParseUploadedPart(string part)
        {
            bool uploaded;
            if (!Boolean.TryParse(part, out uploaded))
            {
                return false;
            }            
            Uploaded = uploaded;
            return true;
        }

        private bool ParseRowRefPart(string part)
        {
            if (!String.IsNullOrEmpty(part))
            {
                int col;
                int row;
                // The part must parse as a single A1 cell; the parsed column and row are
                // discarded.
                if (!ExcelRangeStringUtils.TryParseA1CellString(part, out col, out row))
                {
                    return false;
                }
                RowRef = part; // we keep the original A1 cell string here
            }
            return true;
        }

        private bool ParaseRowKeyPart(string part)
        {
            string rowKey;
            if (!TryUrlDecode(part, out rowKey))
            {
                return false;
            }
            RowKey = rowKey;
            return true;
        }

        bool ParseRowChangeIndicatorPart(string part)
        {
            string rci;
            if (!TryUrlDecode(part, out rci))
            {
                return false;
            }
            RowChangeIndicator = rci;
            return true;
        }

        void SetErrorRowRefPart(string part)
        {
            ErrorRowRef = part;
        }

        private static bool TryUrlDecode(string encoded, out string decoded)
        {
            try
            {
                // Any exception from decoding becomes a false result, which makes the whole
                // payload invalid.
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
            // Unused slots stay null, and String.Join writes them as empty text between the parts
            // that are present; last limits the output to the highest filled slot.
            string[] parts = new string[MaxParts];

            bool updateOnly = RowMode == RTBaseTable.RowMode.UpdateOnly;

            // row mode
            parts[0] = updateOnly ? 
                RowCacheEditMode : 
                RowCacheInsertMode;

            // row id / uploaded
            parts[1] =  updateOnly ? 
                HttpUtility.UrlEncode(RowId): 
                Uploaded.ToString();
            // Parts 0 and 1 are always written, so the shortest output has two parts, for example
            // I,False.
            int last = 2;

            // Cell references are written unencoded, while RowId, RowKey and RowChangeIndicator
            // are URL-encoded so that a comma in them cannot split the payload.
            if (!String.IsNullOrEmpty(RowRef))
            {
                parts[2] = RowRef;
                last = 3;
            }

            // Row key and change indicator are written only for edit rows, which keeps insert rows
            // passing the change-indicator check in ParseCacheString.
            if (updateOnly)
            {
                // row key
                if (!String.IsNullOrEmpty(RowKey))
                {
                    parts[3] = HttpUtility.UrlEncode(RowKey);
                    last = 4;
                }
            
                // row change indicator
                if (!String.IsNullOrEmpty(RowChangeIndicator))
                {
                    parts[4] = HttpUtility.UrlEncode(RowChangeIndicator);
                    last = 5;
                }
            }

            if (!String.IsNullOrEmpty(ErrorRowRef))
            {
                parts[5] = ErrorRowRef;
                // For example, an insert row not yet uploaded, with RowRef B5, ErrorRowRef C5 and
                // no key, gives I,False,B5,,,C5.
                last = 6;
            }

            return String.Join(RowCacheSeparator, parts, 0, last);
        }

        private void InitializeFromRowCacheString()
        {
            string runtimeVersion;
            // The runtime version returned with the payload is not used here.
            string encodedPayload =
                RowCacheHelper.ParseComposite(RowCacheString, out runtimeVersion);

            // Each of the three stages (unwrapping, decoding and parsing) marks the object invalid
            // on failure and stops. Fields set by parts parsed before a failing part keep their
            // values, but the asserting accessors throw.
            if (encodedPayload == null)
            {
                m_invalid = true;
                return;
            }

            string decodedPayload = RowCacheEncoder.DecodePayload(encodedPayload);

            if (decodedPayload == null)
            {
                m_invalid = true;
                return;
            }

            if (!ParseCacheString(decodedPayload))
            {
                m_invalid = true;
                return;
            }
        }
        
        #endregion
    }
}
