/*
 * Opens binding pickers from the property grid for expression-valued properties and returns a new
 * expression whose text refers to the chosen binding. EditValue branches on the declared property
 * type. Attribute, list and tree expressions go through the shared page-definition binding dialog
 * with a type filter. Tree-node expressions go through a tree-and-list dialog scoped to the table
 * being edited. Other binding types fall back to the base editor's text entry. A cancelled pick
 * returns the current value when it already has the right type, and otherwise a new empty
 * expression of that type.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using System.Collections.Generic;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  /// <summary>
  /// A successful edit always yields a new instance built through the property type's public
  /// parameterless constructor, so the expression object passed in is never changed by these
  /// methods.
  /// </summary>
  sealed class BindingExpressionEditor : BaseExpressionEditor
  {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // Null when the context carries no property type; the whole edit is then left to the base
      // editor.
      Type pt = PropertySheetUtils.GetPropertyType(context);
      if (pt == null)
      {
        return base.EditValue(context, provider, value);
      }

      BindingExpression expr;
      if (pt == typeof(AttributeExpression))
      {
        // A value of another type, or null, is replaced by an empty expression so PickBinding has
        // an instance whose runtime type it can copy and can hand back untouched on cancel.
        expr = (value is AttributeExpression) ? value as AttributeExpression : new AttributeExpression();
        // The filter arrays limit the dialog to the binding kinds that fit the property type.
        return PickBinding(pagedef.PageDef.PageDefBindingFilterAttributeValues, expr);
      }
      else if (pt == typeof(ListExpression))
      {
        expr = (value is ListExpression) ? value as ListExpression : new ListExpression();
        return PickBinding(pagedef.PageDef.PageDefBindingFilterList, expr);
      }
      else if (pt == typeof(TreeExpression))
      {
        expr = (value is TreeExpression) ? value as TreeExpression : new TreeExpression();
        return PickBinding(pagedef.PageDef.PageDefBindingFilterTree, expr);
      }
      else if (pt == typeof(TreeNodeAttributeExpression) || pt == typeof(TreeNodeAttributeOrListExpression))
      {
        // Both tree-node types share one dialog path; inside it, the property type decides whether
        // list bindings are offered too.
        return EditTreeNodeOrListExpression(context, pt, value);
      }
      expr = (value is BindingExpression) ? value as BindingExpression : new BindingExpression();

      // Any other binding expression type is edited as plain text. The text is then copied into a
      // fresh instance of the exact property type, so a property typed as a BindingExpression
      // subclass gets that subclass back rather than whatever the base editor produced.
      ExpressionBase val = base.EditValue(context, provider, expr) as ExpressionBase;
      expr = pt.GetConstructor(new Type[0]).Invoke(null) as BindingExpression;
      expr.Value = val.Value;
      return expr;
   } // EditValue

    /// <summary>
    /// Lets the author pick a child node of the edited table's tree binding, and in the list
    /// variant a list binding as well, and turns the choice into expression text. If there is no
    /// table with a tree ID, it reports this and returns the existing expression or a new empty
    /// one.
    /// </summary>
    private static BindingExpression EditTreeNodeOrListExpression(ITypeDescriptorContext context, Type propType, object value)
    {
      bool includeListBindings = (propType == typeof(TreeNodeAttributeOrListExpression));
      BindingExpression expr;
      if (includeListBindings)
      {
        expr = (value is TreeNodeAttributeOrListExpression) ? value as TreeNodeAttributeOrListExpression : new TreeNodeAttributeOrListExpression();
      }
      else
      {
        expr = (value is TreeNodeAttributeExpression) ? value as TreeNodeAttributeExpression : new TreeNodeAttributeExpression();
      }
      // The table comes from the workbook context, not from the context argument; if nothing being
      // edited is a Table, EnsureTreeID reports it and the edit ends.
      Table editedTable = DTWorkbookContext.TableBeingEdited as Table;
      if (!EnsureTreeID(editedTable, context))
      {
        return expr;
      }

      pagedef.PageDef pageDef = PropertySheetUtils.CurrentPageDef;
      List<PageDefBinding> pdblist = GetTreeAndListBindings(pageDef, editedTable.TreeID, includeListBindings);

      string dialogTitle;
      SelectBindingDialog.IsInsertableNodeDelegate isInsertableNodeFunc;
      if (includeListBindings)
      {
        dialogTitle = DTResources.DialogsSelectTreenodeOrListTitle;
        // The delegate tells the dialog which nodes may be chosen: tree child items, plus list
        // bindings in the list variant.
        isInsertableNodeFunc = IsTreeChildOrList;
      }
      else
      {
        dialogTitle = DTResources.DialogsSelectTreenodeAttributeTitle;
        isInsertableNodeFunc = IsTreeChild;
      }
      SelectBindingDialog sbd = new SelectBindingDialog(pdblist, DesignerImages.BindingsImagesMap, dialogTitle, isInsertableNodeFunc);
      try
      {
        if (sbd.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
        {
          return expr;
        }
        TreeNode node = sbd.SelectedNode;
        // Tree children get the row-binding form of the expression and list bindings the plain
        // binding form, both built from the node's Name.
        expr = propType.GetConstructor(new Type[0]).Invoke(null) as BindingExpression;
        if (IsTreeChild(node))
        {
          expr.Value = ExpressionUtils.ConstructRowBindingExpression(node.Name);
        }
        else if (IsTreeChildOrList(node))
        {
          expr.Value = ExpressionUtils.ConstructBindingExpression(node.Name);
        }
        else
        {
          throw new ArgumentOutOfRangeException("SelectedNode", node, string.Empty);
        }
        return expr;
      }
      finally
      {
        // The dialog is created here, so it is disposed on the OK, cancel and exception paths
        // alike.
        sbd.Dispose();
      }
    } // EditTreeNodeOrListExpression

    /// <summary>
    /// Shows an info message titled with the property's display name and returns false when the
    /// table, its tree ID or the ID text is missing; callers stop the edit on false.
    /// </summary>
    private static bool EnsureTreeID(Table table, ITypeDescriptorContext context)
    {
      if (table == null || table.TreeID == null || string.IsNullOrEmpty(table.TreeID.ID))
      {
        // Gripe:
        MsgUtils.ReportInfo(PropertySheetUtils.GetPropertyDisplayName(context), DTResources.EditorsMustChooseTree, (Exception)null);
        return false;
      }
      return true;
    } // EnsureTreeID

    /// <summary>
    /// Builds the dialog's candidate list. It starts with the tree binding whose ID matches the
    /// table's tree ID, if the page definition has one. When asked, it then adds every binding
    /// whose type is list or navigationlist, compared in lower case. A null page definition gives
    /// an empty list. Example: tree ID T1 with bindings T1 (tree), L1 (list) and A1 (attribute)
    /// gives [T1, L1] with lists and [T1] without.
    /// </summary>
    private static List<PageDefBinding> GetTreeAndListBindings(pagedef.PageDef pd, TreeBindingID treeID, bool includeListBindings)
    {
      List<PageDefBinding> pdblist = new List<PageDefBinding>();
      if (pd == null)
      {
        return pdblist;
      }
      PageDefBinding pdb;
      if (treeID != null && !string.IsNullOrEmpty(treeID.ID))
      {
        pdb = pd.FindBinding(treeID.ID, typeof(PageDefBindingTree));
        if (pdb != null)
        {
          pdblist.Add(pdb);
        }
      }

      if (!includeListBindings)
      {
        return pdblist;
      }


      foreach (PageDefBinding binding in pd.Bindings)
      {
        string typelower = binding.Type.ToLower();
        if (typelower == "list" || typelower == "navigationlist")
        {
          pdblist.Add(binding);
        }
      }
      return pdblist;
    } // GetTreeAndListBindings

    /// <summary>
    /// Truth-function that returns "true" if the selected node represents
    /// a tree child or a list child.
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private static bool IsTreeChildOrList(TreeNode node)
    {
      // A tree child is accepted first; only otherwise is the node's Tag checked for a list
      // binding.
      if (IsTreeChild(node))
      {
        return true;
      }
      EBTreeNode treeNode = node.Tag as EBTreeNode;
      return treeNode.Type == EBTreeNodeType.Binding && (treeNode.Binding is PageDefBindingList);
    } // IsTreeChildOrList

    /// <summary>
    /// Truth-function that returns "true" if the selected node represents
    /// a tree child.
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private static bool IsTreeChild(TreeNode node)
    {
      EBTreeNode treeNode = node.Tag as EBTreeNode;
      return treeNode.Type == EBTreeNodeType.TreeChildItem;
    } // IsTreeChild

    /// <summary>
    /// On OK, the chosen binding's Id becomes the Value of a new expression of the same runtime
    /// type as expr; on cancel, expr itself is returned.
    /// </summary>
    private static BindingExpression PickBinding(string[] includes, BindingExpression expr)
    {
      PageDefBinding binding;
      if (ADFmBindingEditor.PickBinding(new List<string>(includes), out binding) == false)
      {
        return expr;
      }

      BindingExpression val = expr.GetType().GetConstructor(new Type[0]).Invoke(null) as BindingExpression;
      val.Value = ExpressionUtils.ConstructBindingExpression(binding.Id);
      return val;
    }
  } // class BindingExpressionEditor


  sealed class ParameterExpressionEditor : BaseExpressionEditor
  {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // Make the value non-null if it's null, in case someone sets something up
      // programmatically:

      if (value == null)
      {
        // A null value gets an empty ParameterExpression so it takes the text-edit path below.
        value = new ParameterExpression();
      }

      if (value is ParameterExpression)
      {
        // The base editor's text is copied into a new ParameterExpression, so the grid receives a
        // fresh object rather than the one passed in.
        ExpressionBase val = base.EditValue(context, provider, value) as ExpressionBase;
        return new ParameterExpression { Value = val.Value };
      }

      return base.EditValue(context, provider, value);
    } // EditValue
  } // class ParameterExpressionEditor
}
