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
    }
}
