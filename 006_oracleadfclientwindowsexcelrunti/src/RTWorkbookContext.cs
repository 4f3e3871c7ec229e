/*
 * Holds one process-wide current runtime context, set by the client for the active integrated
 * workbook, so code without a controller reference can reach that workbook's framework text
 * overrides. Current is read and written under a lock. OverrideResources serves a key from the
 * workbook's override bundle (the "_ADFDIres" resource bundle) when it has one, else from the
 * default RTOverrideResources texts.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime
{
  public sealed class RTWorkbookContext
  {
    private static volatile RTWorkbookContext s_instance;
    private static readonly object s_lock = new object();

    private ExcelController m_controller;
    private readonly FrameworkOverrides m_overrideResources = new FrameworkOverrides();

    public RTWorkbookContext(ExcelController controller)
    {
      this.m_controller = controller;
    }

    public static RTWorkbookContext Current
    {
      get
      {
        lock (RTWorkbookContext.s_lock)
        {
          return RTWorkbookContext.s_instance;
        }
      }
      set
      {
        lock (RTWorkbookContext.s_lock)
        {
          RTWorkbookContext.s_instance = value;
        }
      }
    }

    /// <summary>
    /// The framework text overrides of the current workbook. Current must be set before this is
    /// read.
    /// </summary>
    internal static FrameworkOverrides OverrideResources
    {
      get
      {
        return RTWorkbookContext.Current.m_overrideResources;
      }
    }

    /// <summary>
    /// Framework texts of one workbook: the override bundle's value for a key when the bundle
    /// has it, else the default text.
    /// </summary>
    internal sealed class FrameworkOverrides
    {
      /// <summary>
      /// The override bundle's keys and values; null when the workbook has none.
      /// </summary>
      internal Dictionary<string, string> Overrides { get; set; }

      internal string GetString(string key)
      {
        string value;
        if (Overrides != null && Overrides.TryGetValue(key, out value))
        {
          return value;
        }
        return RTOverrideResources.ResourceManager.GetString(key, RTOverrideResources.Culture);
      }

      /// <summary>
      /// The text for key with its {0}, {1}... placeholders filled from args.
      /// </summary>
      internal string GetString(string key, object[] args)
      {
        return StringHelper.SafeFormat(GetString(key), args);
      }
    }
  }
}
