/*
 * Runtime ribbon button built from a worksheet menu item definition. The definition is either
 * passed in directly or created from a button definition cache, and both constructors go through
 * Setup. Bind binds the action collection and the label and tooltip expressions that supply
 * Caption and Tooltip. Invoke runs the actions only while the enabled flag is set. Enable and
 * Disable toggle the flag, and Terminate clears it, so a terminated command ignores clicks unless
 * Enable is called again.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal sealed class RTRibbonCommand : RTComponent
  {
    #region attributes

    private RTActionCollection m_actions;

    private RTLabelExpression m_labelExpression;

    private RTLabelExpression m_tooltipExpression;

    private WorksheetMenuItem m_worksheetRibbonCommandDef;

    /// <summary>
    /// Set to true in Setup, read by Invoke, and cleared by Terminate or Disable.
    /// </summary>
    private bool m_isEnabled;

    /// <summary>
    /// Get button caption.
    /// </summary>
    public String Caption
    {
      get
      {
        return m_labelExpression.Value;
      }
    }

    /// <summary>
    /// Get tooltip.
    /// </summary>
    internal String Tooltip
    {
      get
      {
        return m_tooltipExpression.Value;
      }
    }

    internal WorksheetRibbonCommandImage Image
    {
      get
      {
        return m_worksheetRibbonCommandDef.Image;
      }
    }

    #endregion

    #region constructor
    internal RTRibbonCommand(RuntimeWorksheet runtimeWorksheet, WorksheetMenuItem ribbonCommandDef)
      : base(runtimeWorksheet)
    {
      Setup(runtimeWorksheet, ribbonCommandDef);
    }

    private void Setup(RuntimeWorksheet runtimeWorksheet, WorksheetMenuItem ribbonCommandDef)
    {
      m_worksheetRibbonCommandDef = ribbonCommandDef;
      m_actions = new RTActionCollection(runtimeWorksheet, ribbonCommandDef.SelectActionSet, this);
      m_labelExpression = new RTLabelExpression(runtimeWorksheet, this, ribbonCommandDef.Label);
      m_labelExpression.PropertyName = "Label";
      m_tooltipExpression = new RTLabelExpression(runtimeWorksheet, this, ribbonCommandDef.Tooltip);
      m_tooltipExpression.PropertyName = "Tooltip";
      m_isEnabled = true;
    }

    internal RTRibbonCommand(RuntimeWorksheet runtimeWorksheet, ButtonDefCache buttonDefCache)
      : base(runtimeWorksheet)
    {
      // Converts the cache into a menu item definition, so both constructors share one setup path.
      var ribbonCommandDef = buttonDefCache.CreateRibbonCommand();
      Setup(runtimeWorksheet, ribbonCommandDef);
    }

    #endregion

    #region methods
    public override void Bind()
    {
      m_actions.Bind();
      m_labelExpression.Bind();
      m_tooltipExpression.Bind();
    }

    public void Invoke()
    {
      // Logging happens before the enabled check, so clicks that are skipped are still recorded.
      Logger.CommonLogger.LogInfo("User clicked a ribbon command. Label: {0}; ID: {1}", Caption, Id);
      if (m_isEnabled)
      {
        // Hands the label expression's current value to the action collection along with the
        // invocation.
        m_actions.Invoke(m_labelExpression.Value);
      }
      else
      {
        Logger.CommonLogger.LogInfo("Skipping invocation, not enabled");
      }
    }

    public override void Terminate()
    {
      m_isEnabled = false;
    }

    #endregion

    #region accessors

    public override string Id
    {
      get
      {
        return m_worksheetRibbonCommandDef.ID;
      }
    }
    #endregion

    public override void Enable()
    {
      IsEnabled = true;
    }

    /// <summary>
    /// The disablement mode is ignored, so every mode simply turns the command off.
    /// </summary>
    public override void Disable(DisablementMode disableMode)
    {
      IsEnabled = false;
    }

    internal bool IsEnabled
    {
      get
      {
        return m_isEnabled;
      }

      private set
      {
        m_isEnabled = value;
      }
    }

    public override string ToString()
    {
      return Id;
    }
  }
}
