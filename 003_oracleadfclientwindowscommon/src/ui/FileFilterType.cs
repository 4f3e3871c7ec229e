using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace oracle.adf.client.windows.common.ui
{
  /// <summary>
  /// Types of file filters which can be displayed in open and save file dialogs.
  /// </summary>
  public enum FileFilterType
  {
    /// <summary>
    /// Filter XML files only.
    /// </summary>
    Xml = 1,

    /// <summary>
    /// Filter text files only.
    /// </summary>
    Text = 2,

    /// <summary>
    /// Filter all files.
    /// </summary>
    All = 3,

    /// <summary>
    /// Filter Excel XLSX files only.
    /// </summary>
    Xlsx = 4
  }
}
