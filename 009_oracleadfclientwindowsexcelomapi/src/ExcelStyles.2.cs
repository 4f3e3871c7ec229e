using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.om.api.threading;
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// This class models the styles object in excel for a workbook.  As we lookup styles
  /// this class will cache Style names so that looking them up again is faster.
  /// </summary>
  internal sealed class ExcelStyles
  {
 
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="workbook">The excel workbook styles are for</param>
    internal ExcelStyles(ExcelWorkbook workbook)
    {
      Workbook = workbook;
    }

    /// <summary>
    /// Find a style by name.  If the style exists it is returned.  If
    /// not returns null.
    /// </summary>
    /// <param name="styleName">Name of the style to find</param>
    /// <returns>The style or null</returns>
    internal Excel.Style FindStyle(string styleName)
    {
      if (String.IsNullOrEmpty(styleName))
      {
        return null;
      }

      Excel.Style rv = null;
      SafeRCWHandler.CreateRCW(delegate()
      {
        rv = DoFindStyle(styleName);
      });
      return rv;
    }

    /// <summary>
    /// Find a style by name.  If the style exists it is returned.  If
    /// not returns null.
    /// </summary>
    /// <param name="styleName">Name of the style to find</param>
    /// <returns>The style or null</returns>
    private Excel.Style DoFindStyle(string styleName)
    {
      Excel.Style rv;

      // Try mapping first
      if (Styles.TryGetValue(styleName, out rv))
      {
        return rv;
      }

      // Since not in map, check excel
      try
      {
        rv = InteropStyles[styleName];
      }
      // HRESULT E_INVALIDARG("Invalid parameter value.") returned by Excel means
      // not found, but we don't want to throw an exception, we want to return
      // null to signify not found.
      catch (System.Runtime.InteropServices.COMException ce)
      {
        if (ce.ErrorCode == -2147352565)
        {
          rv = null;
        }
        else
        {
          throw;
        }
      }

      // Update map with latest
      UpdateStyleMap(styleName, rv);

      // Find it in style collection or return null
      return rv;
    }

    /// <summary>
    /// Add a new style to the workbook with the given name.
    /// </summary>
    /// <param name="styleName">Name of the style to create</param>
    /// <returns>The newly added style</returns>
    internal Excel.Style AddNewStyle(string styleName)
    {
      Excel.Style rv = null;
      SafeRCWHandler.CreateRCW(delegate()
      {
        Logger.CommonLogger.LogVerbose("Adding style: {0}", styleName);

        rv = InteropStyles.Add(styleName, Type.Missing);

        // Update map with new item
        UpdateStyleMap(styleName, rv);
      });
      return rv;
    }

    /// <summary>
    /// Update style map
    /// </summary>
    /// <param name="styleName">The style name</param>
    /// <param name="style">The style or null</param>
    private void UpdateStyleMap(string styleName, Excel.Style style)
    {
      if (Styles.ContainsKey(styleName))
      {
        Styles[styleName] = style;
      }
      else
      {
        Styles.Add(styleName, style);
      }
    }

    /// <summary>
    /// Gets all of the style names currently in excel workbook.
    /// Also caches collections as we iterate as well.
    /// </summary>
    /// <returns>A collection of the style names</returns>
    internal List<string> GetAllStyleNames()
    {
      List<string> styleNames = new List<string>();

      SafeRCWHandler.CreateRCW(delegate()
      {
        Int32 count = (InteropStyles == null) ? 0 : InteropStyles.Count;
        if (count > 0)
        {
          for (Int32 i = 1; i <= count; i++)
          {
            Excel.Style atStyle = InteropStyles[i];
            String letTempStyleName = atStyle.Name;
            styleNames.Add(letTempStyleName);

            // Update cached map
            UpdateStyleMap(letTempStyleName, atStyle);
          }
        }
      });
         
      return styleNames;
    }

    /// <summary>Style map</summary>
    private Dictionary<string, Excel.Style> Styles
    {
      get
      {
        if (m_mapStyles == null)
        {
          m_mapStyles = new Dictionary<string, Excel.Style>();
        }
        return m_mapStyles;
      }
    }

    /// <summary>
    /// Excel styles collection. The first time we request this we
    /// cache the collection to avoid doing multiple round trips to excel for retrieving styles.
    /// </summary>
    private Excel.Styles InteropStyles
    {
      get
      {
        if (m_interopStyles == null)
        {
          SafeRCWHandler.CreateRCW(delegate()
          {
            m_interopStyles = Workbook.InteropWorkbook.Styles;
          });
        }
        return m_interopStyles;
      }
    }

    /// <summary>Map containing strings to styles</summary>
    private Dictionary<string, Excel.Style> m_mapStyles;

    /// <summary>Excel styles collection.</summary>
    private Excel.Styles m_interopStyles;

    /// <summary>The workbook styles are associated with</summary>
    private ExcelWorkbook Workbook { get; set; }
  

  } // ExcelStyles
} // namespace
