/*
 * Records the time zone sensitivity of one linked worksheet as the first content atom under the
 * "TzSensitivity" type code, storing the enum member's name. TzSensitivity loads lazily from the
 * atom; a missing atom, an empty value or "NONE" gives NONE. Setting the property marks the item
 * loaded, so a set value is not overwritten by a later read, and Save writes whatever value is
 * held.
 */
using System;
using System.Linq;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    internal sealed class WorksheetTzCacheItem : WorksheetLinkedCacheItem
    {
        internal const string ItemType = "Worksheet_TimeZone_Data";

        private const string TypeCodeTzSensitivity = "TzSensitivity";

        private const int ContentStartColumn = 3;

        internal WorksheetTzCacheItem(ExcelRange itemRow)
            : base(itemRow)
        {
            // NONE is also the value Load falls back to when no atom can be read.
            InternalTzSensitivity = TzSensitivity.NONE;
        }

        internal TzSensitivity TzSensitivity
        {
            get
            {
                if (!IsLoaded)
                {
                    Load();
                }
                return InternalTzSensitivity;
            }
            set
            {
                InternalTzSensitivity = value;
                // Marks the item loaded so the getter returns this value instead of reloading it
                // from the sheet.
                IsLoaded = true;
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
            //load the first atom
            string typeCode = null;
            string serializedVal = null;
            if (FirstAtom.Read(ref typeCode, ref serializedVal))
            {
                InternalTzSensitivity = ParseSerializedValue(typeCode, serializedVal);
                Logger.CommonLogger.LogVerbose("read value from cache for time zone sensitivity: {0}", InternalTzSensitivity);
            }
            else
            {
                // default
                InternalTzSensitivity = TzSensitivity.NONE;
                Logger.CommonLogger.LogVerbose("did not read value from cache for time zone sensitivity, set to: {0}", InternalTzSensitivity);
            }
            IsLoaded = true;
        }

        private static TzSensitivity ParseSerializedValue(string typeCode, string serializedVal)
        {
            if (TypeCodeTzSensitivity.Equals(typeCode))
            {
                // Values are matched against exact, case-sensitive member names: "LOCAL" gives
                // LOCAL and "FIXED_OFFSET" gives FIXED_OFFSET, while "local" or any other text
                // throws NotImplementedException.
                if (String.IsNullOrEmpty(serializedVal) || serializedVal.Equals(ToSerializedString(TzSensitivity.NONE)))
                {
                    // default...
                    return TzSensitivity.NONE;
                }
                if (serializedVal.Equals(ToSerializedString(TzSensitivity.LOCAL)))
                {
                    return TzSensitivity.LOCAL;
                }
                if (serializedVal.Equals(ToSerializedString(TzSensitivity.FIXED_OFFSET)))
                {
                    return TzSensitivity.FIXED_OFFSET;
                }
                throw new NotImplementedException("unknown time zone sensitivity value: " + serializedVal);
            }
            throw new NotImplementedException("unknown typeCode: " + typeCode);
        }


        protected override void Save()
        {
            TzSensitivity sensitivity = InternalTzSensitivity;
            FirstAtom.Write(TypeCodeTzSensitivity, ToSerializedString(sensitivity));
        }

        private static string ToSerializedString(TzSensitivity tzs)
        {
            // Enum ToString gives the member name, such as "FIXED_OFFSET", which
            // ParseSerializedValue compares against when reading back.
            return tzs.ToString();
        }


        private TzSensitivity InternalTzSensitivity
        {
            get;
            set;
        }
    }
}
