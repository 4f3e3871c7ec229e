/*
 * Checks a workbook designer's project, page definition, parameter and control binding settings
 * against the page definitions the designer loads, throwing ValidationException when a referenced
 * item is missing. Every check gets its page definition through GetPageDef, which remembers the
 * last id and result so repeated checks on one worksheet share a single lookup.
 * ValidateControlBinding finds the binding by its type, replaces an Unknown type with the kind
 * actually found, and then runs the per-type checks. When the page definition or workspace is
 * itself invalid, checks return or skip instead of failing.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.rules;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.pagedef;

namespace oracle.adf.client.windows.excel.designtime {
    internal sealed class DesignerValidationRules : ExcelCommonValidationRules {
        private WorkbookDesigner m_designer;

        /// <summary>
        /// Holds the result for m_mruPageDefId only; a lookup with any other id replaces both
        /// fields.
        /// </summary>
        private PageDef m_mruPageDef; // MRU - cache to speed up multiple identical validation calls
        private string m_mruPageDefId;

        internal DesignerValidationRules(WorkbookDesigner designer) {
            m_designer = designer;
        }

        private PageDef GetPageDef(PageDefFile pdf) {
            // A null file and an empty id both map to the placeholder, so they share one cache
            // entry, though the designer still receives the original pdf.
            string id = (pdf == null || String.IsNullOrEmpty(pdf.PageDef)) ? "[no page definition selected]" : pdf.PageDef;
            // On the first call m_mruPageDefId is null, so Equals is false and the page definition
            // is loaded.
            if (id.Equals(m_mruPageDefId)) return m_mruPageDef;
            m_mruPageDefId = id;
            m_mruPageDef = m_designer.GetPageDef(pdf);
            return m_mruPageDef;
        }

        /// <summary>
        /// Tree nodes and node attributes have no entry of their own and resolve to the tree
        /// binding of their parent or grandparent, so those Parent links must be set.
        /// </summary>
        private PageDefBinding FindBinding(PageDef pageDef, ControlBindingMD cbMD) {
            switch (cbMD.BindingType) {
                case ControlBindingType.Action: return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingAction));
                case ControlBindingType.Attribute: return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingAttributeValues));
                case ControlBindingType.List: return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingList));
                case ControlBindingType.Tree: return pageDef.FindBinding(cbMD.Id, typeof(PageDefBindingTree));
                case ControlBindingType.TreeNode: return pageDef.FindBinding(cbMD.Parent.Id, typeof(PageDefBindingTree));
                case ControlBindingType.TreeNodeAttribute: return pageDef.FindBinding(cbMD.Parent.Parent.Id, typeof(PageDefBindingTree));
                case ControlBindingType.Unknown: return pageDef.FindBinding(cbMD.Id, null);
                // Returning null makes ValidateControlBinding report the binding as not found.
                default: Logger.CommonLogger.LogVerbose("Unsupported control binding type: " + cbMD.BindingType); return null;
            }
        }

        /// <summary>
        /// Only tree nodes and node attributes get extra checks; the cast to PageDefBindingTree
        /// holds because FindBinding searched for that type for them.
        /// </summary>
        private void ValidatePageDefBinding(PageDefBinding pdBinding, ControlBindingMD cbMD) {
            switch (cbMD.BindingType) {
                case ControlBindingType.Action: break;
                case ControlBindingType.Attribute: break;
                case ControlBindingType.List: break;
                case ControlBindingType.Tree: break;
                case ControlBindingType.TreeNode: ((PageDefBindingTree)pdBinding).ValidateTreeNode(cbMD as TreeNodeMD); break;
                case ControlBindingType.TreeNodeAttribute: ((PageDefBindingTree)pdBinding).ValidateTreeNodeAttributeMD(cbMD as TreeNodeAttributeMD); break;
                case ControlBindingType.Unknown: break;
                default: throw new ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError, cbMD.BindingType.ToString());
            }
        }

        public override void ValidateControlBinding(PageDefFile pdf, ControlBindingMD cbMD) {
            PageDef pageDef = GetPageDef(pdf);
            // An invalid page definition skips this check, leaving the error to PageDefExists.
            if (!pageDef.IsValid) throw new SkipValidationException(); // PageDef validation is performed independently

            PageDefBinding binding = FindBinding(pageDef, cbMD);
            if (binding == null) throw new ValidationException(ExcelValidationResources.ControlBindingNotFoundInPageDefError, cbMD.Id);

            // The metadata is changed in place: an Unknown binding found as a
            // PageDefBindingList becomes List, and ValidatePageDefBinding then passes it
            // unchanged.
            if (cbMD.BindingType == ControlBindingType.Unknown) {
                if (binding is PageDefBindingAction) { cbMD.BindingType = ControlBindingType.Action; } else if (binding is PageDefBindingAttributeValues) { cbMD.BindingType = ControlBindingType.Attribute; } else if (binding is PageDefBindingList) { cbMD.BindingType = ControlBindingType.List; } else if (binding is PageDefBindingTree) { cbMD.BindingType = ControlBindingType.Tree; } else { throw new ValidationException(ExcelValidationResources.UnsupportedControlBindingTypeError, cbMD.BindingType.ToString()); }
            }

            ValidatePageDefBinding(binding, cbMD);
        }

        public override void PageDefParamExists(ValidationContext ctx) {
            // Runs only on the Name property of a PageDefinitionParameter; any other context
            // passes at once.
            if (!"Name".Equals(ctx.PropertyName) || ctx.ParentContext == null || !(ctx.ParentContext.Value is PageDefinitionParameter)) return;
            // The non-null check comes before pdName is used for Equals below.
            GlobalRules.ValidateNonNull(ctx);
            string pdName = ctx.Value as string;
            WorksheetMetadata wsMD = GetWorksheetMetadataFromContext(ctx);
            PageDef pageDef = GetPageDef(wsMD.Worksheet.PageDef);
            if (!pageDef.IsValid) return; // PageDef validation is performed independently
            // Ids are compared with an exact, case-sensitive string match.
            foreach (var actParam in pageDef.Parameters) {
                if (pdName.Equals(actParam.Id)) return;
            }
            throw new ValidationException(ExcelValidationResources.ParameterNotFoundError, pdName);
        }

        public override void PageDefExists(ValidationContext ctx) { // only validates if a value is present
            PageDefFile pdf = ctx.Value as PageDefFile;
            PageDef act = GetPageDef(pdf);
            if (act.IsValid) return;
            // Empty and placeholder ids mean nothing was selected, so they pass.
            if (pdf == null || String.IsNullOrEmpty(pdf.PageDef) || "[no page definition selected]".Equals(pdf.PageDef)) return;
            // A missing page definition is reported only when the project is valid; otherwise
            // ProjectExists reports the project instead.
            if (m_designer.JdevProject.IsValid) throw new ValidationException(ExcelValidationResources.PageDefNotFoundError, pdf.PageDef);
        }

        public override void ProjectExists(ValidationContext ctx) {
            PickableProperty pickable = ctx.Value as PickableProperty;
            // A value that is not a PickableProperty, including null, passes.
            if (pickable == null) return;
            JdevWorkspace ws = m_designer.JdevWorkspace;
            if (!ws.IsValid) return; // Unable to validate as workspace not found
            GlobalRules.ValidateNonNull(ctx, "Value");
            JdevProject prj = m_designer.JdevProject;
            // With a valid workspace, the selected project must also be valid, and the error names
            // the picked value.
            if (!prj.IsValid) throw new ValidationException(ExcelValidationResources.ProjectNotFoundError, pickable.Value);
        }

    }
}
