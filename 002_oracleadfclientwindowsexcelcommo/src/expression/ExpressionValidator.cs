/*
 * Checks one expression from a component definition against its declared metadata type, without
 * evaluating it. The validator wraps the expression held in a ValidationContext.
 * ValidateExpression first checks either the literal value or each expression part, then
 * dispatches on the Metadata type to exactly one type-specific check. Component and binding parts
 * are passed on to ComponentPartValidator and BindingPartValidator, which receive this validator
 * and the same context. Problems surface as ValidationException, except a SkipValidationException
 * from a part, which is swallowed so the remaining parts still get checked.
 */
using System;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata;

namespace oracle.adf.client.windows.excel.common.expression
{
    sealed class ExpressionValidator : Expression
    {
        private ValidationContext m_ctx;

        /// <summary>
        /// The `as` cast hands the base a null expression when the context value is not an
        /// ExpressionBase.
        /// </summary>
        public ExpressionValidator(ValidationContext ctx)
            : base(ctx.Value as ExpressionBase, null)
        {
            // Kept so later checks can walk up to the parent Worksheet or an ancestor Column, and
            // so the part validators see the same context.
            m_ctx = ctx;
        }

        /// <summary>
        /// Searches up the context chain for the nearest Column and returns null when the
        /// expression does not sit inside one.
        /// </summary>
        public Column Column
        {
            get
            {
                ValidationContext colCtx = m_ctx.LookupAncestorContext(typeof(Column));
                if (colCtx == null)
                {
                    return null;
                }

                return colCtx.Value as Column;
            }
        }

        /// <summary>
        /// True only when the direct parent context is a Worksheet and the property being validated
        /// is named "Title".
        /// </summary>
        public bool IsWorksheetTitleExpression
        {
            get
            {
                // only expression allowed in the Wroksheet title, like:
                // <Worksheet TableName="form1/aTable" Title="=resource1.Title"/>
                return (m_ctx.ParentContext.ObjectType == typeof(Worksheet)
                    && m_ctx.PropertyName.Equals("Title"));
            }
        }

        /// <summary>
        /// A null Metadata returns without any error. Otherwise the syntax checks run before the
        /// type check. Type tests run in a fixed order, the first match returns, and an
        /// unrecognised metadata type throws NotSupportedException.
        /// </summary>
        public void ValidateExpression()
        {
            // basic sanity checks
            if (Metadata == null)
            {
                // may be null if we failed to parse the string
                return;
            }

            if (IsLiteralExpression)
            {
                // literals only have value, no expression parts
                // app should have already evaluated excel formulas before calling us
                if (IsExcelFormula && Value.Length == 1) // "=" char
                {
                    // A formula consisting of "=" alone has no body and is rejected. For example
                    // "=A1" has length 3 and passes this check.
                    throw new ValidationException(ExcelValidationResources.InvalidExcelFormulaExpressionError);
                }
            }
            else
            {
                // validate expression part syntax and metadata semantics
                // if validation fails for any part, throw an error
                foreach (ExpressionPart part in ExpressionParts)
                {
                    // Parts are checked in order. A ValidationException stops the loop and
                    // propagates, while a SkipValidationException is caught and the next part is
                    // still checked.
                    try
                    {
                        ValidateExpressionPart(part);
                    }
                    catch (SkipValidationException)
                    {
                        // already logged
                    }
                }
            }

            if (Metadata is BooleanExpression)
            {
                ValidateBooleanExpression();
                return;
            }

            if (Metadata is IntegerExpression)
            {
                ValidateIntegerExpression();
                return;
            }

            if (Metadata is ParameterExpression)
            {
                ValidateParameterExpression();
                return;
            }

            if (Metadata is LabelExpression)
            {
                ValidateLabelExpression();
                return;
            }

            if (Metadata is StyleExpression)
            {
                ValidateStyleExpression();
                return;
            }

            if (Metadata is TreeNodeAttributeOrListExpression)
            {
                ValidateTreeNodeAttributeOrListExpression();
                return;
            }

            if (Metadata is StringExpression)
            {
                ValidateStringExpression();
                return;
            }

            throw new NotSupportedException(
                "unsupported expression type: " + Metadata.GetType().Name);
        }

