/*
 * Runtime string expression whose editing and metadata come from a single ADFm binding part. It is
 * writable only when it consists of exactly one such part; SetValue, TableAttributeId and
 * ControlBinding delegate to that part. DataType looks only at the first part.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents a runtime string expression
    /// </summary>
    internal sealed class RTStringExpression : RTExpression
    {
        // constructors ---------------------------------------------------------

        public RTStringExpression(DIWorksheet diSheet, object owner, StringExpression expression) : 
            this(diSheet, owner, expression, string.Empty)
        {
        }

        public RTStringExpression(DIWorksheet diSheet, object owner, StringExpression expression, string defaultValue) :
                    base(diSheet, owner, expression, (defaultValue == null ? string.Empty : defaultValue))
        {
        }

        // properties ---------------------------------------------------------

        public bool ReadOnly
        {
            // An expression with zero or several parts counts as read-only, and so does a single
            // part of any kind other than an ADFm binding part.
            get
            {
                // A string expression in the form of "#{bindings.Server.inputValue}" is considered read-only 
                // if the Server binding is read-only
                if (ExpressionParts.Count != 1)
                    return true;
                oracle.adf.client.windows.excel.common.expression.ExpressionPart part = ExpressionParts[0];
                return (part is RTExpressionPartADFmBinding) ? 
                    (part as RTExpressionPartADFmBinding).ReadOnly : true;
            }
        }

        public bool SetValue(string value, bool onlyIfChanged)
        {
            // Passing the ReadOnly check guarantees exactly one ADFm binding part, so the cast
            // below cannot be null. The result is whatever that part's SetValue returns, with
            // onlyIfChanged passed through.
            if (ReadOnly)
                throw new RTErrors.CannotSetReadOnlyExpressionException();
            // A string expression in the form of "#{bindings.Server.inputValue}" has its value set 
            // if the underlying Server expression is editable
            RTExpressionPartADFmBinding adfmExpressionPart = ExpressionParts[0] as
                            RTExpressionPartADFmBinding;
            return adfmExpressionPart.SetValue(value, onlyIfChanged);
        }

        public string Value
        {
            get
            {
                return EvaluatedValue as string;
            }
        }

        public string DataType
        {
            get
            {
                // Unlike the other properties, this one checks only the first part, so an
                // expression with several parts still reports a data type when its first part is a
                // binding.
                if (ExpressionParts.Count == 0)
                    return null;
                oracle.adf.client.windows.excel.common.expression.ExpressionPart ePart = ExpressionParts[0];
                return (ePart is RTExpressionPartADFmBinding) ? 
                    (ePart as RTExpressionPartADFmBinding).DataType : null;
            }
        }

        public string TableAttributeId
        {
            get
            {
                // Returns null unless the expression is exactly one ADFm binding part.
                if (ExpressionParts.Count != 1)
                    return null;
                RTExpressionPartADFmBinding part = ExpressionParts[0] as RTExpressionPartADFmBinding;
                if (part == null)
                    return null;
                return part.TableAttributeId;
            }
        }

        public ControlBinding ControlBinding
        {
            get
            {
                if (ExpressionParts.Count != 1)
                    return null;
                RTExpressionPartADFmBinding part = ExpressionParts[0] as RTExpressionPartADFmBinding;
                if (part == null)
                    return null;
                return part.ControlBinding;
            }
        }
    }
}
