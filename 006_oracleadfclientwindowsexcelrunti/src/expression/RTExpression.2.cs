/*
 * Base of runtime expressions. The constructor replaces each parsed part with a runtime part that
 * evaluates itself, and EvaluateExpressionPart dispatches to it. Without a RuntimeWorksheet,
 * binding, control and action parts cannot resolve and are downgraded to Unknown, which later
 * evaluates to a warning. The Owner, which may be a column, table, subcomponent, action or cache,
 * is walked to find the column, table and subcomponent and to build a cached context string for
 * messages. Bind, IsBoundToControl and IsRowSpecific scan the same part list.
 */
using System;
using System.Text;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.abstractdt;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.expression
{
  /// <summary>
  /// Expression language for runtime.
  /// </summary>
  internal abstract class RTExpression : Expression, IBindable
  {
    /// <summary>
    /// A worksheet implies its controller, so both are stored.
    /// </summary>
    protected RTExpression(RuntimeWorksheet runtimeWorksheet, object owner,
      ExpressionBase expression, object defaultValue)
      : this(runtimeWorksheet.Controller, runtimeWorksheet, owner, expression, defaultValue)
    {
    }

    /// <summary>
    /// Controller-only form: no worksheet is stored and no definition cache is passed to the base.
    /// </summary>
    protected RTExpression(ExcelController controller, object owner,
      ExpressionBase expression, object defaultValue)
      : this(controller, null, owner, expression, defaultValue)
    {
    }

    private RTExpression(ExcelController controller, RuntimeWorksheet runtimeWorksheet,
      object owner, ExpressionBase expression, object defaultValue) :
      base(runtimeWorksheet != null ? runtimeWorksheet.DefCache : null, expression, defaultValue)
    {
      // These are set before the loop because the loop tests RuntimeWorksheet.
      Controller = controller;
      RuntimeWorksheet = runtimeWorksheet;
      Owner = owner;

      // Literal expressions have no parts to wrap.
      if (IsLiteralExpression)
      {
        return;
      }

      for (int i = 0; i < ExpressionParts.Count; i++)
      {
        ExpressionPart part = ExpressionParts[i];

        // Binding parts need worksheet bindings; without a worksheet they become Unknown, and
        // EvaluateExpressionPart returns a warning for them.
        if (part.Type == ExpressionPart.PartType.Binding)
        {
          if (RuntimeWorksheet == null)
          {
            // if no bindings can be resolved
            part.Type = ExpressionPart.PartType.Unknown;
          }
          else
          {
            // create runtime expression part
            ExpressionParts[i] = new RTExpressionPartADFmBinding(part);
          }
        }
        else if ((part.Type == ExpressionPart.PartType.Control) || (part.Type == ExpressionPart.PartType.Action))
        {
          if (RuntimeWorksheet == null)
          {
            // if no controls can be resolved
            part.Type = ExpressionPart.PartType.Unknown;
          }
          else
          {
            // create runtime expression part
            ExpressionParts[i] = new RTExpressionPartUIComponent(part);
          }
        }
        else if (part.Type == ExpressionPart.PartType.Resource)
        {
          // Resource, worksheet and workbook parts are wrapped whether or not a worksheet is
          // present; parts of other types, such as literals, stay as parsed.
          ExpressionParts[i] = new RTExpressionPartResource(part);
        }
        else if (part.Type == ExpressionPart.PartType.Worksheet)
        {
          ExpressionParts[i] = new RTExpressionPartWorksheet(part);
        }
        else if (part.Type == ExpressionPart.PartType.Workbook)
        {
          ExpressionParts[i] = new RTExpressionPartWorkbook(part);
        }
      }
    }

    /// <summary/>
    public RuntimeWorksheet RuntimeWorksheet { get; private set; }
    
    /// <summary/>
    public ExcelController Controller { get; private set; }

    /// <summary>
    /// Gets owner of this expression.
    /// </summary>
    public object Owner { get; private set; }

    /// <summary>
    /// Activate any data bindings in the expression.
    /// </summary>
    public void Bind()
    {
      // Only parts that implement IBindable are bound; the rest are skipped.
      foreach (ExpressionPart part in ExpressionParts)
      {
        if (part is IBindable)
        {
          ((IBindable)part).Bind();
        }
      }
    }

    /// <summary>
    /// Whether the expression is bound to a UI control.
    /// </summary>
    /// <param name="ctrlId">AF control ID</param>
    /// <returns></returns>
    public bool IsBoundToControl(string ctrlId)
    {
      // Only binding parts are consulted, and the first match returns true.
      foreach (ExpressionPart p in ExpressionParts)
      {
        if (p is RTExpressionPartADFmBinding binding && binding.IsBoundToControl(ctrlId))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Evaluate a single expression part.
    /// </summary>
    /// <param name="part">expression part to evaluate</param>
    /// <param name="retVal">out evaluated value</param>
    /// <returns>true if evaluated otherwise false</returns>
    protected override bool EvaluateExpressionPart(ExpressionPart part, out object retVal)
    {
      // Runtime parts evaluate themselves and literals return their Value. Anything else,
      // including parts downgraded to Unknown, yields false with a warning that names the part.
      if (part is RTExpressionPart)
      {
        return (part as RTExpressionPart).EvaluateValue(out retVal);
      }

      if (part.Type == ExpressionPart.PartType.Literal)
      {
        retVal = part.Value;
        return true;
      }

      retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidUnrecognizableExpressionPart,
        part.Value);
      return false;
    }

    /// <summary>
    /// If true then don't use server evaluation. Do everything offline.
    /// </summary>
    internal bool UseOfflineEvaluation { get; set; }

    /// <summary>
    /// Get BaseTable that owns this expression.
    /// </summary>
    internal RTBaseTable BaseTable
    {
      get
      {
        // Lookup order is the owning column's table, then an owner that is itself a table, then
        // the parent table of a TableAttributeDataCache owner; otherwise null.
        RTColumn col = ColumnComponent;
        if (col is not null) return col.BaseTable;

        if (Owner is RTBaseTable bTable) return bTable;

        if (Owner is TableAttributeDataCache tblAttrDataCache) return tblAttrDataCache.ParentTable;

        return null;
      }
    }

    /// <summary>
    /// Returns the Column instance that owns this expression.
    /// </summary>
    internal RTColumn ColumnComponent
    {
      get
      {
        // A subcomponent's owner is tried first; an owner that is not a column yields null through
        // the as cast.
        RTSubcomponent subComp = Subcomponent;
        if (subComp is not null) return subComp.Owner as RTColumn;

        return Owner as RTColumn;
      }
    }

    internal RTSubcomponent Subcomponent
    {
      get
      {
        // Covers a direct subcomponent, a confirmation action through its ActionSet's owner, and
        // an action collection through its owner.
        if (Owner is RTSubcomponent subComp) return subComp;

        if (Owner is RTConfirmationAction cfAction) return cfAction.ActionSet.Owner as RTSubcomponent;

        if (Owner is RTActionCollection actColl) return actColl.Owner as RTSubcomponent;

        return null;
      }
    }

    /// <summary>
    /// Check if expression will evaluate to a different result per row.
    /// </summary>
    /// <returns></returns>
    public bool IsRowSpecific()
    {
      if (IsLiteralExpression)
      {
        return false;
      }

      if (ColumnComponent is null)
      {
        // only expressions in column defs can be row-specific
        return false;
      }

      // One row-specific part is enough to make the whole expression row-specific.
      foreach (ExpressionPart part in ExpressionParts)
      {
        if (IsRowSpecificExpressionPart(part))
        {
          return true;
        }
      }

      return false;
    }

    private static bool IsRowSpecificExpressionPart(ExpressionPart part)
    {
      switch (part.Type)
      {
        // Only binding, action and control parts can vary per row; every other type returns false.
        case ExpressionPart.PartType.Binding:
          return IsRowSpecificBindingPart(part);
        case ExpressionPart.PartType.Action:
        case ExpressionPart.PartType.Control:
          return IsRowSpecificComponentPart(part);
      }

      return false;
    }

    private static bool IsRowSpecificBindingPart(ExpressionPart part)
    {
      // A binding part that was not wrapped as a runtime part counts as not row-specific.
      if (part is not RTExpressionPartADFmBinding adfBndPart)
      {
        return false;
      }

      return adfBndPart.IsRowSpecific();
    }

    private static bool IsRowSpecificComponentPart(ExpressionPart part)
    {
      // Only control select labels, control values and action labels depend on the row.
      switch (part.Syntax)
      {
        case ExpressionPart.SyntaxType.ControlSelectLabel:
        case ExpressionPart.SyntaxType.ControlValue:
        case ExpressionPart.SyntaxType.ActionLabel:
          return true;
      }

      return false;
    }

    /// <summary>
    /// Get descriptive info about this expression for storing with this exception,
    /// e.g., for display in error dialog, logging, etc.
    /// </summary>
    /// <returns></returns>
    protected override string GetExpressionContextInfo()
    {
      // Built once and cached, so a PropertyName set after the first call is not reflected; an
      // empty result is cached too.
      if (ContextInfo is not null)
      {
        return ContextInfo;
      }

      string tname = null;
      string cname = null;

      object ownr = Owner;

      // The owner chain is unwrapped step by step: action to its ActionSet, action collection to
      // its owner, subcomponent to its owner. This lets a column be found under any of them.
      if (ownr is RTAction action)
      {
        ownr = action.ActionSet; // e.g., from confirmation action expression
      }

      if (ownr is RTActionCollection actionCollection)
      {
        ownr = actionCollection.Owner;
      }

      if (ownr is RTSubcomponent subcomp)
      {
        ownr = subcomp.Owner;
      }

      // A column supplies both the table and column ids; any other component supplies only its own
      // id, used as the table name.
      if (ownr is RTColumn col)
      {
        tname = col.BaseTable.Id;
        cname = col.Id;
      }
      else if (ownr is RTComponent comp)
      {
        tname = comp.Id;
      }

      // Present pieces are joined with dots. For example, worksheet Sheet1, table T1, column C2
      // and property Value give "Sheet1.T1.C2.Value"; without a worksheet the leading name is
      // dropped.
      StringBuilder context = new StringBuilder();
      if (RuntimeWorksheet is not null) context.Append(RuntimeWorksheet.Worksheet.Name);
      if (tname is not null)
      {
        if (context.Length > 0) context.Append(".");
        context.Append(tname);
      }
      if (cname is not null)
      {
        if (context.Length > 0) context.Append(".");
        context.Append(cname);
      }
      if (PropertyName is not null)
      {
        if (context.Length > 0) context.Append(".");
        context.Append(PropertyName);
      }

      ContextInfo = context.ToString();

      return ContextInfo;
    }

    /// <summary>
    /// Get/set context info for this expr.
    /// </summary>
    private string ContextInfo { get; set; }

    /// <summary>
    /// Get/set property name. Like "Value", "ReadOnly", etc.
    /// </summary>
    internal string PropertyName { private get; set; }
  }
}
