/*
 * Checks a workbook's control-binding metadata against the live binding container of its page
 * definition. When a binding's type is unset, it infers the type from the class of the binding it
 * finds. ExecuteValidation installs this instance as the shared rule set under a global lock, runs
 * the rules on one object, and logs and swallows any exception. It then always clears the shared
 * instance. ValidateControlBinding first resolves the binding, then fills in a missing type, then
 * runs the type-specific checks. The three server-side existence checks do nothing here.
 */
using Logger=oracle.adf.client.windows.common.logging.Logger;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.validation;
using System;
using rescommon = oracle.adf.client.windows.excel.common.res;

namespace oracle.adf.client.windows.excel.runtime
{
    internal sealed class RuntimeValidationRules : ExcelCommonValidationRules
    {
        /// <summary>
        /// Supplies the binding context used for lookups and the workbook name used in logging; it
        /// is set once in the constructor.
        /// </summary>
        private ExcelController m_controller;

        public RuntimeValidationRules(ExcelController controller)
        {
            m_controller = controller;
        }

        /// <summary>
        /// Validate control binding. Check if control binding exists.
        /// </summary>
        public override void ValidateControlBinding(PageDefFile pageDef, ControlBindingMD cbMD)
        {
            // The lookup goes through FindControlBinding, so tree nodes and tree attributes
            // resolve through an ancestor's id rather than their own.
            ControlBinding cb = FindControlBinding(this.m_controller.BindingContext.GetBindingContainer(pageDef.PageDef), cbMD);
            if (cb == null)
            {
                throw new ValidationException(ExcelValidationResources.ControlBindingNotFoundInPageDefError, 
                    new string[] { cbMD.Id });
            }
            else // determine control type
            {
                // Only a NONE type is inferred; a type that is already set is kept. For example, a
                // CtrlListBinding found for NONE metadata becomes LIST_OF_VALUES.
                if (cbMD.BindingType == ControlBindingType.NONE)
                {
                    if (cb is CtrlActionBinding)
                    {
                        cbMD.BindingType = ControlBindingType.ACTION;
                    }
                    else if (cb is CtrlAttrsBinding)
                    {
                        cbMD.BindingType = ControlBindingType.ATTR_LIST;
                    }
                    else if (cb is CtrlListBinding)
                    {
                        cbMD.BindingType = ControlBindingType.LIST_OF_VALUES;
                    }
                    else if (cb is CtrlHierBinding)
                    {
                        // A hierarchical binding is recorded as SINGLE_TABLE, so the tree-specific
                        // checks below do not run for it.
                        cbMD.BindingType = ControlBindingType.SINGLE_TABLE;
                    }
                    else
                    {
                        // Reached for any other binding class while the type is still NONE, so the
                        // message reports NONE.
                        throw new ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError,
                            new string[] { cbMD.BindingType.ToString() });
                    }
                }
            }

            // perform common validation
            ValidateControlBinding(cb, cbMD);
        }

        /// <summary>
        /// Override for disable base server-specific validation. 
        /// </summary>
        public override void PageDefExists(ValidationContext ctx)
        {
        }

        /// <summary>
        /// Override for disable base server-specific validation. 
        /// </summary>
        public override void PageDefParamExists(ValidationContext ctx)
        {
        }

        /// <summary>
        ///  Override for disable base server-specific validation. 
        /// </summary>
        public override void ProjectExists(oracle.adf.client.windows.common_internal.validation.ValidationContext ctx)
        {
        }

        internal void ExecuteValidation(object value, string context)
        {
            // Instance is static shared state, so runs are serialized; otherwise concurrent runs
            // could replace each other's rule set in the middle of validation.
            lock (ExcelValidationRules.Lock)
            {
                try
                {
                    ExcelValidationRules.Instance = this;
                    ValidationObject validateMe = new ValidationObject(value);
                    Logger.CommonLogger.LogVerbose("Executing validation rules for {0}. Workbook: {1}",
                        context, this.m_controller.Workbook.Name);
                    validateMe.ExecuteValidationRules();
                }
                catch (Exception e)
                {
                    // should not throw exceptions from within rules...
                    Logger.CommonLogger.LogVerbose(e, "Unexpected validation exception");
                }
                finally
                {
                    // Cleared in finally so that neither a failing run nor a successful one leaves
                    // this instance installed for later callers.
                    ExcelValidationRules.Instance = null;
                }
            }
        }


        /// <summary>
        /// Find a BC or a CB (according to control type) 
        /// </summary>
        private static ControlBinding FindControlBinding(BindingContainer bc, ControlBindingMD cbMD)
        {
            string id = cbMD.Id;
            // A SINGLE_TREE node is looked up by its parent's id, and a SINGLE_TREE_ATTRIBUTE by
            // its grandparent's id. Each cast throws InvalidCastException if that ancestor is not
            // a ControlBindingMD.
            if (cbMD.BindingType == ControlBindingType.SINGLE_TREE)
            {
                id = ((ControlBindingMD)cbMD.Parent).Id;
            }
            else if (cbMD.BindingType == ControlBindingType.SINGLE_TREE_ATTRIBUTE)
            {
                id = ((ControlBindingMD)cbMD.Parent.Parent).Id;
            }

            return bc.FindControlBinding(id);
        }


        /// <summary>
        /// Validate common control attributes.
        /// </summary>
        private static void ValidateControlBinding(ControlBinding cb, oracle.adf.client.windows.excel.common.validation.ControlBindingMD cbMD)
        {
            // Types that need no further checks fall through; any value outside the listed ones is
            // rejected as unsupported.
            switch (cbMD.BindingType)
            {
                case ControlBindingType.SINGLE_TREE:
                    ValidateTreeNode(cbMD as TreeNodeMD);
                    break;
                case ControlBindingType.SINGLE_TREE_ATTRIBUTE:
                    // cb here is the tree binding found through the grandparent's id, so the
                    // attribute is resolved against the enclosing tree.
                    ValidateTreeNodeAttribute(cb as CtrlHierBinding, cbMD as TreeNodeAttributeMD);
                    break;
                case ControlBindingType.NONE:
                case ControlBindingType.ACTION:
                case ControlBindingType.SINGLE_TABLE:
                case ControlBindingType.ATTR_LIST:
                case ControlBindingType.LIST_OF_VALUES:
                    break;
                default:
                    throw new ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError,
                        new string[] { cbMD.BindingType.ToString() });
            }
        }

        private static void ValidateTreeNode(TreeNodeMD treeNodeMD)
        {
            if(String.IsNullOrEmpty(treeNodeMD.Id))
            {            
            }            
        }

        private static void ValidateTreeNodeAttribute(CtrlHierBinding cbTree, TreeNodeAttributeMD treeNodeAttrMD)
        {
            string treeDef;
            // The out tree definition is not used; only whether the attribute resolves to a
            // definition matters.
            AttributeDef attrDef = cbTree.GetAttributeDef(treeNodeAttrMD.Id, out treeDef);
            if(attrDef == null)
            {
                throw new ValidationException(ExcelValidationResources.TreeAttributeNotFoundError,
                    new string[]{treeNodeAttrMD.Id, cbTree.Id});
            }
        }
    }
}
