/*
 * Checks text typed for a folder property in a property grid and accepts it only as an existing,
 * rooted directory.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using oracle.adf.client.windows.common.ui;
using resError = oracle.adf.client.windows.excel.common.res.ExcelCommonErrors;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// This is a converter for absolute folder path entered manually in the properties grids.
  /// </summary>
  public class AbsoluteFolderConverter : StringConverter
  {
    /// <summary>
    /// Set while a string is being checked, so a re-entrant call during the check uses the base
    /// conversion and cannot raise a second alert.
    /// </summary>
    private bool m_insideConvertFrom = false;

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string))
        return true;

      return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context,
      System.Globalization.CultureInfo culture, object value)
    {
      if (value is string && !m_insideConvertFrom)
      {
        try
        {
          m_insideConvertFrom = true;
          string var = value as string;
          // A rejected entry, such as a relative or nonexistent path, raises an alert titled with
          // the property's display name and converts to an empty string.
          if (Directory.Exists(var) && Path.IsPathRooted(var))
            return var;
          string propName = (context != null && context.PropertyDescriptor != null)
            ? context.PropertyDescriptor.DisplayName : string.Empty;
          string msg = resError.WarningEditorsNeedAbsolutePath.Message;
          MsgUtils.Alert(msg, propName, MessageBoxIcon.Exclamation);
          return string.Empty;
        }
        finally
        {
          m_insideConvertFrom = false;
        }
      }
      else
      {
        return base.ConvertFrom(context, culture, value);
      }
    }
  }
}
