/*
 * Validates component tokens in worksheet expressions. A token either names a component by its
 * first particle, looked up among the worksheet's components, or refers to the component whose
 * metadata encloses the context. Validate resolves that component first and then dispatches on the
 * token's syntax to a check that the component is of a kind the token supports. Every rejection is
 * a ValidationException carrying the token text, except an unknown syntax, which raises
 * NotSupportedException.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata;

namespace oracle.adf.client.windows.excel.common.expression
{
    /// <summary>
    /// Validates named-component and enclosing-component tokens; it keeps no state beyond the base
    /// fields, passing the resolved component to each check instead.
    /// </summary>
    internal sealed class ComponentPartValidator : ExpressionPartValidator
    {
        public ComponentPartValidator(ExpressionValidator exprValidator, ValidationContext ctx, ExpressionPart part)
            : base(exprValidator, ctx, part)
        {
        }

        public override void Validate()
        {
            WorksheetComponentMetadata wsCompMd = null;

            // A named component needs worksheet metadata, is refused in worksheet title
            // expressions, and must exist on the worksheet; an unknown id is reported by name.
            if (m_part.Type == ExpressionPart.PartType.Component)
            {
                WorksheetMetadata wsMd = ExcelCommonValidationRules.GetWorksheetMetadataFromContext(m_ctx);
                if (wsMd == null)
                {
                    throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
                }
                if (m_exprValidator.IsWorksheetTitleExpression)
                {
                    throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
                }
                
                // In the named form the first particle is always the component id, which shifts
                // every later particle by one.
                string compId = m_part.Particles[0];
                wsCompMd = wsMd.FindComponent(compId);
                if (wsCompMd == null)
                {
                    throw new ValidationException(
                        ExcelValidationResources.ComponentNotFoundInWorksheetError, new object[] { compId });
                }
            }
            else
            {
                // Any other part type uses the nearest WorksheetComponentMetadata ancestor of the
                // context; none means the token is outside a component.
                ValidationContext compCtx = m_ctx.LookupAncestorContext(typeof(WorksheetComponentMetadata));
                wsCompMd = compCtx == null ? null : compCtx.Value as WorksheetComponentMetadata;
                if (wsCompMd == null)
                {
                    throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
                }
            }

            switch (m_part.Syntax)
            {
                case ExpressionPart.SyntaxType.ComponentDegColumnReadOnly:
                    ValidateDegColumnReadOnly(wsCompMd);
                    break;

                case ExpressionPart.SyntaxType.ComponentDegCurrentRowMode:
                    ValidateDegCurrentRowMode(wsCompMd);
                    break;

                case ExpressionPart.SyntaxType.ComponentReadOnly:
                    ValidateReadOnly(wsCompMd);
                    break;

                case ExpressionPart.SyntaxType.ComponentTableCurrentRowIndex:
                    ValidateTableCurrentRowIndex(wsCompMd);
                    break;

                case ExpressionPart.SyntaxType.ComponentTableErrors:
                    ValidateTableErrors(wsCompMd);
                    break;

                case ExpressionPart.SyntaxType.ComponentTableRowCount:
                    ValidateTableRowCount(wsCompMd);
                    break;

                default:
                    throw new NotSupportedException("unsupported expression syntax: " + m_part.Syntax);
            }
        }

        /// <summary>
        /// Column read-only tokens apply only to tables. For a named component the column name is
        /// the second particle, after the component id; for the enclosing component it is the
        /// first. The named column must exist in the table, or the error lists the column name and
        /// table id.
        /// </summary>
        private void ValidateDegColumnReadOnly(WorksheetComponentMetadata compMd)
        {
            TableMetadata tableMd = compMd as TableMetadata;
            if (tableMd == null)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }

            string columnName = null;
            if (m_part.Type == ExpressionPart.PartType.ThisComponent)
            {
                if (m_part.Particles.Length == 1) // ReadOnly
                {
                    // this is supported only in table components
                    oracle.adf.client.windows.excel.common.compdef.Column column = m_exprValidator.Column;
                    if (column == null)
                    {
                        throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
                    }

                    // The single-particle form refers to the current column itself, so no column
                    // lookup by name is needed.
                    return;
                }

                columnName = m_part.Particles[0];
            }
            else
            {
                columnName = m_part.Particles[1];
            }

            ColumnMetadata columnMd = tableMd.FindColumn(columnName);
            if (columnMd == null)
            {
                throw new ValidationException(
                    ExcelValidationResources.ColumnNotFoundInTableError, new object[] { columnName, tableMd.Id });
            }
        }

        /// <summary>
        /// Current row mode is accepted only for TableMetadata components; no particle is read.
        /// </summary>
        private void ValidateDegCurrentRowMode(WorksheetComponentMetadata compMd)
        {
            TableMetadata tableMd = compMd as TableMetadata;
            if (tableMd == null)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }
        }

        /// <summary>
        /// Read-only state may be asked only of a named component, and only of an input text cell,
        /// a table or a list cell; any other kind is an invalid part.
        /// </summary>
        private void ValidateReadOnly(WorksheetComponentMetadata compMd)
        {
            if (m_part.Type == ExpressionPart.PartType.ThisComponent)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }

            if (compMd is CellInputTextMetadata || compMd is TableMetadata || compMd is CellListMetadata)
            {
                return;
            }

            throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError, new object[] { m_part.Value });
        }

        /// <summary>
        /// Accepted only when the component is a TableMetadataSheetRow; no particle is read.
        /// </summary>
        private void ValidateTableCurrentRowIndex(WorksheetComponentMetadata compMd)
        {
            TableMetadataSheetRow tableMd = compMd as TableMetadataSheetRow;
            if (tableMd == null)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }
        }

        /// <summary>
        /// Table error tokens likewise need a TableMetadataSheetRow component.
        /// </summary>
        private void ValidateTableErrors(WorksheetComponentMetadata compMd)
        {
              TableMetadataSheetRow tableMd = compMd as TableMetadataSheetRow;
              if (tableMd == null)
              {
                  throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
              }
        }

        /// <summary>
        /// Row counts need a TableMetadataSheetRow component too, checked the same way as the row
        /// index.
        /// </summary>
        private void ValidateTableRowCount(WorksheetComponentMetadata compMd)
        {
            TableMetadataSheetRow tableMd = compMd as TableMetadataSheetRow;
            if (tableMd == null)
            {
                throw new ValidationException(ExcelValidationResources.IllegalExpressionPartContextError, new object[] { m_part.Value });
            }
        }
    }
}
