/*
 * Runs a worksheet method as an action. Invoke passes the action itself to the worksheet's
 * ActionManager, which acts on the method type. The detail status message comes from a label
 * expression when the definition provides one, and otherwise from a resource string chosen per
 * method. Only DownSync and UpSync count as server actions, DisplayErrors skips error processing,
 * and only row-level UpSync changes the row model.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

internal sealed class RTWorksheetMethod : RTAction
{
    #region  Public Methods

    public RTWorksheetMethod(RuntimeWorksheet runtimeWorksheet, WorksheetMethod wsMethod, RTActionCollection parent) : base(runtimeWorksheet, wsMethod, parent)
    {
        // The expression may be null, which is why Bind and DetailStatusMessage check it before
        // use.
        m_detailStatusMessageExpression = CreateRTLabelExpression(wsMethod.DetailStatusMessage, "WorksheetMethod.DetailStatusMessage");
    }

    public override ActionResult Invoke()
    {
        // does the right thing depending on the WorksheetMethod.Method
        return RuntimeWorksheet.ActionManager.Invoke(this);
    }

    public override void Bind()
    {
        m_detailStatusMessageExpression?.Bind();
        base.Bind();
    }

    /// <summary>
    /// Gives a readable name for the three known method types and a generic name for any other
    /// method.
    /// </summary>
    public override string ToString()
    {
        WorksheetMethod wsMethod = Action as WorksheetMethod;
        if (wsMethod is not null)
        {
            if (wsMethod.Method == WorksheetMethodType.DownSync)
            {
                return "WorksheetMethod.DownSync";
            }
            else if (wsMethod.Method == WorksheetMethodType.UpSync)
            {
                return "WorksheetMethod.UpSync";
            }
            else if (wsMethod.Method == WorksheetMethodType.DisplayErrors)
            {
                return "WorksheetMethod.DisplayWorksheetErrors";
            }
        }
        return "WorksheetMethod";
    }

    #endregion

    internal WorksheetMethod WorksheetMethod
    {
        // A hard cast: an Action that is not a WorksheetMethod throws InvalidCastException here.
        get { return (WorksheetMethod)Action; }
    }

    internal override bool IsExemptFromErrorProcessing()
    {
        // DisplayErrors is exempt, so showing worksheet errors is not itself subject to error
        // processing.
        return WorksheetMethod.Method == WorksheetMethodType.DisplayErrors;
    }

    internal override bool NeedsServerRowPositioning => false;

    /// <summary>
    /// Requires both row-level scope and UpSync; a row-level DownSync does not change the row
    /// model.
    /// </summary>
    internal override bool ChangesRowModel => IsRowLevel && WorksheetMethod.Method == WorksheetMethodType.UpSync;

    internal override string DetailStatusMessage
    {
        get
        {
            // First, choose the appropriate detail task message
            // If the method has a custom message, use it
            if (m_detailStatusMessageExpression == null)
            {
                return GetDefaultDetailStatusMessage();
            }
            return m_detailStatusMessageExpression.Value;
        }
    }

    /// <summary>
    /// DownSync and UpSync have resource strings; any other method, such as DisplayErrors, gets an
    /// empty message.
    /// </summary>
    private string GetDefaultDetailStatusMessage()
    {
        switch (WorksheetMethod.Method)
        {
            case WorksheetMethodType.DownSync:
                return StatusResources.WorksheetDownSync;
            case WorksheetMethodType.UpSync:
                return StatusResources.WorksheetUpSync;
        }
        return string.Empty;
    }

    /// <summary>
    /// Only the two sync methods count as server actions.
    /// </summary>
    public override bool IsServerAction
    {
        get
        {
            WorksheetMethodType method = WorksheetMethod.Method;
            return method == WorksheetMethodType.DownSync || method == WorksheetMethodType.UpSync;
        }
    }

    #region Private Members
    /// <summary>
    /// Expression used to set task detail info string.
    /// </summary>
    private RTLabelExpression m_detailStatusMessageExpression = null;
    #endregion
}
