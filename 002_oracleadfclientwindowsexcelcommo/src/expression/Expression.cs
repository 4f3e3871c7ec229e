/*
 * Holds one metadata expression value and turns it into a result. The constructor marks values
 * starting with '=' as Excel formulas and splits the text into literal runs and #{...} tokens. A
 * value made of exactly one token also gets flags for dynamic column and errors expressions.
 * EvaluatedValue joins the parts, asking the derived class to evaluate each token and doubling
 * quotes for formulas, then evaluates a formula through Excel. It converts the text to the default
 * value's type, falling back to that default on failure or empty text. Context names set by
 * callers only feed warning messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.expression
{
    /// <summary>
    /// Expression class used to represent metadata XML expressions values.
    ///
    /// At design-time the following content is valid for the source XML expression attribute value:
    ///
    /// a) Multiple string literal particles and expression tokens.
    ///
    /// b) Excel formulas that may contain literal strings and expression tokens.
    /// Where a literal string appears embedded in an Excel formula the string must be delimitted by a
    /// double quote, if the literal string contains a double quote then that double quote must be represented
    /// by two (2) consecutive double quotes.
    /// FOR EXAMPLE
    /// an exopression token was intended to yield 15"00:23"
    /// the Excel forumala would be written as follows
    /// ="15" & Tokens.Value(...) & """00:23"""
    /// This applies ONLY in the case of an excel formula that also includes an expression token.
    ///
    /// Note that at design-time we cannot verify b above becuase the expression evaluates to a valid
    /// Excel formula only after the expression tokens are evaluated.  Therefore any errors in
    /// formula design-time content that are not resolved by runtime evaluation will cause an error
    /// to be logged at runtime.  Intended behavior in this case is that the literal string for the
    /// token will be used in the formula before evaluation.
    ///
    /// c) Expression tokens are specified by embedding the token between #{ }
    /// e.g. #{binding.employeeName.inputValue}
    ///
    /// </summary>
    public abstract class Expression
    {
        /// <summary>
        /// Returned whenever evaluation fails or yields empty text; its runtime type selects
        /// conversion to string, int or bool.
        /// </summary>
        private object m_defaultValue;
        /// <summary>
        /// Source metadata; its Value is the raw text, and a null here makes Value null.
        /// </summary>
        private ExpressionBase m_expression;
        /// <summary>
        /// Parts in source order; filled only by ParseExpression, so it stays empty after the
        /// parameterless constructor.
        /// </summary>
        private List<ExpressionPart> m_parts = new List<ExpressionPart>();

        // Set after ParseExpression.  Indicates if value is not an expression.
        private bool m_isLiteral;

        // Set in the constructor.  Indicates if value is an excel formula.
        private bool m_isExcelFormula;

        /// <summary>
        /// Set only when the whole value is a single dynamic column token.
        /// </summary>
        private bool m_isDynamicColumnExpression = false;
        /// <summary>
        /// Same single-token rule, for the worksheet errors and table errors syntaxes.
        /// </summary>
        private bool m_isWorksheetErrorsExpression = false;
        private bool m_isTableErrorsExpression = false;

        // Preset before evaluation to control context info formatted into an error message.
        private string m_componentId;
        private string m_columnName;
        private string m_propertyName;
        private string m_worksheetName;


        /// <summary>
        /// Constructor protected used only by derived classes.
        /// </summary>
        protected Expression()
        {
        }

        /// <summary>
        /// Constructor protected used only by derived classes.
        /// This constructor is provided for backward compatibility with code using typed deserializers.
        /// </summary>
        protected Expression(ExpressionBase expression, object defaultValue)
        {
            // The metadata must be stored before parsing, since ParseExpression reads Value from
            // it.
            m_expression = expression;

            // Only a leading '=' marks a formula: "=A1 & #{binding.X.inputValue}" is a formula,
            // while "A1=#{binding.X.inputValue}" is plain text with one token.
            if (m_expression != null && !String.IsNullOrEmpty(m_expression.Value) && m_expression.Value[0] == '=')
            {
                m_isExcelFormula = true;
            }

            m_defaultValue = defaultValue;

            ParseExpression();
        }

        protected ExpressionBase Metadata
        {
            get { return m_expression; }
        }

        /// <summary>
        /// Evaluate a single expression part.
        /// Derived classes implement this to perform evaluation of expression parts contained within this expression.
        /// </summary>
        protected abstract bool EvaluateExpressionPart(ExpressionPart part, out object retVal);

        /// <summary>
        /// Evaluate an excel formula.
        /// Derived classes MAY implement this to perform evaluation of excel formulas contained within an expression.
        /// </summary>
        protected virtual bool EvaluateExcelFormula(string formula, out string retVal)
        {
            object val;
            // A range result is replaced by its Value2. A string is returned as is, any other
            // value through ToString, and null stays null. Returns false with a null result when
            // Excel cannot evaluate the formula.
            if (ExcelApplication.Instance.TryEvaluateFormula(formula, out val))
            {
                if (val != null && val is ExcelRange)
                {
                    val = (val as ExcelRange).Value2;
                }

                if (val is string)
                {
                    retVal = (string)val;
                }
                else
                {
                    retVal = val == null ? null : val.ToString();
                }

                return true;
            }

            retVal = null;
            return false;
        }

        /// <summary>
        /// Get the expression parts which make up the entire expression
        /// The parts consist of expressions such as
        ///      #{binding.<cbId>.<value>} - where value may be value, selectedValue, inputValue
        ///      #{component.<compId>.<value>} - where value may be calendarValue
        ///
        ///   and literal parts which are just a literal string value
        /// </summary>
        public List<ExpressionPart> ExpressionParts
        {
            get
            {
                return m_parts;
            }
        }

        /// <summary>
        /// Parse the expression into one or more parts.
        /// Each part consists of :
        /// 1) Literal String Part
        /// e.g. if the entire expression is
        /// "17000"
        /// There will be a single part which just has a string value = "17000"
        ///
        /// 2) Special Expression part which is bounded by #{ and }
        /// As an example:
        /// value = "#{binding.Amount.value}"
        ///
        /// The value type allowed for the attribute(property) is NOT checked.  Some expression values are
        /// really only applicable on a particular property type.  If the expression does not evaluate to
        /// the type required for the property then there will either be an error thrown at run time or the column
        /// binding (or other expression holder) will not function/appear as designed.
        /// </summary>
        private void ParseExpression()
        {
            // Empty or missing text counts as literal and yields no parts.
            string value = Value;
            if (String.IsNullOrEmpty(value))
            {
                m_isLiteral = true; // this is somewhat debatable
                return;
            }

            int start = 0;
            int exprPartStart, exprPartEnd;
            m_isLiteral = true;

            // Scans left to right: each "#{" is paired with the next "}", the text before it
            // becomes a literal part, and the token, braces included, becomes its own part. For
            // "Total #{binding.Amount.value} USD" the parts are "Total ",
            // "#{binding.Amount.value}" and " USD". An opening "#{" with no closing brace stops
            // the scan, and the rest is kept as one trailing part.
            while ((exprPartStart = value.IndexOf("#{", start)) != -1)
            {
                // The first '}' after the opener ends the token, so a token cannot contain '}'.
                exprPartEnd = value.IndexOf("}", exprPartStart + "#{".Length);

                if (-1 == exprPartEnd)
                {
                    break;
                }

                // pickup the literal part
                // of the expression, if there is any
                if (exprPartStart > start)
                {
                    m_parts.Add(new ExpressionPart(this, value.Substring(start, exprPartStart - start)));
                }

                // Moves past the closing brace so the substring keeps it and the next scan starts
                // after it.
                exprPartEnd += "}".Length;
                string exprPart = value.Substring(exprPartStart, exprPartEnd - exprPartStart);
                m_parts.Add(new ExpressionPart(this, exprPart));

                // One complete token is enough to make the whole value non-literal.
                m_isLiteral = false;

                start = exprPartEnd;
            }

            // Get what is left of the expression
            if (start < value.Length)
            {
                m_parts.Add(new ExpressionPart(this, value.Substring(start)));
            }

            // verify result - if there is exactly 1 expression 
            if (m_parts.Count == 1)
            {
                ExpressionPart part = m_parts[0];
                if (part.Syntax == ExpressionPart.SyntaxType.BindingsDynamicColumn)
                {
                    m_isDynamicColumnExpression = true;
                }
                else if (part.Syntax == ExpressionPart.SyntaxType.WorksheetErrors)
                {
                    m_isWorksheetErrorsExpression = true;
                }
                else if (part.Syntax == ExpressionPart.SyntaxType.ComponentTableErrors)
                {
                    m_isTableErrorsExpression = true;
                }
            }
        }

        private object DefaultValue
        {
            get { return m_defaultValue; }
        }

        /// <summary>
        /// True when no complete token was found, including empty text; false after the
        /// parameterless constructor, which never parses.
        /// </summary>
        public bool IsLiteralExpression
        {
            get { return m_isLiteral; }
        }

        public bool IsDynamicColumnExpression
        {
            get { return m_isDynamicColumnExpression; }
        }

        /// <summary>
        /// Reads the properties from the first part; the three DynamicColumn properties below
        /// return null when it gives none.
        /// </summary>
        public DynamicColumnProperties GetDynamicColumnProperties()
        {
            return ExpressionParts[0].GetDynamicColumnProperties();
        }

        public string DynamicColumnTableId
        {
            get
            {
                DynamicColumnProperties dynamicColProps = GetDynamicColumnProperties();
                if (dynamicColProps != null)
                {
                    return dynamicColProps.tableId;
                }

                return null;
            }
        }

        public string DynamicColumnPrefix
        {
            get
            {
                DynamicColumnProperties dynamicColProps = GetDynamicColumnProperties();
                if (dynamicColProps != null)
                {
                    return dynamicColProps.prefix;
                }

                return null;
            }
        }

        public string DynamicColumnTreeNodeId
        {
            get
            {
                DynamicColumnProperties dynamicColProps = GetDynamicColumnProperties();
                if (dynamicColProps != null)
                {
                    return dynamicColProps.nodeId;
                }

                return null;
            }
        }

        /// <summary>
        /// Context names return an empty string when unset, which GetExpressionContextInfo treats
        /// as absent.
        /// </summary>
        public string WorksheetName
        {
            get
            {
                if (m_worksheetName != null)
                {
                    return m_worksheetName;
                }

                return string.Empty;
            }
            set
            {
                m_worksheetName = value;
            }
        }

        public string ComponentId
        {
            get
            {
                if (m_componentId != null)
                {
                    return m_componentId;
                }
                return string.Empty;
            }
            set
            {
                m_componentId = value;
            }
        }

        public string ColumnName
        {
            get
            {
                if (m_columnName != null)
                {
                    return m_columnName;
                }
                return string.Empty;
            }
            set
            {
                m_columnName = value;
            }
        }

        public string PropertyName
        {
            get
            {
                if (m_propertyName != null)
                {
                    return m_propertyName;
                }
                return string.Empty;
            }
            set
            {
                m_propertyName = value;
            }
        }


        /// <summary>
        /// Get the raw expression value.  This is the expression as it appears in the metadata file.
        /// </summary>
        public string Value
        {
            get
            {
                if (m_expression != null)
                {
                    return m_expression.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Indicates whether the expression is an excel formula.
        /// </summary>
        public bool IsExcelFormula
        {
            get { return m_isExcelFormula; }
        }

        public bool IsWorksheetErrorsExpression
        {
            get { return m_isWorksheetErrorsExpression; }
        }

        public bool IsTableErrorsExpression
        {
            get { return m_isTableErrorsExpression; }
        }

        /// <summary>
        /// For a single table errors token this is the first particle of that token; otherwise
        /// null.
        /// </summary>
        public string ErrorsExpressionTableId
        {
            get
            {
                if (IsTableErrorsExpression)
                {
                    return m_parts[0].Particles[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Indicate the actual value of the expression evaluates to.
        /// An attempt to evaluate the expression is made.  If the expression cannot be
        /// properly evaluated then the default value passed in the constructor is returned.
        ///
        /// The evaluation proccess here relies on
        /// ExpressionParts that were created for each expression part and supported handshake methods
        /// on this class that each derived base class must implement.
        ///
        /// The following logic details the evaluation proccess.
        ///
        /// o) If the expression contained NO special expression parts, then the return value is the
        ///    expression string as a const.
        ///    Expressions wrapped in #{} are evaluated against the Expression Evaluator.
        ///
        /// o) If the expression contained >1 expression parts, then each part is evaluated as follows:
        ///    Determine the part type and if >1 literal string and/or >1 expression tokens exist the these
        ///    are concatenated to form the return.
        /// </summary>
        protected object EvaluatedValue
        {
            get
            {
                // Parts are joined first; for a formula, the joined text with tokens already
                // replaced is what Excel evaluates.
                string strRetVal = EvaluatedParts;

                if (m_isExcelFormula)
                {
                    string formula = strRetVal;

                    // A formula Excel cannot evaluate logs a warning with the raw value and
                    // context, then gives the default.
                    if (!EvaluateExcelFormula(formula, out strRetVal))
                    {
                        if (Logger.CommonLogger.IsWarning)
                        {
                            string warningMsg = ExcelCommonErrors.WarningInvalidFormula.GetMessage(new object[] { Value, GetExpressionContextInfo(), strRetVal });
                            Logger.CommonLogger.LogWarning(warningMsg);
                        }

                        return DefaultValue;
                    }
                }

                // Empty text, whether from the literal, the formula result or the joined parts,
                // gives the default.
                if (String.IsNullOrEmpty(strRetVal))
                {
                    return DefaultValue;
                }

                // Conversion follows the default's runtime type. A string default returns the
                // text. An int default parses it, so "42" gives 42 and "4.2" gives the default. A
                // bool default accepts "true" or "false" in any case. Any other default type
                // always returns the default.
                if (DefaultValue.GetType() == typeof(string))
                {
                    return strRetVal;
                }
                else if (DefaultValue.GetType() == typeof(Int32))
                {
                    int val;
                    if (Int32.TryParse(strRetVal, out val))
                    {
                        return val;
                    }

                    Logger.CommonLogger.LogVerbose("Unable to convert to int. Returning default value.");
                    return DefaultValue;
                }
                else if (DefaultValue.GetType() == typeof(Boolean))
                {
                    Boolean val;
                    if (Boolean.TryParse(strRetVal, out val))
                    {
                        return val;
                    }

                    Logger.CommonLogger.LogVerbose("Unable to convert to bool. Returning default value.");
                    return DefaultValue;
                }

                Logger.CommonLogger.LogVerbose("Unexpected type. Returning default value.");

                return DefaultValue;
            }
        }

        /// <summary>
        /// Joins the parts into one string, asking the derived class to evaluate each token and
        /// falling back to its raw text when evaluation fails.
        /// </summary>
        private string EvaluatedParts
        {
            get
            {
                // A literal value is returned unchanged, so a formula with no tokens goes to Excel
                // exactly as written.
                if (m_isLiteral)
                {
                    return Value;
                }

                StringBuilder bldr = new StringBuilder();

                foreach (ExpressionPart part in ExpressionParts)
                {
                    // Literal parts are appended as they are, in both formulas and plain text.
                    if (part.Type == ExpressionPart.PartType.Literal)
                    {
                        bldr.Append(part.Value);
                    }
                    else if (part.Type == ExpressionPart.PartType.Unknown)
                    {
                        // if the literal has no known expression prefix then keep the literal.
                        if (m_isExcelFormula)
                        {
                            // In a formula its double quotes are doubled, matching the rule for
                            // text inside a formula string constant.
                            bldr.Append(ExcelDoubleQuoteString(part.Value));
                        }
                        else
                        {
                            bldr.Append(part.Value);
                        }
                    }
                    else
                    {
                        object evaluatedPart;
                        if (EvaluateExpressionPart(part, out evaluatedPart))
                        {
                            // A string result placed in a formula has its quotes doubled so it can
                            // sit inside a design-time string constant; other values are appended
                            // through their string form, and null appends nothing.
                            if (m_isExcelFormula && evaluatedPart != null && evaluatedPart.GetType() == typeof(string))
                            {
                                bldr.Append(ExcelDoubleQuoteString(evaluatedPart as string));
                            }
                            else
                            {
                                bldr.Append(evaluatedPart);
                            }
                        }
                        else if (m_isExcelFormula)
                        {
                            // Literal double quotes in inline expression should be converted into formula string constants.
                            bldr.Append(ExcelDoubleQuoteString(part.Value));
                            // The warning carries the raw value, the context names and whatever
                            // the evaluator returned.
                            if (Logger.CommonLogger.IsWarning)
                            {
                                string warningMsg = ExcelCommonErrors.WarningInvalidFormula.GetMessage(new object[] { Value, GetExpressionContextInfo(), evaluatedPart });
                                Logger.CommonLogger.LogWarning(warningMsg);
                            }
                        }
                        else
                        {
                            // Outside a formula a failed token keeps its original #{...} text in
                            // the result, and a warning is logged when enabled.
                            bldr.Append(part.Value);
                            if (Logger.CommonLogger.IsWarning)
                            {
                                string warningMsg = ExcelCommonErrors.WarningInvalidExpression.GetMessage(new object[] { Value, GetExpressionContextInfo(), evaluatedPart });
                                Logger.CommonLogger.LogWarning(warningMsg);
                            }
                        }
                    }
                }

                return bldr.ToString();
            }
        }

        /// <summary>
        /// Lists the set names in the fixed order component, property, column, worksheet, separated
        /// by ", ". For example, with only PropertyName and WorksheetName set it gives the property
        /// entry, a comma, then the worksheet entry. Empty when nothing is set.
        /// </summary>
        private string GetExpressionContextInfo()
        {
            StringBuilder strBld = new StringBuilder();

            if (ComponentId != String.Empty)
            {
                strBld.Append(StringHelper.SafeFormat(ExcelCommonResources.ComponentId, ComponentId));
            }

            if (PropertyName != String.Empty)
            {
                if (strBld.Length > 0)
                {
                    strBld.Append(", ");
                }

                strBld.Append(StringHelper.SafeFormat(ExcelCommonResources.PropertyName, PropertyName));
            }

            if (ColumnName != String.Empty)
            {
                if (strBld.Length > 0)
                {
                    strBld.Append(", ");
                }

                strBld.Append(StringHelper.SafeFormat(ExcelCommonResources.ColumnName, ColumnName));
            }

            if (WorksheetName != String.Empty)
            {
                if (strBld.Length > 0)
                {
                    strBld.Append(", ");
                }

                strBld.Append(StringHelper.SafeFormat(ExcelCommonResources.WorksheetName, WorksheetName));
            }

            return strBld.ToString();
        }

        /// <summary>
        /// Doubles every double quote without adding surrounding quotes. Tracing 15"00:23: the
        /// first quote is at index 2, so 15 and the quote are appended followed by one more quote,
        /// start moves to 3, no further quote is found, and 00:23 completes 15""00:23. Null or
        /// empty gives an empty string, and text without quotes is returned unchanged.
        /// </summary>
        protected static string ExcelDoubleQuoteString(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            int idx = value.IndexOf('"');
            if (idx == -1)
            {
                return value; // no double quotes in the input string to process.
            }

            StringBuilder sb = new StringBuilder();
            int start = 0;

            do
            {
                sb.Append(value.Substring(start, idx - start + 1));
                sb.Append('"');
                start = idx + 1;
                idx = value.IndexOf('"', start);
            }
            while (idx != -1);

            sb.Append(value.Substring(start));

            return sb.ToString();
        }
    }
}
