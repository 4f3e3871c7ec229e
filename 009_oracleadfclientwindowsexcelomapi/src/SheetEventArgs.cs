/*
 * Event data naming the worksheet that a sheet event concerns; IsWorksheetEvent is true only when
 * Worksheet is set, and the internal constructor and setter keep creation and filling inside this
 * assembly.
 */
using System;

namespace oracle.adf.client.windows.excel.om.api
{
    public class SheetEventArgs : EventArgs
    {
        public ExcelWorksheet Worksheet
        {
            get;
            internal set;
        }

        public bool IsWorksheetEvent
        {
            get
            {
                return null != Worksheet;
            }
        }

        /// <summary>
        /// Should not be instantiated outside ADF DI runtime
        /// </summary>
        internal SheetEventArgs( )
        {
        }
    }
}
