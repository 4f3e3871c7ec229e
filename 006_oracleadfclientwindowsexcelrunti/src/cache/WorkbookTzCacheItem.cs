/*
 * Reads and writes the workbook time zone entry in one row of the cache, as a type code and
 * serialized text starting at column 2. The value is loaded from the row the first time it is read
 * and kept in memory after that. Setting it changes only the in-memory copy, and Save writes that
 * copy back, either storing the serialized TimeZoneInfo or clearing the entry when the value is
 * null.
 */
using System;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    ///   Self manipulating cache item that can allow basic read/write functionality against the ADFdi RT cache entries
    ///   for Workbook Time Zone cache information.
    /// </summary>
    internal sealed class WorkbookTzCacheItem : RowStorageItem
    {
        /// <summary>
        /// Type code stored next to the value; Load rejects any entry that carries a different
        /// code.
        /// </summary>
        private const string TypeCodeTimeZoneInfo = "TimeZoneInfo";

        internal const string ItemType = "Workbook_TimeZone_Data"; // Don't localize

        /// <summary>
        /// The column where the type code and value pair begins for this item.
        /// </summary>
        private const int ContentStartColumn = 2; // TimeZoneInfo serialized

        /// <summary>
        ///   Package private constructor for creation by WorkbookCache.
        /// </summary>
        internal WorkbookTzCacheItem(ExcelRange itemRow)
            : base(itemRow)
        {
        }

        /// <summary>
        ///   Gets/sets the TimeZoneInfo value.  The value may or may not be initially or really available.  If the values
        ///   is unavailable, it will return a cache-miss with GetValue()
        /// </summary>
        /// <remark>
        ///   The succeeding values will be saved to cache.
        /// </remark>
        internal TimeZoneInfo TimeZoneInfo
        {
            get
            {
                // Loads only once per instance; later reads return the in-memory value even if the
                // sheet has changed since.
                if (!IsLoaded)
                {
                    Load();
                }
                return InternalTimeZoneInfo;
            }
            set { InternalTimeZoneInfo = value; }
        }

        #region --- RowStorageItem implementation ---

        protected override int FirstContentColumn
        {
            get { return ContentStartColumn; }
        }

        /// <summary>
        ///   Attempts to read the cached TimeZone info.
        /// </summary>
        protected override void Load()
        {
            string typeCode = null;
            string serializedVal = null;
            // If no entry can be read, the time zone becomes null and the item still counts as
            // loaded, so later reads do not try again.
            if (FirstAtom.Read(ref typeCode, ref serializedVal))
            {
                this.InternalTimeZoneInfo = ParseSerializedValue(typeCode, serializedVal);
            }
            else
            {
                this.InternalTimeZoneInfo = null;
            }
            this.IsLoaded = true;
        }

        /// <summary>
        ///   Attempts to parse the type and serialized value passed in.
        /// </summary>
        /// <returns>the parsed value</returns>
        /// <exception cref="System.NotImplementedException">throws if typeCode is unknown.</exception>
        private TimeZoneInfo ParseSerializedValue(string typeCode, string serializedVal)
        {
            // An empty serialized value means no time zone. Any type code other than the expected
            // one throws instead of returning null.
            if (TypeCodeTimeZoneInfo.Equals(typeCode))
            {
                if (String.IsNullOrEmpty(serializedVal))
                    return null;
                // Uses the .NET string form of TimeZoneInfo, which round-trips with
                // ToSerializedString in Save.
                return TimeZoneInfo.FromSerializedString(serializedVal);
            }
            else
            {
                throw new NotImplementedException("unknown typeCode: " + typeCode);
            }
        }

        protected override void Save()
        {
            TimeZoneInfo value = InternalTimeZoneInfo;
            // A null time zone clears the entry rather than writing an empty value, so Load later
            // reads nothing and returns null.
            if (value != null)
            {
                // Do the actual save for the delegated time zone info...
                FirstAtom.Write(TypeCodeTimeZoneInfo, value.ToSerializedString());
            }
            else
            {
                FirstAtom.Clear();
            }
        }

        #endregion --- RowStorageItem implementation ---

        /// <summary>
        /// The in-memory copy shared by the property, Load and Save.
        /// </summary>
        private TimeZoneInfo InternalTimeZoneInfo { get; set; }
    }
}
