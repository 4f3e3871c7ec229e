/*
 * Forwards a worksheet action to one runtime component, which is looked up by the metadata
 * component id in Bind and later invoked with this action as its argument. The component's type,
 * together with the metadata method name, decides how the action is classified: server action,
 * incremental progress, server row positioning, row model change and exemption from error
 * processing. Until Bind finds the component, the field stays null, so Invoke aborts and the table
 * checks return false. The detail status message comes from the label expression when one was
 * created; otherwise a default is chosen by method name and cached.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Represents a runtime component action instance.
  /// </summary>
  internal sealed class RTComponentAction : RTAction
  {
    /// <summary>
    /// Set only by Bind, and it stays null when no component matches the id.
    /// </summary>
    private RTComponent m_component;
    private RTLabelExpression m_detailStatusMessageExpression;
    /// <summary>
    /// Holds the default message once it has been computed, including the empty string, so a
    /// non-null value means the lookup is already done.
    /// </summary>
    private string m_defaultDetailStatusMessage;

    /// <summary>
    /// Creates a new <code>RTComponentAction</code>.
    /// </summary>
    /// <param name="runtimeWorksheet">runtime worksheet of this action set instance</param>
    /// <param name="mdAction">metadata action instance</param>
    /// <param name="parent">runtime action collection instance</param>
    internal RTComponentAction(RuntimeWorksheet runtimeWorksheet,
                               ComponentAction mdAction,
                               RTActionCollection parent)
      : base(runtimeWorksheet,mdAction,parent)
    {
      m_detailStatusMessageExpression = CreateRTLabelExpression(mdAction.DetailStatusMessage,"ComponentAction.DetailStatusMessage");
    }

    /// <summary>
    /// Invokes this runtime component action instance.
    /// </summary>
    /// <returns>the action result</returns>
    public override RTAction.ActionResult Invoke()
    {
      // A null component means Bind found no match, so the action aborts instead of running.
      if (m_component==null)
      {
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("Bind failed(?), aborting Invoke: {0}",this);
        return RTAction.ActionResult.Aborted;
      }
      // A deleted cell component counts as Succeeded, so the rest of the action set keeps running.
      if ((m_component is RTCellComponent) && ((RTCellComponent) m_component).IsDeleted)
      {
        return RTAction.ActionResult.Succeeded;
      }
      return m_component.Invoke(this);
    }

    /// <summary>
    /// Binds this runtime action instance.
    /// </summary>
    public override void Bind()
    {
      ComponentAction componentAction = Action as ComponentAction;
      m_component = RuntimeWorksheet.ComponentManager.FindRTComponent(componentAction.ComponentID);
      if (m_component==null)
      {
        Logger.CommonLogger.LogWarning(RTErrors.ComponentNotFoundWarning.GetMessage(componentAction.ComponentID));
      }
      // The expression is bound even when the component lookup failed.
      if (m_detailStatusMessageExpression!=null)
      {
        m_detailStatusMessageExpression.Bind();
      }
    }

    /// <summary>
    /// Traces the activity of this action.
    /// </summary>
    /// <returns>trace string</returns>
    public override string ToString()
    {
      ComponentAction componentAction = Action as ComponentAction;
      if (componentAction!=null)
      {
        return componentAction.ComponentID+"."+componentAction.Method;
      }
      if (m_component!=null)
      {
        return m_component.Id;
      }
      return base.ToString();
    }

    /// <summary>
    /// Only ever sets the action set's flag to true. It asks the component only while the flag is
    /// still false and a component was bound.
    /// </summary>
    public override void PreSyncModel()
    {
      if (!ActionSet.NeedsSyncModel && m_component!=null)
      {
        if (m_component.NeedSyncBeforeAction(this))
        {
          ActionSet.NeedsSyncModel = true;
        }
      }
    }

    public ComponentAction ComponentAction => Action as ComponentAction;

    internal override bool IsExemptFromErrorProcessing()
    {
      if (m_component is RTTable)
      {
        string method = ComponentAction.Method;
        // Only these two methods on a table are exempt. Every other method or component type goes
        // through error processing.
        if ((method.Equals("DisplayTableErrors")) || (method.Equals("DisplayRowErrors")))
        {
          return true;
        }
      }
      return false;
    }

    internal override bool NeedsServerRowPositioning
    {
      get
      {
        // Non-row-level actions never need positioning, whatever the component or method.
        if (!IsRowLevel) return false;
        if (m_component is RTTable)
        {
          string method = ComponentAction.Method;
          if ((method.Equals("RowDownSync")) || (method.Equals("RowUpSync")) || (method.Equals("RowUpSyncNoFail")))
          {
            return true;
          }
        }
        return false;
      }
    }

    internal override bool ChangesRowModel
    {
      get
      {
        if (!IsRowLevel) return false;
        if (!(m_component is RTTable)) return false;
        string method = ComponentAction.Method;
        // Both up-sync variants always change the row model. RowDownSync does so only in the
        // insert-only case below.
        if ((method.Equals("RowUpSync")) || (method.Equals("RowUpSyncNoFail")))
        {
          return true;
        }
        else if (method.Equals("RowDownSync"))
        {
          RTTable table = m_component as RTTable;
          if (!table.InsertRowEnabled) return false;
          // The sheet row checked is the data start plus the current offset. For example, start 5
          // and offset 2 test row 7, and the result is true only if that row is InsertOnly.
          if (table.GetRowModeForSheetRow(table.TableStartDataRow+table.RowOffset)==RTBaseTable.RowMode.InsertOnly)
          {
            return true;
          }
        }
        return false;
      }
    }

    internal RTComponent Component => m_component;

    /// <summary>
    /// The bulk table operations. Each one also appears in ServerMethods.
    /// </summary>
    private static readonly HashSet<string> MethodsSupportingProgress = new HashSet<string>
    { "Download",
      "DownloadFlaggedRows",
      "DownloadForInsert",
      "Upload",
      "UploadAllOrNothing",
      "DeleteFlaggedRows"
    };

    internal override bool SupportsIncrementalProgress
    {
      get
      {
        return MethodsSupportingProgress.Contains(ComponentAction.Method);
      }
    }

    /// <summary>
    /// Beyond the progress methods, this adds the row sync methods and Initialize, which count as
    /// server actions but report no incremental progress.
    /// </summary>
    private static readonly HashSet<string> ServerMethods = new HashSet<string>
    { "Download",
      "DownloadFlaggedRows",
      "DownloadForInsert",
      "Upload",
      "UploadAllOrNothing",
      "DeleteFlaggedRows",
      "RowDownSync",
      "RowUpSync",
      "RowUpSyncNoFail",
      "Initialize"
    };    

    internal override string DetailStatusMessage
    {
      get
      {
        return m_detailStatusMessageExpression!=null?m_detailStatusMessageExpression.Value:GetDefaultDetailStatusMessage();
      }
    }

    private string GetDefaultDetailStatusMessage()
    {
      if (m_defaultDetailStatusMessage!=null)
      {
        return m_defaultDetailStatusMessage;
      }
      string method = ComponentAction.Method;
      string msg;
      if (method.Equals("Upload") || method.Equals("UploadAllOrNothing"))
      {
        msg = StatusResources.TableUpload;
      }
      else if (method.Equals("Download") ||
               method.Equals("DownloadFlaggedRows") ||
               method.Equals("DownloadForInsert"))
      {
        msg = StatusResources.TableDownload;
      }
      else if (method.Equals("DeleteFlaggedRows"))
      {
        msg = StatusResources.TableDelete;
      }
      else
      {
        // Methods without a default, such as the row syncs, get an empty string, which is cached
        // like any other result.
        msg = string.Empty;
      }
      m_defaultDetailStatusMessage = msg;
      return m_defaultDetailStatusMessage;
    }
    
    public override bool IsServerAction
    {
      get
      {
        return ServerMethods.Contains(ComponentAction.Method);
      }
    }
    
  }
}
