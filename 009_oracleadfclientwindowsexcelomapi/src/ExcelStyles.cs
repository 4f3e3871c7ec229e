/*
 * Caches a workbook's cell styles by name on top of its Styles COM collection. The collection is
 * fetched from Workbook.InteropWorkbook on first use and then reused. FindStyle checks the name
 * map first and only then asks the collection. GetAllStyleNames and AddNewStyle also record every
 * style they touch, so later lookups are answered from the map. A name the workbook lacked is
 * stored as null and keeps returning null from the map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Xl = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// ExcelStyles is a wrapper class for Excel.Styles class that provides methods for discovering
    /// the styles defined in a workbook.
    ///
    /// The typical use is to discover what styles are available in a workbook, including a normal style.
    ///
    /// The set of style names includes any user styles that might have been added through the Excel user interface,
    /// as well as any built-in styles.
    /// </summary>
    internal sealed class ExcelStyles
    {
        /// <summary>
        /// for internal use only
        /// </summary>
        internal ExcelStyles(ExcelWorkbook workbook)
        {
            Workbook = workbook;
        }

        /// <summary>
        /// Get a corresponding Excel.Style for the arg'd style name, even if it has not been used before.
        /// </summary>
        /// <param name="styleName">name of the style to find</param>
        /// <returns>the style, or null if the workbook has no style of that name</returns>
        internal Xl.Style FindStyle(String styleName)
        {
            if (String.IsNullOrEmpty(styleName))
            {
                return null;
            }

            Xl.Style s;

            // TryGetValue also succeeds for names cached as null. So a name once found missing
            // returns null without asking Excel again, until AddNewStyle or GetAllStyleNames
            // replaces the entry.
            if (Styles.TryGetValue(styleName, out s))
            {
                return s;
            }

            // a COM exception is raised when the style cannot be found in the workbook's Styles collection
            try
            {
                s = InteropStyles[styleName];
            }
            catch (COMException ex)
            {
                // Only the bad-index error means the name is absent; any other COM failure goes to
                // the caller and caches nothing.
                if (ex.ErrorCode == -2147352565)  // DISP_E_BADINDEX
                {
                    s = null;
                }
                else
                {
                    throw;
                }
            }

            UpdateStyleMap(styleName, s);

            return s;
        }

        /// <summary>
        /// Present a list of style names defined on the Excel Workbook.Styles propery.
        /// 
        /// Update the internal "Styles" cache so that each style is reported the next time it's requested by a
        /// call to FindStyle
        /// </summary>
        /// <returns>zero or more style names</returns>
        internal List<String> GetAllStyleNames()
        {
            List<String> styleNames = new List<String>();
            // The COM collection is 1-based, so the loop runs from 1 to Count. Every style listed
            // also refreshes its map entry, replacing any null that FindStyle cached.
            Int32 cStyles = InteropStyles == null ? 0 : InteropStyles.Count;
            if (cStyles > 0)
            {
                for (int i = 1; i <= cStyles; i++)
                {
                    Xl.Style s = InteropStyles[i];
                    String styleName = s.Name;
                    styleNames.Add(styleName);
                    UpdateStyleMap(styleName, s);
                }
            }
            return styleNames;
        }

        /// <summary>
        /// Add a style to Workbook.Style and update internal Style dictionary local cache.
        /// </summary>
        /// <param name="styleName">name of style to be added</param>
        /// <returns>COM interface - if returned, the object was added successfully</returns>
        /// <exception cref="COMException">the style could not be added</exception>
        internal Xl.Style AddNewStyle(String styleName)
        {
            // Type.Missing leaves out the optional second argument of Styles.Add. If Add throws,
            // the map is left unchanged.
            Xl.Style addedStyle = InteropStyles.Add(styleName, Type.Missing);

            UpdateStyleMap(styleName, addedStyle);

            return addedStyle;
        }

        //
        // private methods and properties
        //

        private void UpdateStyleMap(String styleName, Xl.Style interopStyle)
        {
            // This inserts or replaces the entry. Keys use the default string comparer, so names
            // that differ only in case get separate entries.
            if (this.Styles.ContainsKey(styleName))
            {
                this.Styles[styleName] = interopStyle;
            }
            else
            {
                this.Styles.Add(styleName, interopStyle);
            }
        }

        private Dictionary<String, Xl.Style> m_mapStyles;
        private Xl.Styles m_interopStyles;

        private Dictionary<String, Xl.Style> Styles
        {
            get
            {
                if (m_mapStyles == null)
                {
                    m_mapStyles = new Dictionary<string, Xl.Style>();
                }
                return m_mapStyles;
            }
        }

        private Xl.Styles InteropStyles
        {
            get
            {
                // The collection is fetched only once, and every later call reuses the same COM
                // object.
                if (m_interopStyles == null)
                {
                    m_interopStyles = Workbook.InteropWorkbook.Styles;
                }
                return m_interopStyles;
            }
        }
        private ExcelWorkbook Workbook { get; set; }
    }
}
