/*
 * Validates control binding metadata at runtime against the binding containers held by the
 * controller's binding context. A binding is looked up by ID, and tree node and tree node
 * attribute entries are resolved through their enclosing tree. An unknown binding type is filled
 * in from the runtime binding object, and a tree node attribute must exist among the tree's
 * attribute definitions. Page definition, parameter and project checks do nothing here.
 */
using System;

using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.validation;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Runtime specific implementation of the ExcelCommonValidationRules class.
  /// </summary>
  public sealed class RuntimeValidationRules : ExcelCommonValidationRules {
    /// <summary>
    /// Source of the binding context; set once by the constructor and never null-checked.
    /// </summary>
    private ExcelController m_controller;

    public RuntimeValidationRules(ExcelController controller)
    {
      m_controller = controller;
    }

    // override parent Validate methods

    public override void ValidateControlBinding(PageDefFile pageDef, ControlBindingMD cbMD) {
      // A missing binding throws ValidationException naming the metadata ID.
      BindingContainer bc = m_controller.BindingContext.GetBindingContainer(pageDef.PageDef);
      ControlBinding cb = FindControlBinding(bc, cbMD);
      if (cb == null) {
        throw new ValidationException(ExcelValidationResources.ControlBindingNotFoundInPageDefError,
                                      new object[] {cbMD.Id});
      }

      // Unknown control binding types are only valid for top level bindings, e.g., tables and trees. If an unknown type is encountered
      // we attempt to determine the control binding type via the runtime binding object. For child control bindings, e.g. attribute or
      // treenode, bindingType should be specified and valid.
      if (cbMD.BindingType == ControlBindingType.Unknown) {
        // The checks run in this order and the first match wins. The inferred type is written back
        // into cbMD, so later validation of the same metadata treats it as known.
        if (cb is CtrlActionBinding)
          cbMD.BindingType = ControlBindingType.Action;
        else if (cb is CtrlAttrsBinding)
          cbMD.BindingType = ControlBindingType.Attribute;
        else if (cb is CtrlListBinding)
          cbMD.BindingType = ControlBindingType.List; 
        else if (cb is CtrlHierBinding)
          cbMD.BindingType = ControlBindingType.Tree;
        else {
          throw new ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError,
                                        new object[] { cbMD.BindingType.ToString() });
        }
      }
      ValidateControlBinding(cb, cbMD);
    }

    public override void PageDefExists(ValidationContext ctx) { 
      // Nothing to do for runtime validation
    }

    public override void PageDefParamExists(ValidationContext ctx) { 
      // Nothing to do for runtime validation
    }

    public override void ProjectExists(ValidationContext ctx) { 
      // Nothing to do for runtime validation
    }
    

    // Helper methods

    private ControlBinding FindControlBinding(BindingContainer bc, ControlBindingMD cbMD) {
      // TreeNode entries use the parent's ID and TreeNodeAttribute entries the grandparent's, so
      // both resolve to the tree binding; such entries therefore need non-null parents.
      string bindingId = cbMD.Id;

      // nested control bindings are not know to BindingContainer so we need to search at the right level.
      if (cbMD.BindingType == ControlBindingType.TreeNode) {
        bindingId = cbMD.Parent.Id;
      } else if (cbMD.BindingType == ControlBindingType.TreeNodeAttribute) {
        bindingId = cbMD.Parent.Parent.Id;
      }
      return bc.FindControlBinding(bindingId);
    }

    /// <summary>
    /// Only tree node attributes get a further check. Other known kinds pass once the binding has
    /// been found, and any other type throws.
    /// </summary>
    private void ValidateControlBinding(ControlBinding cb, ControlBindingMD cbMD) {
      ControlBindingType type = cbMD.BindingType;
      switch (type) {
        case ControlBindingType.TreeNode: { 
          ValidateTreeNode(cb as CtrlHierBinding, cbMD as TreeNodeMD);
          break;
        }
        case ControlBindingType.TreeNodeAttribute: {
          ValidateTreeNodeAttribute(cb as CtrlHierBinding, cbMD as TreeNodeAttributeMD);
          break;
        }
        case ControlBindingType.Unknown:
        case ControlBindingType.Tree:
        case ControlBindingType.Attribute:
        case ControlBindingType.List:
        case ControlBindingType.Action: {
          break;
        }
        default: {
          throw new ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError, new object[] {cbMD.BindingType.ToString()});
        }
      }
    }

    private void ValidateTreeNode(CtrlHierBinding cbTree, TreeNodeMD treeNodeMD) {
    }

    /// <summary>
    /// Throws when the tree has no attribute definition for the metadata ID, naming both that ID
    /// and the tree.
    /// </summary>
    private void ValidateTreeNodeAttribute(CtrlHierBinding cbTree, TreeNodeAttributeMD treeNodeAttrMD) {
      AttributeDef attrDef = cbTree.GetAttributeDef(treeNodeAttrMD.Id);
      if (attrDef == null) {
        throw new ValidationException(ExcelValidationResources.TreeAttributeNotFoundError,
                                      new object[] { treeNodeAttrMD.Id, cbTree.Id });
      }
     }
  }
}
