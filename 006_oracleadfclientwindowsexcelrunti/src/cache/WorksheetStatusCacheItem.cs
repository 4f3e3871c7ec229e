/*
 * Caches a per-worksheet status message in a worksheet-linked row, stored as the first content
 * atom under the "StatusMessage" type code. The message is read lazily on first access to
 * StatusMessage and written back by Save. Load never yields null: a missing atom or empty stored
 * value reads back as an empty string.
 */
using System;
using System.Linq;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    internal sealed class WorksheetStatusCacheItem : WorksheetLinkedCacheItem
    {
        internal const string ItemType = "Worksheet_Status_Data";

        private const string TypeCodeStatusMessage = "StatusMessage";

        /// <summary>
        /// Column 3 follows the link cell in column 2, matching the base's first content column.
        /// </summary>
        private const int ContentStartColumn = 3;

        internal WorksheetStatusCacheItem(ExcelRange itemRow)
            : base(itemRow)
        {
            InternalStatusMessage = String.Empty;
        }

        internal string StatusMessage
        {
            get
            {
                if (!IsLoaded)
                {
                    Load();
                }
                return InternalStatusMessage;
            }
            // Setting does not mark the item loaded, so a get before any Load calls Load and
            // replaces the set value with the stored one.
            set
            {
                InternalStatusMessage = value;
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
                InternalStatusMessage = ParseSerializedValue(typeCode, serializedVal);
                Logger.CommonLogger.LogVerbose("read value from cache for status message: {0}", InternalStatusMessage);
            }
            else
            {
                InternalStatusMessage = String.Empty;
                Logger.CommonLogger.LogVerbose("did not read value from cache for worksheet status message, set to empty string");
            }
            IsLoaded = true;
        }

        private static string ParseSerializedValue(string typeCode, string serializedVal)
        {
            // Any other type code throws NotImplementedException on first read.
            if (TypeCodeStatusMessage.Equals(typeCode))
            {
                if (String.IsNullOrEmpty(serializedVal))
                {
                    return String.Empty;
                }
                else
                {
                    return serializedVal;
                }
            }
            throw new NotImplementedException("unknown typeCode: " + typeCode);
        }


        protected override void Save()
        {
            FirstAtom.Write(TypeCodeStatusMessage, InternalStatusMessage);
        }

        private string InternalStatusMessage
        {
            get;
            set;
        }
    }
}
