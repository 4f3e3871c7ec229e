/*
 * Checks binding tokens in a worksheet expression against the worksheet's page definition. A
 * validator is built for one token from the owning expression validator, the validation context
 * and the parsed part. Validate first rejects tokens that have no worksheet metadata in context or
 * that sit in a worksheet title. It then stores the page definition and dispatches on the token's
 * syntax to one check. Each check reads the token's particles, builds metadata for a tree, tree
 * node, attribute, list or generic control binding, and hands it to the shared control-binding
 * rule, so every rejection surfaces as a ValidationException.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.validation;

namespace oracle.adf.client.windows.excel.common.expression
{

    // Abstract class providing virtual operations for validation.

    internal abstract class ExpressionPartValidator
    {
        /// <summary>
        /// Owning validator; supplies the enclosing column and whether the token sits in a
        /// worksheet title expression.
        /// </summary>
        protected ExpressionValidator m_exprValidator;
        /// <summary>
        /// The parsed token: its full text, syntax kind, part type and dot-separated particles,
        /// read by index in every check.
        /// </summary>
        protected ExpressionPart m_part;
        /// <summary>
        /// Context the token was found in; its ancestors are searched for table or component
        /// metadata.
        /// </summary>
        protected ValidationContext m_ctx;

        /// <summary>
        /// Throws ValidationException when the token is not valid where it appears and returns
        /// normally otherwise.
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Only stores the three inputs; nothing is checked until Validate runs.
        /// </summary>
        public ExpressionPartValidator(ExpressionValidator exprValidator, ValidationContext ctx, ExpressionPart part)
        {
            m_exprValidator = exprValidator;
            m_ctx = ctx;
            m_part = part;
        }
    }

    /// <summary>
    /// Validates binding tokens; the page definition it resolves against is captured during
    /// Validate.
    /// </summary>
    internal sealed class BindingPartValidator : ExpressionPartValidator
    {
        /// <summary>
        /// Page definition of the worksheet, assigned in Validate before any check runs; every
        /// private check reads it, so they depend on Validate having set it.
        /// </summary>
        PageDefFile m_pdf;

        public BindingPartValidator(ExpressionValidator exprValidator, ValidationContext ctx, ExpressionPart part)
            : base(exprValidator, ctx, part)
        {
        }

        public override void Validate()
        {
            // Binding tokens need worksheet metadata, because the page definition that bindings
            // are resolved against comes from its worksheet.
            WorksheetMetadata wsMd = ExcelCommonValidationRules.GetWorksheetMetadataFromContext(m_ctx);
            if (wsMd == null)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }

            // Binding tokens are refused in worksheet title expressions, with the same context
            // error as a missing worksheet.
            if (m_exprValidator.IsWorksheetTitleExpression)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }

            m_pdf = wsMd.Worksheet.PageDef;

            // Each syntax kind has its own particle layout and check; a syntax not listed here
            // raises NotSupportedException instead of a validation error.
            switch (m_part.Syntax)
            {
                case ExpressionPart.SyntaxType.BindingsDynamicColumn:
                    ValidateDynamicColumn();
                    break;

                case ExpressionPart.SyntaxType.BindingsDynamicColumnHint:
                    ValidateDynamicColumnHint();
                    break;

                case ExpressionPart.SyntaxType.BindingsHint:
                    ValidateHint();
                    break;

                case ExpressionPart.SyntaxType.BindingsLabel:
                    ValidateLabel();
                    break;

                case ExpressionPart.SyntaxType.BindingsListItemCount:
                    ValidateListItemCount();
                    break;

                case ExpressionPart.SyntaxType.BindingsRowValue:
                    ValidateRowValue();
                    break;

                case ExpressionPart.SyntaxType.BindingsTableRowCount:
                    ValidateTableRowCount();
                    break;

                case ExpressionPart.SyntaxType.BindingsValue:
                    ValidateValue();
                    break;

                default:
                    throw new NotSupportedException("unsupported expression syntax: " + m_part.Syntax.ToString());
            }
        }

        /// <summary>
        /// True only when the enclosing column is a DynamicColumnBase whose DynamicColumn flag is
        /// set; a missing or ordinary column gives false.
        /// </summary>
        private bool InDynamicColumn
        {
            get
            {
                DynamicColumnBase dcBase = m_exprValidator.Column as DynamicColumnBase;
                if (dcBase == null || !dcBase.DynamicColumn)
                {
                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// Chooses the metadata to check from which ids are present: a tree id alone checks the
        /// tree binding, tree and node ids check that node, and any attribute id checks the tree
        /// node attribute with whatever node id was given. For example ("EmpTree", null, "Salary")
        /// checks attribute Salary with a null node id. An empty tree id is rejected before any
        /// lookup.
        /// </summary>
        private void ValidateTreeBinding(string treeID, string nodeID, string attrID)
        {
            if (String.IsNullOrEmpty(treeID))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            TreeMD treeMd = new TreeMD(treeID);
            if (String.IsNullOrEmpty(attrID))
            {
                if (String.IsNullOrEmpty(nodeID))
                {
                    ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, treeMd);
                }
                else
                {
                    TreeNodeMD treeNodeMd = treeMd.GetTreeNode(nodeID);
                    ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, treeNodeMd);
                }
            }
            else
            {
                TreeNodeAttributeMD treeNodeAttrMd = treeMd.GetTreeNodeAttribute(nodeID, attrID);
                ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, treeNodeAttrMd);
            }
        }

        /// <summary>
        /// Strips surrounding square brackets: "[DeptNode]" gives "DeptNode" and "[]" gives an
        /// empty string. Null, text shorter than two characters, or text that does not both start
        /// with '[' and end with ']' gives null.
        /// </summary>
        private static string GetTreeNodeIdFromParticle(string particle)
        {
            if (String.IsNullOrEmpty(particle) || particle.Length < 2)
            {
                return null;
            }

            if (particle[0] == '[' && particle[particle.Length - 1] == ']')
            {
                return particle.Substring(1, particle.Length - 2);
            }

            return null;
        }

        /// <summary>
        /// Allowed only inside a dynamic column; the first particle must then name a tree binding
        /// in the page definition.
        /// </summary>
        private void ValidateDynamicColumn()
        {
            if (!InDynamicColumn)
            {
                throw new ValidationException(ExcelValidationResources.DynamicColumnExpressionNotInDynamicColumnError);
            }

            int numParticles = m_part.Particles.Length;
            if (numParticles == 4 ||
                (numParticles == 3 && !m_part.Particles[2].Equals("inputValue", StringComparison.OrdinalIgnoreCase)))
            {
                GetTreeNodeIdFromParticle(m_part.Particles[1]);
            }

            string treeId = m_part.Particles[0];
            ValidateTreeBinding(treeId, null, null);
        }

        /// <summary>
        /// Same placement rule as ValidateDynamicColumn; it reads the third particle, so the part
        /// needs at least three, and validates the tree named by the first.
        /// </summary>
        private void ValidateDynamicColumnHint()
        {
            if (!InDynamicColumn)
            {
                throw new ValidationException(ExcelValidationResources.DynamicColumnExpressionNotInDynamicColumnError);
            }

            if (m_part.Particles[2].Equals("hints", StringComparison.OrdinalIgnoreCase))
            {
                GetTreeNodeIdFromParticle(m_part.Particles[1]);
            }

            string treeId = m_part.Particles[0];
            ValidateTreeBinding(treeId, null, null);
        }

        /// <summary>
        /// A hint token with exactly three particles refers to an attribute or list binding named
        /// by the first; any other count is read as a tree token whose third particle names the
        /// attribute. An empty first or third particle is rejected.
        /// </summary>
        private void ValidateHint()
        {
            string id1 = m_part.Particles[0];
            if (String.IsNullOrEmpty(id1))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            if (m_part.Particles.Length == 3)
            {
                ValidateAttrOrListBinding(id1);
            }
            else
            {
                string id2 = m_part.Particles[2];
                if (String.IsNullOrEmpty(id2))
                {
                    throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
                }

                ValidateTreeBinding(id1, null, id2);
            }
        }

        /// <summary>
        /// Follows ValidateHint with one particle fewer: two particles mean an attribute or list
        /// binding, otherwise the third particle names a tree attribute.
        /// </summary>
        private void ValidateLabel()
        {
            string id1 = m_part.Particles[0];
            if (String.IsNullOrEmpty(id1))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            if (m_part.Particles.Length == 2)
            {
                ValidateAttrOrListBinding(id1);
            }
            else
            {
                string id2 = m_part.Particles[2];
                if (String.IsNullOrEmpty(id2))
                {
                    throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
                }

                ValidateTreeBinding(id1, null, id2);
            }
        }

        /// <summary>
        /// The first particle must name a list binding in the page definition.
        /// </summary>
        private void ValidateListItemCount()
        {
            string listId = m_part.Particles[0];
            if (String.IsNullOrEmpty(listId))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            ListMD listMd = new ListMD(listId);
            ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, listMd);
        }

        /// <summary>
        /// Row values are resolved against the tree of the nearest enclosing table; the attribute
        /// id is the second particle.
        /// </summary>
        private void ValidateRowValue()
        {
            string attrId = m_part.Particles[1];
            if (String.IsNullOrEmpty(attrId))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            // Without a TableMetadataSheetRow ancestor the token is outside a table and is
            // rejected.
            ValidationContext tableCtx = m_ctx.LookupAncestorContext(typeof(TableMetadataSheetRow));
            TableMetadataSheetRow tableMd = tableCtx == null ? null : tableCtx.Value as TableMetadataSheetRow;
            if (tableMd == null)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }

            // Only TableMetadata and ReadOnlyTreeTableMetadata supply a tree id; for other row
            // tables, or when the table or its TreeID is absent, treeId stays null.
            String treeId = null;
            if (tableMd is TableMetadata)
            {
                oracle.adf.client.windows.excel.common.compdef.Table table = (tableMd as TableMetadata).Table;
                if (table != null && table.TreeID != null)
                {
                    treeId = table.TreeID.ID;
                }
            }
            else if (tableMd is ReadOnlyTreeTableMetadata)
            {
                ReadOnlyTreeTable table = (tableMd as ReadOnlyTreeTableMetadata).Table;
                if (table != null && table.TreeID != null)
                {
                    treeId = table.TreeID.ID;
                }
            }

            // The table's tree binding is checked first, and if that fails the method returns
            // without error, so only a tree that passes has its attribute checked. For example a
            // null treeId fails the empty-id test, is caught, and the token is accepted.
            try
            {
                ValidateTreeBinding(treeId, null, null);
            }
            catch (ValidationException)
            {
                return;
            }
            ValidateTreeBinding(treeId, null, attrId);

        }

        private void ValidateTableRowCount()
        {
            string treeId = m_part.Particles[0];

            if (String.IsNullOrEmpty(treeId))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            ValidateTreeBinding(treeId, null, null);
        }

        /// <summary>
        /// With two particles the second selects the binding kind, compared without case:
        /// inputValue requires an attribute binding and selectedValue a list binding, and any other
        /// text raises a general Exception. Other counts accept an attribute or list binding named
        /// by the first particle.
        /// </summary>
        private void ValidateValue()
        {
            string id1 = m_part.Particles[0];
            if (String.IsNullOrEmpty(id1))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
            }

            if (m_part.Particles.Length == 2)
            {
                string rhs = m_part.Particles[1];

                if (rhs.Equals("inputValue", StringComparison.OrdinalIgnoreCase))
                {
                    ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, new AttributeMD(id1));
                    return;
                }

                if (rhs.Equals("selectedValue", StringComparison.OrdinalIgnoreCase))
                {
                    ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, new ListMD(id1));
                    return;
                }

                throw new Exception("unsupported binding part syntax: " + m_part.Value);
            }

            ControlBindingMD cndMd = ValidateAttrOrListBinding(id1);

            // When the context value is a TreeNodeAttributeOrListExpression, only a list binding
            // is accepted here.
            if (m_ctx.Value is TreeNodeAttributeOrListExpression && cndMd.BindingType != ControlBindingType.List)
            {
                throw new ValidationException(ExcelValidationResources.InvalidTreeNodeAttributeOrListExpression);
            }
        }

        /// <summary>
        /// Checks the id against the page definition, then rejects any binding type other than
        /// attribute or list, reporting the token text and the type found. Returns the metadata so
        /// callers can test its type further.
        /// </summary>
        private ControlBindingMD ValidateAttrOrListBinding(string cbID)
        {
            ControlBindingMD cbMd = new ControlBindingMD(cbID);
            ExcelValidationRules.Instance.ValidateControlBinding(m_pdf, cbMd);

            if (cbMd.BindingType != ControlBindingType.Attribute &&
                cbMd.BindingType != ControlBindingType.List)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartBindingTypeError,
                    new object[] { m_part.Value, cbMd.BindingType.ToString() });
            }

            return cbMd;
        }
    }
}
