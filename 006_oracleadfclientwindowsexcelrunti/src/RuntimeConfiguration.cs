using System;
using System.Collections.Generic;
using System.Diagnostics;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Implements configuration logic for model driven behaviors of an Excel workbook.
  /// </summary>
  internal sealed class RuntimeConfiguration
  {
    private string m_inpLovPickerPath;
    private string m_inpLovPickerLocale;
    private WindowSize m_inpLovPickerSize;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="controller">Runtime controller for Excel.</param>
    internal RuntimeConfiguration(ExcelController controller)
    {
      if ( controller == null )
      {
        throw new ArgumentNullException("controller");
      }
      Controller = controller;
    }

    /// <summary>
    /// Loads the model driven behaviors.
    /// </summary>
    /// <param name="serverInfo">Contains the server information requested from the datasource when exporting data.</param>
    internal void Load(ServerInformation serverInfo)
    {
      if ( serverInfo == null )
      {
        throw new ArgumentNullException("serverInfo");
      }
      ServerInfo = serverInfo;

      LoadInputListOfValuesPickerConfig();
    }

    /// <summary>
    /// Input List Of Values Picker dialog feature enabled.
    /// </summary>
    internal bool IsInputListOfValuesPickerEnabled
    {
      get
      {
        if (Controller.Settings == null)
        {
          throw new NotSupportedException("unexpected: null value for Controller.Settings");
        }
        return Controller.Settings.TableCompatibilityDef.ModelDrivenColumns.InputListOfValuesPickerEnabled;
      }
    }

    /// <summary>
    /// URL path to the Input List Of Values Picker dialog application.
    /// </summary>
    internal string InputListOfValuesPickerPath
    {
      get
      {
        if ( !IsInputListOfValuesPickerEnabled )
        {
          throw new NotSupportedException("unsupported condition, feature is disabled");
        }
        Debug.Assert((null != m_inpLovPickerPath), "unexpected: null value detected for m_inpLovPickerPath");
        return m_inpLovPickerPath;
      }
      private set
      {
        m_inpLovPickerPath = value;
      }

    }

    /// <summary>
    /// The user's locale for localization of Input List Of Values Picker dialog feature.
    /// </summary>
    internal string InputListOfValuesPickerLocale
    {
      get
      {
        if ( !IsInputListOfValuesPickerEnabled )
        {
          throw new NotSupportedException("unsupported condition, feature is disabled");
        }
        return m_inpLovPickerLocale;
      }
      private set
      {
        m_inpLovPickerLocale = value;
      }
    }

    /// <summary>
    /// The size of the Input List Of Values Picker.
    /// </summary>
    internal WindowSize InputListOfValuesPickerSize
    {
      get
      {
        if ( !IsInputListOfValuesPickerEnabled )
        {
          throw new NotSupportedException("unsupported condition, feature is disabled");
        }
        if ( null == m_inpLovPickerSize )
        {
          m_inpLovPickerSize = new WindowSize( 500, 600 );
        }
        return m_inpLovPickerSize;
      }
    }

    /// <summary>
    /// Loads the Input List Of Values Picker path and the locale values from the server.
    /// </summary>
    private void LoadInputListOfValuesPickerConfig()
    {
      if (!IsInputListOfValuesPickerEnabled)
      {
        Logger.CommonLogger.LogVerbose("ignoring config info, since Input List of Values picker dialog feature is disabled");
        return;
      }
      string inpLovPickerPath = ServerInfo.InputListOfValuesPickerPath;
      if (inpLovPickerPath == null)
      {
        Logger.CommonLogger.LogVerbose("no Input List Of Values Picker path value received from server, using client default value");
        inpLovPickerPath = "/faces/oracle/adf/desktopintegration/internal/view/InputListOfValuesPicker.jspx";
      }
      Logger.CommonLogger.LogVerbose("Input List Of Values Picker path: {0}", inpLovPickerPath);
      InputListOfValuesPickerPath = inpLovPickerPath;

      string locale = ServerInfo.UserPreferredLocale;
      if ( locale == null )
      {
        Logger.CommonLogger.LogVerbose("no user preferred locale received from server");
      }
      else
      {
        Logger.CommonLogger.LogVerbose("Input List Of Values Picker uses user preferred locale: {0}", locale);
      }
      InputListOfValuesPickerLocale = locale;
    }

    /// <summary>
    /// Instance of ServerInformation that contains the server configuration information.
    /// </summary>
    private ServerInformation ServerInfo { get; set; }
    /// <summary>
    /// Instance of the ExcelController for frequent access to model driven behaviors.
    /// </summary>
    private ExcelController Controller { get; set; }
  }
}
