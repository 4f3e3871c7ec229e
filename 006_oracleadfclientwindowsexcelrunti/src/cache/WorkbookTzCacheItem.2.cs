/*
 * Stores the workbook's time zone as one typed atom in a row-storage cache row, loaded lazily from
 * the first atom on the first read of TimeZoneInfo. The value is kept as a TimeZoneInfo serialized
 * string under the "TimeZoneInfo" type code, and Save writes it back or clears the atom when the
 * value is null.
 */
using System;
using oracle.adf.client.windows.excel.om.api;
using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    internal sealed class WorkbookTzCacheItem : RowStorageItem
    {
        internal const string ItemType = "Workbook_TimeZone_Data";

        private const string TypeCodeTimeZoneInfo = "TimeZoneInfo";

        /// <summary>
        /// Content atoms begin at column 2 here; the worksheet-linked items begin at column 3
        /// because column 2 holds their link.
        /// </summary>
        private const int ContentStartColumn = 2;

        internal WorkbookTzCacheItem(ExcelRange itemRow)
            : base(itemRow)
        {
        }

        internal TimeZoneInfo TimeZoneInfo
        {
            get
            {
                if (! IsLoaded)
                {
                    Load();
                }
                return InternalTimeZoneInfo;
            }
            // Setting does not mark the item loaded, so a get before any Load calls Load and
            // replaces the set value with the stored one.
            set
            {
                InternalTimeZoneInfo = value;
            }
        }


        protected override int FirstContentColumn
        {
            get
            {
                return ContentStartColumn;
            }
        }

        protected override void Load()
        {
            //load the first atom.. and return a time zone info object for it.
            string typeCode = null;
            string serializedVal = null;
            // A missing atom yields null rather than an error.
            if (FirstAtom.Read(ref typeCode, ref serializedVal))
            {
                InternalTimeZoneInfo = ParseSerializedValue(typeCode, serializedVal);
            }
            else
            {
                InternalTimeZoneInfo = null;
            }
            IsLoaded = true;
        }

        private static TimeZoneInfo ParseSerializedValue(string typeCode, string serializedVal)
        {
            // Any other type code throws NotImplementedException on first read; an empty stored
            // string reads back as null.
            if (TypeCodeTimeZoneInfo.Equals(typeCode))
            {
                if (String.IsNullOrEmpty(serializedVal))
                {
                    return null;
                }
                else
                {
                    return TimeZoneInfo.FromSerializedString(serializedVal);
                }
            }
            throw new NotImplementedException("unknown typeCode: " + typeCode);
        }


        protected override void Save()
        {
            TimeZoneInfo value = InternalTimeZoneInfo;
            if (value != null)
            {
                // A null value clears the atom, which Load then reads back as null.
                FirstAtom.Write(TypeCodeTimeZoneInfo, value.ToSerializedString());
            }
            else
            {
                FirstAtom.Clear();
            }
        }

        private TimeZoneInfo InternalTimeZoneInfo
        {
            get;
            set;
        }
    }
}
