/*
 * Ties the application wrapper to a cache that holds no values yet; its two private properties
 * only cast the owner back to ExcelApplication and reach its interop application.
 */
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.cache
{
    /// <summary>
    ///   Cache of info used by the ExcelApplication object
    /// </summary>
    internal sealed class ExcelApplicationCache : ExcelInteropCache
    {
        internal ExcelApplicationCache(ExcelApplication owner) : base(owner) { }

        private ExcelApplication Application
        {
            get { return Owner as ExcelApplication; }
        }

        private Application InteropApplication
        {
            get { return Application.InteropApplication; }
        }

        /// <summary>
        /// Read once per cache from Excel's international settings and converted to a string.
        /// </summary>
        internal string ListSeparator
        {
            get
            {
                if (m_listSeparator == null)
                {
                    // Excel Global Option, Regional Settings, as a string.
                    m_listSeparator =
                      InteropApplication.get_International(
                      XlApplicationInternational.xlListSeparator).ToString();
                }

                return m_listSeparator;
            }
        }

        private string m_listSeparator;
    }
}
