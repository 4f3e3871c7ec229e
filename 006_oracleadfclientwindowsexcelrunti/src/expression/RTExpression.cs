/*
 * Base for run-time expressions. On construction it swaps each parsed part for a run-time part
 * that can evaluate itself, and it stores the controller, worksheet and owner that those parts
 * later reach through Parent. Evaluation dispatches to the parts, and Bind and IsBoundToControl
 * likewise fan out over them. TableComponent, ColumnComponent and CellComponent walk up from the
 * owner object to find the table context. IsRowSpecific combines that context with each part's
 * type and syntax to decide whether the value depends on the current table row.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.expression
{
	/// <summary>
 /// Base class of all Expression Class in Runtime Expression Domain..
 /// </summary>
 internal abstract class RTExpression : Expression, IBindable
 {
  //----------------------------------------------------------------------------
  // Constructors
   private RTExpression()
   {
   }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="diSheet"></param>
    /// <param name="owner"></param>
    /// <param name="expression"></param>
    /// <param name="defaultValue"></param>
    protected RTExpression(DIWorksheet diSheet,
                           object owner,
                           ExpressionBase expression,
                           object defaultValue) : this(diSheet.UIController,diSheet,owner,expression,defaultValue)
   {
   }


   /// <summary>
   /// This controller-only constructor leaves the worksheet null. As a result, binding and
   /// component parts are marked Unknown in the loop below, and DIWorksheet returns null.
   /// </summary>
   protected RTExpression(ExcelController controller,
                          object owner,
                          ExpressionBase expression,
                          object defaultValue):this(controller,null,owner,expression,defaultValue)
   {
   }
   /// <summary>
   /// Both other constructors end here. The worksheet constructor reads diSheet.UIController before
   /// this runs, so on that path diSheet must not be null.
   /// </summary>
   private RTExpression(ExcelController controller,
                          DIWorksheet diSheet,
                          object owner,
                          ExpressionBase expression,
                          object defaultValue) : base(expression, defaultValue)
   {
    m_controller =  controller;
    m_diSheet  =  diSheet;
    m_owner = owner;
        if(m_diSheet != null)
            WorksheetName = m_diSheet.WorksheetName; 
    // A literal expression keeps its parsed parts unchanged, so the replacement loop is skipped.
    if (IsLiteralExpression)
    {
     return;
    }

    // Parts are replaced in place by index, which keeps their order. Part types not listed here,
    // such as textual items, stay as parsed and are handled by EvaluateExpressionPart.
    for (int i = 0; i < ExpressionParts.Count; i++)
    {
     ExpressionPart part = ExpressionParts[i];

     if (part.Type == ExpressionPart.PartType.ControlBinding)
     {
      if (m_diSheet == null)
      { // Some data items will only used for picklist, no need to create RTExpressionPartADFmBinding instance for them.
       // An Unknown part is neither a run-time part nor a textual item, so evaluating it later
       // yields the unrecognizable-part warning and false.
       part.Type = ExpressionPart.PartType.Unknown;
      }
      else
      {
       ExpressionParts[i] = new RTExpressionPartADFmBinding(part);
      }
     }
     else if (part.Type == ExpressionPart.PartType.Component ||
      part.Type == ExpressionPart.PartType.ThisComponent)
     {
      if (m_diSheet == null)
      { // Some data items will only used for picklist, no need to create RTExpressionPartUIComponent instance for them.
       part.Type = ExpressionPart.PartType.Unknown;
      }
      else
      {
       ExpressionParts[i] = new RTExpressionPartUIComponent(part);
      }  
     }
     else if(part.Type == ExpressionPart.PartType.Resource)
     {
      ExpressionParts[i] = new RTExpressionPartResource(part);
     }
                    else if(part.Type == ExpressionPart.PartType.Worksheet)
                    {                        
                        ExpressionParts[i] = new RTExpressionPartWorksheet(part);
                    }
                    else if(part.Type == ExpressionPart.PartType.Workbook)
                    {
                        ExpressionParts[i] = new RTExpressionPartWorkbook(part);
                    }
    }       
   }
  
  public DIWorksheet DIWorksheet
  {
   get{return m_diSheet;}
  }
    
  public ExcelController UIController
  {
   get{return m_controller;}
  }
  public object Owner
  {
   get{return this.m_owner;}
  }
  /// <summary>
     /// Expression function.
     /// </summary>
     public void Bind()
  {
   // Only parts that implement IBindable are bound; the rest are skipped.
   foreach(ExpressionPart part in ExpressionParts)
   {
    if(part is IBindable)
    {
     ((IBindable)part).Bind();
    }
   }
  }
  /// <summary>
     /// Expression function.
     /// </summary>
     /// <param name="ctrlId"></param>
     /// <returns></returns>
     public bool IsBoundToControl(string ctrlId)
  {
   foreach(ExpressionPart part in ExpressionParts)
   {
    // Only data-binding parts are asked, and the search stops at the first one bound to the
    // control.
    if((part is RTExpressionPartADFmBinding) && ((RTExpressionPartADFmBinding)part).IsBoundToControl(ctrlId))
    {
     return true;
    }
   }
   return false;
  }
  /// <summary>
  /// Evaluates a single expression part and outputs its value and type.
  /// </summary>
  /// <param name="part"></param>
  /// <param name="retVal"></param>
  /// <returns></returns>
  protected override bool EvaluateExpressionPart(ExpressionPart part, out object retVal) 
  {
   // Run-time parts evaluate themselves and textual items return their raw text. Anything else,
   // including parts marked Unknown, returns the warning text and false.
   if(part is RTExpressionPart)
   {
    RTExpressionPart p = part as RTExpressionPart;
    return p.EvaluateValue(out retVal);
   }
   else if(part.Type == ExpressionPart.PartType.Literal)
   {
    retVal = part.Value;
    return true;
   }
   else
   {
    retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidUnrecognizableExpressionPart, part.Value);
    return false;
   }     
  }
  internal bool UseOfflineEvaluation
  {
   get{return m_useOfflineEvaluation;}
   set{m_useOfflineEvaluation = value;}
  }
  internal RTTableComponent TableComponent
  {
    get
    {
        // The column is tried first. After that the owner is used directly when it is a table, or
        // through its ParentTable when it is an attribute data cache. Otherwise the result is
        // null.
        RTColumn column = this.ColumnComponent;
        if(column != null)
            return column.Parent.Parent; //column.Parent is RTHeaderRow
        else if(this.Owner is RTTableComponent)
            return (RTTableComponent)this.Owner;
        else if(this.Owner is DEGAttributeDataCache)
            return ((DEGAttributeDataCache)this.Owner).ParentTable;
        return null;
    }
  }
  internal RTColumn ColumnComponent
  {
     get
     {
      // A cell's owner wins over the expression's own owner. Debug builds assert that owner is a
      // column; otherwise the as cast gives null.
      RTCellComponent cell = CellComponent;
      if(cell != null)
      {      
        System.Diagnostics.Debug.Assert(cell.Owner is RTColumn);
        return cell.Owner as RTColumn;
      }
      else if(this.Owner is RTColumn)
      {
        return (RTColumn)this.Owner;
      }
      return null;
     }
  }
  internal RTCellComponent CellComponent
  {
      get
      {
        // The cell can be the owner itself, the owner of a confirmation action's action set, or
        // the owner of an action collection. Any other owner gives null.
        if(this.Owner is RTCellComponent)
        {
          return (RTCellComponent)Owner;
        }
        else if(this.Owner is RTConfirmationAction)
        {
          RTConfirmationAction act = this.Owner as RTConfirmationAction;
          return (RTCellComponent)(act.ActionSet.Owner as RTCellComponent);
        }
        else if(this.Owner is RTActionCollection)
        {
          return ((RTActionCollection)Owner).Owner as RTCellComponent;
        }
        return null;
      }
  }
  public bool  IsRowSpecific()
  {
    // A literal has no parts that depend on a row, and an expression with no column context cannot
    // depend on one. For example, a current-row-index part owned by a column cell gives true, while
    // the same part under a non-table owner gives false.
    if (IsLiteralExpression)
    {
      return false;
    }
    RTColumn col = ColumnComponent;
    if(col == null)
    {
      return false;
    }
    foreach (ExpressionPart part in this.ExpressionParts)
    {
      if (IsRowSpecificExpressionPart(part))
      {
        return true;
      }
    }
    return false;
  }
  private bool IsRowSpecificExpressionPart(ExpressionPart part)
  {
    switch (part.Type)
    {
      case ExpressionPart.PartType.ControlBinding:
        return IsRowSpecificBindingPart(part);    
      case ExpressionPart.PartType.Component:
      case ExpressionPart.PartType.ThisComponent:
        return IsRowSpecificComponentPart(part);
      default:
        return false;
    }      
  }
  /// <summary>
  /// Binding parts depend on the row for row value, dynamic column, value and hint syntax. List
  /// item count, table row count and any other syntax do not.
  /// </summary>
  private bool IsRowSpecificBindingPart(ExpressionPart part)
  {
    switch (part.Syntax)
    {
      case ExpressionPart.SyntaxType.BindingsRowValue:    
        return true;
      case ExpressionPart.SyntaxType.BindingsDynamicColumn: 
        return true;
      case ExpressionPart.SyntaxType.BindingsListItemCount: 
      case ExpressionPart.SyntaxType.BindingsTableRowCount: 
        return false;
      case ExpressionPart.SyntaxType.BindingsValue:
        return true;
      case ExpressionPart.SyntaxType.BindingsHint:
        return true;
      default:
        break;
    }
    return false;
  }
  /// <summary>
  /// Component parts depend on the row only for current row index, current row mode and column
  /// read-only syntax.
  /// </summary>
  private bool IsRowSpecificComponentPart(ExpressionPart part)
  {
    switch (part.Syntax)
    {
      case ExpressionPart.SyntaxType.ComponentTableCurrentRowIndex: 
        return true;
      case ExpressionPart.SyntaxType.ComponentDegCurrentRowMode: 
        return true;
      case ExpressionPart.SyntaxType.ComponentDegColumnReadOnly: 
        return true;
      default:
        break;
    }
    return false;
  }

  private ExcelController m_controller;
  private DIWorksheet m_diSheet;
  private object m_owner;
  /// <summary>
  /// This flag is only stored and returned here, through UseOfflineEvaluation.
  /// </summary>
  private bool m_useOfflineEvaluation;
 }
}
