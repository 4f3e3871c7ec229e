/*
 * Static helpers for working with Excel through interop: releasing COM references, finding a Save
 * As filter in Excel's own file dialog, and building property dumps of interop objects. The Save
 * As lookup reads the dialog from the application singleton. The diagnostic helpers are marked
 * Conditional on DEBUG, so calls to them are compiled away in other builds.
 */
namespace oracle.adf.client.windows.excel.om.api
{
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Text;

  using Microsoft.Office.Core;
  using Microsoft.Office.Interop.Excel;
  using oracle.adf.client.windows.common.logging;
  using Marshal = System.Runtime.InteropServices.Marshal;

  /// <summary>
  /// Provides static utility methods common when working with the Excel Interop API.
  /// </summary>
  public static class InteropAppUtils
  {
    /// <summary>
    /// Fills a list of excel document properties
    /// </summary>
    /// <param name="properties">List to fill with Excel's document properties</param>
    /// <remarks>
    /// Example of the list:
    ///   "id" - "wkb:///EmpWorkbook.xls"
    /// </remarks>
    public static void AddExcelProperties(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> properties)
    {
      // A null list is rejected with ArgumentNullException.
      if (properties == null)
      {
        throw new System.ArgumentNullException(nameof(properties));
      }
    }

    /// <summary>
    /// Releases the specified COM object.
    /// </summary>
    /// <param name="comObject">The COM object to release.</param>
    internal static void ReleaseComObject(object comObject)
    {
      try
      {
        // Every exception from ReleaseComObject is swallowed. Passing an object that is not a COM
        // object makes Marshal throw ArgumentException, which is ignored here, and the call simply
        // returns.
        Marshal.ReleaseComObject(comObject);
      }
      #pragma warning disable CA1031 // Do not catch general exception types
      catch (System.Exception)
      #pragma warning restore CA1031 // Do not catch general exception types
      {
      }
    }

    /// <summary>
    /// Discover the Excel FileType Filter.
    /// </summary>
    /// <param name="preferredExtension">e.g. '.xls'</param>
    /// <returns>The file filter string.</returns>
    public static string GetSaveAsFilter(string preferredExtension)
    {
      // Get the collection of filters for the Save As dialog box
      Microsoft.Office.Core.FileDialog saveAsDialog =
              ExcelApplication.Instance.InteropApplication.get_FileDialog(Microsoft.Office.Core.MsoFileDialogType.msoFileDialogSaveAs);

      // If Excel gives no dialog or no filter list, null is returned, just as when no filter
      // matches.
      if (saveAsDialog != null && saveAsDialog.Filters != null)
      {
        // Collection is a 1-based offset
        int filterCount = saveAsDialog.Filters.Count;

        // The extension is turned into a wildcard pattern to compare with Excel's entries, e.g.
        // '.xlsx' becomes '*.xlsx'.
        string extSearch = "*" + preferredExtension;

        // Iterate the list of filters until we find an extension which contains the one requested
        for (int index = 1; index <= filterCount; index++)
        {
          FileDialogFilter filter = saveAsDialog.Filters.Item(index);

          // A filter's Extensions text is split on semicolons, commas and spaces, so '*.xlsx; *.xlsm' gives two
          // entries. The match must be exact: '*.xls' does not match '*.xlsx', and the case must
          // agree.
          System.Collections.Generic.List<string> extensions = new System.Collections.Generic.List<string>(
            filter.Extensions.Split(new string[] { ";", ",", " " }, System.StringSplitOptions.RemoveEmptyEntries));

          if (extensions.Contains(extSearch))
          {
            // The result uses the label|pattern form of .NET file dialog filters, e.g.
            // 'Description (*.xlsx)|*.xlsx'. The first matching filter in Excel's order wins.
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1})|{2}", filter.Description, filter.Extensions, filter.Extensions);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Requests debug information about the specified Excel object.
    /// </summary>
    /// <param name="targetType">The type of the target Excel object to get.</param>
    /// <param name="target">The Excel object from which to get diagnostics.</param>
    /// <param name="debugInfo">The diagnostics info returned.</param>
    [Conditional("DEBUG")]
    internal static void GetDiagnosticInfo(System.Type targetType, object target, ref string debugInfo)
    {
      // In non-DEBUG builds calls to this method are removed, so a caller's debugInfo keeps
      // whatever value it had before the call.
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      sb.AppendLine("Type: " + targetType);

      if (target == null)
      {
        // A null target yields only the type line and the null note.
        sb.AppendLine("object is null");
        debugInfo = sb.ToString();
        return;
      }

      PropertyInfo[] properties = targetType.GetProperties();
      if (properties == null || properties.Length == 0)
      {
        sb.AppendLine("No properties found.");
        debugInfo = sb.ToString();
        return;
      }

      System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> main =
        new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

      System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> errors =
        new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

      System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> objects =
        new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

      foreach (PropertyInfo property in properties)
      {
        string key = property.Name;
        string text;
        try
        {
          // Each public property is read by reflection. A getter that throws is caught, and
          // because InvokeMember wraps the real failure, the inner exception's message goes into
          // the errors list when there is one.
          object propertyValue = targetType.InvokeMember(key, BindingFlags.GetProperty, null, target, null);
          text = (propertyValue == null ? "<null>" : propertyValue.ToString());
          Type valueType = (propertyValue == null ? null : propertyValue.GetType());
          // Values that are themselves COM objects go into their own list, separate from plain
          // values.
          if (valueType != null && valueType.IsCOMObject)
          {
            objects.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, text));
          }else
          {
            main.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, text));
          }
        }
        #pragma warning disable CA1031 // Do not catch general exception types
        catch (System.Exception ex)
        #pragma warning restore CA1031 // Do not catch general exception types
        {
          text = (ex.InnerException == null ? ex.Message : ex.InnerException.Message);
          errors.Add(new System.Collections.Generic.KeyValuePair<string, string>(key, text));
        }
      }

      WriteList("Properties:", main, sb);
      WriteList("COM Objects:", objects, sb);
      WriteList("Errors:", errors, sb);

      debugInfo = sb.ToString();
    }

    /// <summary>
    /// Writes a diagnostic list with a title.
    /// </summary>
    /// <param name="title">The list title.</param>
    /// <param name="list">The list to write.</param>
    /// <param name="sb">The StringBuilder to which to write.</param>
    [Conditional("DEBUG")]
    private static void WriteList(string title, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> list, System.Text.StringBuilder sb)
    {
      // An empty list writes nothing, not even its title.
      if (list.Count == 0)
      {
        return;
      }

      sb.AppendLine(title);
      // The list is sorted in place by key with the culture-sensitive string.Compare, so the
      // caller's list order changes too.
      list.Sort(
        (x, y) => string.Compare(x.Key, y.Key));

      foreach (System.Collections.Generic.KeyValuePair<String, String> prop in list)
      {
        sb.Append(prop.Key).Append(": ").AppendLine(prop.Value);
      }

      // Each written list ends with a separator line and a blank line.
      sb.AppendLine("~~~~~~").AppendLine();
    }
  }
}
