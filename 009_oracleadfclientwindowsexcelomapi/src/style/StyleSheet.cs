/*
 * Round-trips workbook cell styles through an XML file. Export reads every style of the active
 * workbook into a dictionary keyed by style name and writes it with XmlSerializer to a path the
 * user picks. Import reads a user-picked file back through the same serializer, reports how many
 * styles it found, and then has each style create its named style in the workbook. Apart from the
 * Version attribute, the Styles property is the only serialized content, so it carries the data in
 * both directions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api.style
{
  [Serializable]
  [XmlRoot(ElementName = STYLE_SHEET_ELEMENT_NAME, Namespace = "http://xmlns.vendor.example/adf/desktopintegration")]
  public sealed class StyleSheet
  {
    private const string STYLE_SHEET_ELEMENT_NAME = "adfdi-style-sheet";
    private string m_version;
    /// <summary>
    /// Keyed by style name. Both the workbook constructor and the Styles setter fill it, so each
    /// name appears once.
    /// </summary>
    private Dictionary<string, ExcelStyle> m_styles = new Dictionary<string, ExcelStyle>();

    // for serialization
    private StyleSheet() {}

    /// <summary>
    /// Dictionary.Add throws ArgumentException if two workbook styles report the same Name, whereas
    /// the import path skips duplicates.
    /// </summary>
    private StyleSheet(Microsoft.Office.Interop.Excel.Workbook workbook)
    {
      foreach (Microsoft.Office.Interop.Excel.Style style in workbook.Styles)
      {
        ExcelStyle excelStyle = new ExcelStyle(style);
        m_styles.Add(excelStyle.Name, excelStyle);
      }
    }

    [XmlAttribute]
    public string Version
    {
      // Always returns the fixed string, so export writes it no matter what value was read on
      // import.
      get
      {
        return "11.1.1.7.0.6882"; /* for now hard code it here */
      }
      set
      {
        m_version = value;
      }
    }

    [XmlElement("ExcelStyle")]
    public ExcelStyle[] Styles
    {
      // Returns null instead of an empty array when there are no styles, so XmlSerializer writes
      // no ExcelStyle elements at all.
      get
      {
        if (m_styles == null || m_styles.Count == 0)
          return null;

        ExcelStyle[] styles = new ExcelStyle[m_styles.Values.Count];
        m_styles.Values.CopyTo(styles, 0);
        return styles;
      }
      // XmlSerializer assigns the collected ExcelStyle elements here during deserialization. The
      // first style with a given name wins and later ones are logged and dropped; for example,
      // names A, B, A keep the first A and log one warning.
      set
      {
        if (value == null)
          return;

        foreach (ExcelStyle importedStyle in value)
        {
          if (m_styles.ContainsKey(importedStyle.Name))
          {
            Logger.CommonLogger.LogWarning("Import StyleSheet: ignored duplicate name: " + importedStyle.Name);
          }
          else
          {
            m_styles.Add(importedStyle.Name, importedStyle);
          }
        }
      }
    }

    /// <summary>
    /// Does nothing when the sheet holds no styles; otherwise each stored style creates its own
    /// named style in the workbook.
    /// </summary>
    private void GenerateNamedStyles()
    {
      if (m_styles == null || m_styles.Count == 0)
        return;

      foreach (ExcelStyle style in m_styles.Values)
      {
        style.GenerateNamedStyle();
      }
    }


    /// <summary>
    /// Returns without touching the workbook if the dialog is cancelled, because the StyleSheet is
    /// built only after a path is chosen. The finally block closes the writer even when
    /// serialization throws.
    /// </summary>
    public static void ExportStyles()
    {
      string filePath;
      if (!TryChooseExportFile(out filePath))
        return; // user cancel

      // Takes whichever workbook is active at the moment of the call.
      StyleSheet styleSheet = new StyleSheet(ExcelApplication.Instance.InteropApplication.ActiveWorkbook);
      TextWriter textWriter = null;
      try
      {
        textWriter = new StreamWriter(filePath);
        XmlSerializer serializer = new XmlSerializer(typeof(StyleSheet));
        serializer.Serialize(textWriter, styleSheet);
        textWriter.Close();
      }
      finally
      {
        if (textWriter != null)
          textWriter.Close();
      }
    }

    /// <summary>
    /// The dialog is disposed in finally on every path, including an exception from ShowDialog.
    /// filePath is null whenever false is returned.
    /// </summary>
    private static bool TryChooseExportFile(out string filePath)
    {
      SaveFileDialog saveDialog = null;
      try
      {
        saveDialog = new SaveFileDialog();
        saveDialog.Title = "Save Style Sheet As";
        saveDialog.Filter = FileFilter.BuildString(FileFilterType.Xml);
        saveDialog.FilterIndex = 1;
        saveDialog.DefaultExt = "xml";
        saveDialog.RestoreDirectory = true;
        saveDialog.AddExtension = true;

        // Passing an owner window makes the dialog modal to that window.
        DialogResult dialogResult = saveDialog.ShowDialog(ParentWindow.GetInstance);
        if (dialogResult == DialogResult.OK)
        {
          filePath = saveDialog.FileName;
          return true;
        }
        else
        {
          filePath = null;
          return false;
        }
      }
      finally
      {
        if (saveDialog != null)
          saveDialog.Dispose();
      }
    }

    private int Count
    {
      get { return m_styles.Count; }
    }

    /// <summary>
    /// Deserializes first, then shows the style count after the Styles setter has already removed
    /// duplicates. Named styles are created only after the message, so the user sees the count
    /// before the workbook changes.
    /// </summary>
    public static void ImportStyleSheet()
    {
      string filePath;
      if (!TryChooseImportFile(out filePath))
        return;

      StyleSheet styleSheet = Deserialize(filePath);
      MsgUtils.Alert("Found " + styleSheet.Count + " styles", "Import Styles", MessageBoxIcon.Information);

      // Now generate the named styles in the workbook
      styleSheet.GenerateNamedStyles();

    }

    private static bool TryChooseImportFile(out string filePath)
    {
      OpenFileDialog openDialog = null;
      try
      {
        openDialog = new OpenFileDialog();
        openDialog.Title = "Choose Style Sheet to Import";
        openDialog.Filter = FileFilter.BuildString(FileFilterType.Xml);
        openDialog.FilterIndex = 1;
        openDialog.RestoreDirectory = true;
        openDialog.Multiselect = false;
  
        DialogResult dialogResult = openDialog.ShowDialog(ParentWindow.GetInstance);
        if (dialogResult == DialogResult.OK)
        {
          filePath = openDialog.FileName;
          return true;
        }
        else
        {
          filePath = null;
          return false;
        }
      }
      finally
      {
        if (openDialog != null)
          openDialog.Dispose();
      }
    }

    /// <summary>
    /// Any XmlSerializer failure propagates to the caller, and the reader is closed in finally
    /// either way.
    /// </summary>
    private static StyleSheet Deserialize(string filePath)
    {
      TextReader textReader = null;
      try
      {
        textReader = new StreamReader(filePath);
        XmlSerializer serializer = new XmlSerializer(typeof(StyleSheet));

        return (StyleSheet)serializer.Deserialize(textReader);
      }
      finally
      {
        if (textReader != null)
          textReader.Close();
      }
    }

  }
}
