/*
 * Caches a workbook's name, full path, styles, worksheet collection and defined names, each read
 * or built from the owning workbook on first access and kept afterwards. Only the worksheet
 * collection can be dropped on its own. A worksheet rename does this, so the next read rewraps the
 * interop Worksheets collection. Everything else lasts until the owning wrapper replaces the whole
 * cache.
 */
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.cache
{
    /// <summary>
    ///   Cache of info used by the ExcelWorkbook object
    /// </summary>
    internal sealed class ExcelWorkbookCache : ExcelInteropCache
    {
        private string m_fullname;
        private string m_name;
        private ExcelStyles m_styles;
        private ExcelWorksheetCollection m_sheets;
        private WorkbookNamedRanges m_namedRanges;

        internal ExcelWorkbookCache(ExcelWorkbook owner) : base(owner) { }

        private ExcelWorkbook Workbook
        {
            get { return Owner as ExcelWorkbook; }
        }

        private Workbook InteropWorkbook
        {
            get { return Workbook.InteropWorkbook; }
        }

        #region FullName & Name

        internal string Name
        {
            get
            {
                if (m_name == null)
                {
                    // Read once, so a rename of the workbook after this is not seen until a new
                    // cache is created.
                    m_name = InteropWorkbook.Name;
                }

                return m_name;
            }
        }

        internal string FullName
        {
            get
            {
                if (m_fullname == null)
                {
                    // FullName is the path including the file name; like Name, it is fixed after
                    // the first read.
                    m_fullname = InteropWorkbook.FullName;
                }

                return m_fullname;
            }
        }

        #endregion

        #region Styles

        internal ExcelStyles Styles
        {
            get
            {
                if (m_styles == null)
                {
                    m_styles = new ExcelStyles(Workbook);
                }

                return m_styles;
            }
        }

        #endregion

        #region Sheets

        internal ExcelWorksheetCollection WorksheetCollection
        {
            get
            {
                if (m_sheets == null)
                {
                    // Wraps the interop Worksheets collection as it stands now, so sheets added or
                    // renamed later are missed until ReleaseWorksheetCollection clears this field.
                    m_sheets = new ExcelWorksheetCollection(Workbook, InteropWorkbook.Worksheets);
                }
                return m_sheets;
            }
        }

        /// <summary>
        ///   Release the cache of <c>ExcelWorkbookCache.WorksheetCollection</c>.  It will be
        ///   recreated next time it is requested.
        /// </summary>
        internal void ReleaseWorksheetCollection()
        {
            m_sheets = null;
        }

        #endregion

        #region Defined Names

        internal WorkbookNamedRanges NamedRanges
        {
            get
            {
                if (m_namedRanges == null)
                {
                    // Built from the workbook wrapper rather than the interop object, and only on
                    // first request.
                    m_namedRanges = new WorkbookNamedRanges(Workbook);
                }

                return m_namedRanges;
            }
        }

        #endregion
    }
}