        /// <summary>
        /// Reports success with a null result, so Excel formulas are never interpreted during
        /// validation.
        /// </summary>
        protected override bool EvaluateExcelFormula(string formula, out string retVal)
        {
            retVal = null;
            return true; // pretend it works - do not try to interpret Excel functions
        }

        /// <summary>
        /// Every part "evaluates" to null with success. Part semantics are checked by
        /// ValidateExpressionPart instead.
        /// </summary>
        protected override bool EvaluateExpressionPart(ExpressionPart part, out object retVal)
        {
            retVal = null;
            return true;
        }

        /// <summary>
        /// An Unknown part type is always rejected. An Unknown syntax is tolerated only for Literal
        /// and Resource parts, and the switch then passes those with no further check.
        /// </summary>
        private void ValidateExpressionPart(ExpressionPart part)
        {
            // enforce rules on expression part type and sytnax
            if (part.Type == ExpressionPart.PartType.Unknown)
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError,
                    part.Value);
            }
            if ((part.Syntax == ExpressionPart.SyntaxType.Unknown)
                && (part.Type != ExpressionPart.PartType.Literal)
                && (part.Type != ExpressionPart.PartType.Resource))
            {
                throw new ValidationException(ExcelValidationResources.InvalidExpressionPartError,
                    part.Value);
            }

