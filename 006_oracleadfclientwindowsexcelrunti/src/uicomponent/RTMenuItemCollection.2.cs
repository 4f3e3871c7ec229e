using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

/// <summary>
/// A collection of worksheet menu items (model driven ribbon commands).
/// </summary>
internal sealed class RTMenuItemCollection : IBindable, IDisableable
{
    #region Constructors

    /// <summary>
    /// Create a menu item collection based on the worksheet's menu items.
    /// Note that RTRibbonButton's derive from RTMenuItems so this is the only
    /// collection of items we need to maintain.
    /// </summary>
    /// <param name="runtimeWorksheet"></param>
    internal RTMenuItemCollection(RuntimeWorksheet runtimeWorksheet)
    {
        WorksheetMenuItem[] MenuItems = runtimeWorksheet.WorksheetDef.MenuItems;

        if (MenuItems != null)
        {
            foreach (WorksheetMenuItem MenuItem in MenuItems)
            {
                m_ribbonCommands.Add(new(runtimeWorksheet, MenuItem));
            }
        }

        ConvertButtons(runtimeWorksheet);
    }

    /// <summary>
    /// Convert AdfButtons to default ribbon controls.
    /// Tracing of all buttons so we can identify buttons that
    /// are not converted.
    /// 
    /// Strategy: we only convert a button if it has a OnAction worksheet method.
    /// This covers our primary requirement to wire buttons to the ribbon buttons that
    /// execute worksheet methods. If we dont do this, the buttons are no different than
    /// popups or other widgets that just dont respond to any mouse events.
    /// </summary>
    /// <param name="runtimeWorksheet">Worksheet containing buttons.</param>
    private void ConvertButtons(RuntimeWorksheet runtimeWorksheet)
    {
        bool bUserNotified = false;

        IEnumerable<CellComponentDefCache> buttonContainers = runtimeWorksheet.DefCache.GetValidComponentsByType(typeof(ButtonDefCache));
        foreach (CellComponentDefCache btn in buttonContainers)
        {
            RTRibbonCommand ribbonCommand = new(runtimeWorksheet, (ButtonDefCache)btn);
            m_ribbonCommands.Add(ribbonCommand);
            bUserNotified = true;
            Logger.CommonLogger.LogVerbose("Converted button to ribbon command. ID: {0}", ribbonCommand);
        }

        if (bUserNotified)
        {
            if (RuntimeUserSettings.UserNotifiedButtonConversion == false)
            {
                // Notify user at least once -- title / message box
                MsgUtils.ReportInfo(RTResources.ButtonConversionNotification);
                RuntimeUserSettings.UserNotifiedButtonConversion = true;
            }
            else
            {
                // We have already notified user. Only log for tracing. 
                Logger.CommonLogger.LogInfo(RTResources.ButtonConversionNotification);
            }
        }
    }
    #endregion

    #region IBindable Members

    /// <summary>
    /// Performs any needed bind operations on all the ribbon commands.
    /// </summary>
    public void Bind()
    {
        foreach (RTRibbonCommand rc in m_ribbonCommands)
        {
            rc.Bind();
        }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Perform cleanup when the worksheet is terminated.
    /// </summary>
    internal void Terminate()
    {
        foreach (RTRibbonCommand rc in m_ribbonCommands)
        {
            rc.Terminate();
        }
    }

    #endregion

    #region IRuntime Members

    /// <summary>
    /// Enables every ribbon command.
    /// </summary>
    public void Enable()
    {
        foreach (RTRibbonCommand rc in m_ribbonCommands)
        {
            rc.Enable();
        }
    }

    /// <summary>
    /// Disables every ribbon command.
    /// </summary>
    /// <param name="disableMode">Determines what should happen if needed conditions are true again.</param>
    public void Disable(DisablementMode disableMode)
    {
        foreach (RTRibbonCommand rc in m_ribbonCommands)
        {
            // This is an internal collect and this notion of permanent disablement
            // does not apply, so always use recoverable mode.
            rc.Disable(DisablementMode.Recoverable);
        }
    }

    #endregion

    #region Internal Properties

    /// <summary>
    /// Returns the items in the collection.
    /// </summary>
    internal IEnumerable<RTRibbonCommand> Items
    {
        get { return m_ribbonCommands; }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// All items are stored here.
    /// </summary>
    private List<RTRibbonCommand> m_ribbonCommands = new();
    #endregion
}
