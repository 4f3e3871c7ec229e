/*
 * Property editor that sets a binding expression by letting the designer pick a tree row node or,
 * for the TreeOrList variant, a list binding. EditValue gets the property's type and hands off to
 * EditTreeNodeOrListExpression, which reads the base table and worksheet pagedef from
 * PropertySheetUtils.DesignerInstanceForEditors. That method requires a tree ID and gathers the
 * tree's binding plus, when allowed, every list binding. It then shows SelectBindingDialog
 * filtered by IsTreeChild or IsTreeChildOrList, and only an OK builds a new expression.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal.design;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.common.util;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

//
// This editor is designed to work with properties that are models of
// - TreeNodeAttributeExpression, or
// - TreeNodeOrListAttributeExpression. 
//
// It lets you pick a tree node and optionally an attribute.
// If you pick a tree node, the (object) value returned is a TreeNodeAttributeExpression will
// the tree node's internal name (like "row_dsLocations") field.
//
// If you pick a node's attribute, the node's field name and the attribute's name are combined.
// Attributes don't have internal names of their own, so we can only support direct renames.

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    internal sealed class TreeNodeExpressionEditor : ModalUITypeEditor
    {
        //==========================================
        // overridden methods - start
        //==========================================

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider,
                                         object value)
        {
            Type ptype = GetPropertyType(context);
            return EditTreeNodeOrListExpression(context, ptype, value);
        }

        //==========================================
        // overridden methods - end
        //==========================================

        //
        // Regardless of whether we're picking TreeNodeAttribute or TreeNodeOrListAttribute, we always return a TreeNodeAttribute or TreeNodeOrListAttribute.
        // However, ONLY the latter will *allow* picking a list node (or list attribute) when editing a TreeNodeOrListAttribute's properties.
        // Allowing the more general case (tree or list) saves recompiling old spreadsheets that pick only against trees, BTW.
        //
        // This method packages the logic for editing such things, and checks the class type for us.
        //
        // Returns a fresh instance of the type specified by propType.
        //
        private static BindingExpression EditTreeNodeOrListExpression(ITypeDescriptorContext context, Type propType, object value)
        {
            // This is an exact type match. A property typed TreeNodeAttributeOrListExpression gets
            // list bindings and the wider filter, while TreeNodeAttributeExpression or any other
            // type gets only the tree.
            bool includeListBindings = propType == typeof(TreeNodeAttributeOrListExpression);

            //
            // Keep the original value so it is returned untouched if the developer clicks Cancel
            //
            BindingExpression be;
            if (includeListBindings)
            {
                // A null or wrongly typed value is replaced by an empty expression of the expected
                // kind, so every early return yields the right type.
                be = value is TreeNodeAttributeOrListExpression
                         ? value as TreeNodeAttributeOrListExpression
                         : new TreeNodeAttributeOrListExpression();
            }
            else
            {
                be = value is TreeNodeAttributeExpression
                         ? value as TreeNodeAttributeExpression
                         : new TreeNodeAttributeExpression();
            }

            //
            // This editor is designed to show a node's attributes based on its type_name and id
            // info. In TreeNodeAttributeExpressions and TreeNodeAttributeOrListAttributeExpressions,
            // both those values are derived from TreeID.
            //
            // So, all that's left is to fetch the TreeID.
            //
            WorkbookDesigner designer = PropertySheetUtils.DesignerInstanceForEditors;
            // Null when nothing is being edited or the base table is not a Table. EnsureTreeID
            // reports that case.
            Table table = designer.WorksheetManager.BaseTableBeingEdited as Table;
            if (!EnsureTreeID(table, context))
                return be;

            // table is non-null here, since EnsureTreeID returned true.
            List<PageDefBinding> bindings = GetTreeAndListBindings(designer.WorksheetManager.CurrentWorksheet.PageDef,
                                                                   table.TreeID, includeListBindings);

            string title;
            SelectBindingDialog.IsInsertableNodeDelegate inserableNodeMethod;
            // The filter chosen here controls OK, double-click and SelectedNode inside the dialog.
            if (includeListBindings)
            {
                title = DTResources.DialogsSelectTreenodeOrListTitle;
                inserableNodeMethod = IsTreeChildOrList;
            }
            else
            {
                title = DTResources.DialogsSelectTreenodeAttributeTitle;
                inserableNodeMethod = IsTreeChild;
            }
            SelectBindingDialog pickTreeNodeDialog = new SelectBindingDialog(bindings, title, inserableNodeMethod);

            try
            {
                if (pickTreeNodeDialog.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
                {
                    return be;
                }

                // The result's type follows propType, not the incoming value, and needs a public
                // parameterless constructor. For example, a TreeNodeAttributeExpression value
                // edited through a TreeNodeAttributeOrListExpression property comes back as the
                // latter.
                be = propType.GetConstructor(new Type[0]).Invoke(null) as BindingExpression;
                // Return a TreeNodeAttributeExpression for the selected item in the tree.
                TreeNode selectedNode = pickTreeNodeDialog.SelectedNode;

                // Order matters here. A tree child also passes IsTreeChildOrList, so it must be
                // tested first to get the row form built from its name. Only list bindings fall
                // through to the second branch.
                if (IsTreeChild(selectedNode))
                {
                    // The selection is a <tree>.<row> expression.
                    be.Value = ExpressionUtils.ConstructRowBindingExpression(selectedNode.Name);
                }
                else if (IsTreeChildOrList(selectedNode))
                {
                    // The selection is a <tree>.<row> or list expression
                    be.Value = ExpressionUtils.ConstructBindingExpression(selectedNode.Name);
                }
                else
                {
                    // The node selection dialog shouldn't be allowing this, but check anyway.
                    throw new InvalidOperationException("Unexpected node type selected: " + selectedNode);
                }
                return be;
            }
            finally
            {
                // Disposed on every path, including the cancel return and the exception thrown
                // above.
                pickTreeNodeDialog.Dispose();
            }
        }

        // 
        // Figure out the TreeID from the current base table being edited (or selected range?).
        // We could use AdfdiHelper to get at the tree but this keeps the attributes as full qualified rows.
        // For the purposes of this function, consider a null tree ID or an otherwise empty tree ID to be invalid.
        // 
        private static bool EnsureTreeID(Table table, ITypeDescriptorContext context)
        {
            // Any of these three failures shows an info message naming the property, and the
            // caller then returns the untouched expression.
            if (table == null || table.TreeID == null || String.IsNullOrEmpty(table.TreeID.ID))
            {
                MsgUtils.ReportInfo(GetPropertyDisplayName(context), DTResources.EditorsMustChooseTree);
                return false;
            }
            return true;
        }

        // gets the binding the user is editing
        private static List<PageDefBinding> GetTreeAndListBindings(PageDef pd, TreeBindingID treeID, bool includeListBindings)
        {
            List<PageDefBinding> bindings = new List<PageDefBinding>();
            if (pd == null)
            {
                // No pagedef gives an empty list. The dialog then shows no nodes and keeps OK
                // disabled.
                return bindings;
            }

            // Get the binding for the tree.
            if (treeID != null && !String.IsNullOrEmpty(treeID.ID))
            {
                // Only a binding of type PageDefBindingTree with that ID is accepted. If none is
                // found, the list simply lacks the tree.
                PageDefBinding b = pd.FindBinding(treeID.ID, typeof(PageDefBindingTree));
                if (b != null)
                {
                    bindings.Add(b);
                }
            }

            // finding lists is optional
            if (!includeListBindings)
            {
                // Tree-only mode returns at most the one tree binding.
                return bindings;
            }

            // Additionally, whether it's Tree or TreeOrList, add all the lists.
            foreach (PageDefBinding b in pd.Bindings)
            {
                // The binding type is matched case-insensitively. "List" and "NavigationList" both
                // pass after lowering, while "tree" or "action" does not.
                string bt = b.Type.ToLowerInvariant();
                if (bt == "list" || bt == "navigationlist")
                {
                    bindings.Add(b);
                }
            }
            return bindings;
        }

        // Select either a child of a tree or a list
        private static bool IsTreeChildOrList(TreeNode node)
        {
            if (IsTreeChild(node))
            {
                return true;
            }
            // Lists qualify only when the node's tag is an EBTreeNode of type Binding that wraps a
            // PageDefBindingList.
            EBTreeNode eb = node.Tag as EBTreeNode;
            return eb.Type == EBTreeNodeType.Binding && eb.Binding is PageDefBindingList;
        }

        // Select only a child of a tree
        private static bool IsTreeChild(TreeNode node)
        {
            EBTreeNode eb = node.Tag as EBTreeNode;
            // Only nodes whose EBTreeNode type is TreeChildItem count, and every other node type
            // is rejected.
            return eb.Type == EBTreeNodeType.TreeChildItem;
        }

        //
        // Use the passed-in PickBinding dialog. The record to show is the target record, and further, we should
        // show the record only if we're doing selection and not renaming (so the binding set is scoped only to the pagedef's binding list).
        // We return a fresh empty instance of the type specified by propType.
        //
        private static BindingExpression PickBinding(string[] includes,
                                                     BindingExpression expr)
        {
            PageDefBinding pdb;
            // PageDef.PickBinding is given the includes as a list. When it returns false, expr is
            // handed back as is.
            if (!PageDef.PickBinding(new List<string>(includes), out pdb))
                return expr; // Leave the original one intact

            // The new expression has expr's runtime type, so that type needs a public
            // parameterless constructor. Its Value is set from the chosen binding's Id.
            BindingExpression be = expr.GetType().GetConstructor(new Type[0]).Invoke(null) as BindingExpression;
            // be is a fresh instance of the type passed in as a parameter to edit the binding. It's expr's type.
            // (For example, be could be in new instance of ListExpression or TableExpression.)

            be.Value = ExpressionUtils.ConstructBindingExpression(pdb.Id); // Return the selected binding
            return be;
        }

      
    }
}
