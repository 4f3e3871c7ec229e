/*
 * Checks text typed for a folder property that is relative to the workbook's application home
 * folder, keeping it only if the combined path exists. A re-entrancy flag makes nested calls fall
 * back to plain string conversion.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// This is a converter for relative folder path entered manually in the properties grids.
  /// </summary>
  internal class RelativeFolderConverter : StringConverter
  {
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
          Workbook component = (context != null && context.Instance != null && context.Instance is Workbook)
            ? context.Instance as Workbook : null;
          // Without a workbook instance, or with empty text, there is nothing to resolve against,
          // so the text converts unchanged.
          if (component == null || string.IsNullOrEmpty(var))
            return base.ConvertFrom(context, culture, value);
          string ahFolder = component.ApplicationHomeFolder;
          string propName = (context != null && context.PropertyDescriptor != null)
            ? context.PropertyDescriptor.DisplayName : string.Empty;
          if (!FolderPropUtils.CanEditRelativeFolder(propName, ahFolder))
            return string.Empty;
          // With home C:\app, the text web stays web when C:\app\web exists. Otherwise an alert is
          // shown and the value becomes empty, which also happens when the home folder itself is
          // invalid.
          string path = Path.Combine(ahFolder, var);
          if (Directory.Exists(path))
            return var;
          FolderPropUtils.ShowInvalidRelativePathMessage(propName);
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