            switch (part.Type)
            {
                case ExpressionPart.PartType.Workbook:
                case ExpressionPart.PartType.Literal:
                case ExpressionPart.PartType.Resource:
                    // all ok - no validation
                    break;
                case ExpressionPart.PartType.Worksheet:
                    // A worksheet reference needs worksheet metadata reachable from the context,
                    // otherwise it is an illegal context.
                    WorksheetMetadata wsm = ExcelCommonValidationRules.GetWorksheetMetadataFromContext(m_ctx);
                    if (wsm == null)
                    {
                        throw new ValidationException(
                            ExcelValidationResources.IllegalExpressionPartContextError,
                            part.Value);
                    }

                    // only expression allowed in the Wroksheet title, like:
                    // <Worksheet TableName="form1/aTable" Title="=resource1.Title"/>
                    if (IsWorksheetTitleExpression)
                    {
                        throw new ValidationException(
                            ExcelValidationResources.IllegalExpressionPartContextError,
                            part.Value);
                    }
                    break;
                case ExpressionPart.PartType.Component:
                case ExpressionPart.PartType.ThisComponent:
                    // Component and ThisComponent parts share one validator type, and a fresh
                    // instance is built for each part.
                    ComponentPartValidator pcv = new ComponentPartValidator(this, m_ctx, part);
                    pcv.Validate();
                    break;
                case ExpressionPart.PartType.ControlBinding:
                    BindingPartValidator pbv = new BindingPartValidator(this, m_ctx, part);
                    pbv.Validate();
                    break;
                // A part type without a case here fails loudly instead of passing unchecked.
                default:
                    throw new NotSupportedException(
                        "unsupported expression part type: " + part.Type);
            }
        }

        /// <summary>
        /// Null or empty values and Excel formulas are accepted as they are. Expressions built from
        /// parts are not type-checked here, so only plain literals must parse.
        /// </summary>
        private void ValidateBooleanExpression()
        {
            // NOTE: to parse the expression further than just syntax, we may need to
            // provide app evaluation info - and we don't want to do that per-expression

            if (String.IsNullOrEmpty(Value))
            {
                return;
            }

            if (IsExcelFormula)
            {
                // pretend it works - do not try to interpret Excel functions
                return;
            }

            if (IsLiteralExpression)
            {
                bool retVal;
                // Boolean.TryParse ignores case, so "true" and "False" pass, while "yes" or "1"
                // fail.
                if (Boolean.TryParse(Value, out retVal))
                {
                    return;
                }

                throw new ValidationException(
                    ExcelValidationResources.ExpressionTypeParseError,
                    "Boolean");
            }
        }

        /// <summary>
        /// Same shape as the Boolean check, but literals must fit in Int32.
        /// </summary>
        private void ValidateIntegerExpression()
        {
            // NOTE: to parse the expression further than just syntax, we may need to
            // provide app evaluation info - and we don't want to do that per-expression

            if (String.IsNullOrEmpty(Value))
            {
                return;
            }

            if (IsExcelFormula)
            {
                // pretend it works - do not try to interpret Excel functions
                return;
            }

            if (IsLiteralExpression)
            {
                int iret;
                // For example "42" and "-7" pass, while "4.5" and "3000000000" (overflow) fail.
                if (Int32.TryParse(Value, out iret))
                {
                    return;
                }

                throw new ValidationException(
                    ExcelValidationResources.ExpressionTypeParseError,
                    "Integer");
            }
        }

        private void ValidateStringExpression()
        {
            // nothing to do
        }

        private void ValidateLabelExpression()
        {
            // nothing to do
        }

        /// <summary>
        /// The loop body always returns or throws on its first pass, so only the first part decides
        /// the outcome.
        /// </summary>
        private void ValidateParameterExpression()
        {
            // NOTE: to parse the expression further than just syntax, we may need to
            // provide app evaluation info - and we don't want to do that per-expression

            if (String.IsNullOrEmpty(Value))
            {
                return;
            }

            foreach (ExpressionPart part in ExpressionParts)
            {
                // A literal first part is accepted.
                if (part.Type == ExpressionPart.PartType.Literal)
                {
                    return;
                }

                // A workbook part is accepted only when it uses the WorkbookParameter syntax.
                // Other workbook syntaxes fall through to the error.
                if (part.Type == ExpressionPart.PartType.Workbook
                    && part.Syntax == ExpressionPart.SyntaxType.WorkbookParameter)
                {
                    return;
                }

                // The message arguments are the part's type, its text and the name
                // "ParameterExpression".
                throw new ValidationException(
                    ExcelValidationResources.InvalidExpressionPartTypeError,
                    part.Type,
                    part.Value,
                    typeof(ParameterExpression).Name);
            }
        }

        /// <summary>
        /// Every path returns normally, so a style expression never fails at this stage.
        /// </summary>
        private void ValidateStyleExpression()
        {
            // NOTE: to parse the expression further than just syntax, we may need to
            // provide app evaluation info - and we don't want to do that per-expression

            if (String.IsNullOrEmpty(Value))
            {
                return;
            }

            if (IsExcelFormula)
            {
                // pretend it works - do not try to interpret Excel functions
                return;
            }
        }

        /// <summary>
        /// The expression must be a single ControlBinding part using BindingsValue or
        /// BindingsRowValue syntax.
        /// </summary>
        private void ValidateTreeNodeAttributeOrListExpression()
        {
            if (String.IsNullOrEmpty(this.Value))
            {
                return;
            }

            // tree node attributes and list values only support single-part expressions that are
            // bindings references
            if (this.ExpressionParts.Count != 1)
            {
                // Concatenations such as several parts joined together are not allowed here.
                throw new ValidationException(ExcelValidationResources.InvalidTreeNodeAttributeOrListExpression);
            }

            ExpressionPart part = this.ExpressionParts[0];
            if (part.Type != ExpressionPart.PartType.ControlBinding)
            {
                throw new ValidationException(ExcelValidationResources.InvalidTreeNodeAttributeOrListExpression);
            }

            // Any other binding syntax is rejected even though the part is a binding.
            if ((part.Syntax != ExpressionPart.SyntaxType.BindingsRowValue)
                && (part.Syntax != ExpressionPart.SyntaxType.BindingsValue))
            {
                throw new ValidationException(ExcelValidationResources.InvalidTreeNodeAttributeOrListExpression);
            }
        }
    }
}
