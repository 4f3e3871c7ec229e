/*
 * Static entry points that show the logging dialogs modally and apply the user's choice to a
 * Logger only when the dialog closes with OK. Also holds the fixed list of trace levels the level
 * dialog offers and a call that reloads trace settings from the application configuration.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// Helper methods to support logging.
  /// </summary>
  public static class LogHelper
  {
    // =======================================================================
    // Data members
    // =======================================================================
    /// <summary>
    /// A sorted collection of trace levels supported by this
    /// application.  
    /// </summary>
    internal static readonly KeyValuePair<SourceLevels, String>[] LevelList =
      new[]
      {
        new KeyValuePair<SourceLevels, String>(SourceLevels.Critical,    "Critical"),
        new KeyValuePair<SourceLevels, String>(SourceLevels.Error,       "Error"),
        new KeyValuePair<SourceLevels, String>(SourceLevels.Warning,     "Warning"),
        new KeyValuePair<SourceLevels, String>(SourceLevels.Information, "Information"),
        new KeyValuePair<SourceLevels, String>(SourceLevels.Verbose,     "Verbose"),
        new KeyValuePair<SourceLevels, String>(SourceLevels.Off,         "Off")
      };


    // =======================================================================
    // Methods
    // =======================================================================
    /// <summary>
    /// Prompt the user to add a temporary listener to system configured 
    /// tracing support.
    /// </summary>
    public static void AddNewListener(Logger logger)
    {
      // ShowDialog does not dispose a form when it closes, so the using block releases the dialog
      // after its properties are read.
      using (AddLogListener dialog = new AddLogListener(logger))
      {
        if ( dialog.ShowDialog(ParentWindow.GetInstance) == DialogResult.OK )
        {
          // Passes the format string, "Text" or "XML", and the path exactly as entered or browsed;
          // no checks happen here.
          logger.AddListener(dialog.LogFileType, dialog.LogFilePath);
        }
      }
    }

    /// <summary>
    /// Prompt the user to set a trace level.
    /// </summary>
    public static void SetLoggingLevel(Logger logger)
    {
      // The dialog opens with the logger's current level preselected, so OK without a change
      // writes the same level back.
      using (SetLoggingLevel dialog = new SetLoggingLevel(logger.LogLevel))
      {
        if ( dialog.ShowDialog() == DialogResult.OK )
        {
          logger.LogLevel = dialog.Level;
        }
      }
    }

    /// <summary>
    /// Re-read logging config file that is managed by the system .Net application.
    /// </summary>
    public static void RefreshConfigFile()
    {
      // Trace.Refresh rereads the trace sources, switches and listeners from the application
      // configuration file.
      Trace.Refresh();
    }
  }
}
