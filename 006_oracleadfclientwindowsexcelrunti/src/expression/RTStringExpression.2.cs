using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System;
using System.Linq;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents a string data field expression.
    /// </summary>
    internal sealed class RTStringExpression : RTExpression
    {

        #region Constructors
        /// <summary>
        /// This method provides an instance of the String expression 
        /// from the passed in ExcelController instance,
        /// owner and its StringExpression.
        /// </summary>
        /// <param name="runtimeWorksheet"></param>
        /// <param name="owner"></param>
        /// <param name="expression"></param>
        public RTStringExpression(RuntimeWorksheet runtimeWorksheet, object owner, StringExpression expression) :
            this(runtimeWorksheet, owner, expression, string.Empty)
        {
        }
        /// <summary>
        /// This method provides an instance of a String expression from the passed in
        /// ExcelController instance, an owner, 
        /// a StringExpression which is the expression part that defines
        /// the normal expression held int the DI sheet,
        /// and the default string value if it is needed.
        /// </summary>
        /// <param name="runtimeWorksheet"></param>
        /// <param name="owner"></param>
        /// <param name="expression"></param>
        /// <param name="defaultValue"></param>
        public RTStringExpression(RuntimeWorksheet runtimeWorksheet, object owner, StringExpression expression, string defaultValue) :
            base(runtimeWorksheet, owner, expression, defaultValue == null ? string.Empty : defaultValue)
        {
        }

        public RTStringExpression(ExcelController controller, object owner, StringExpression expression)
            : base(controller, owner, expression, string.Empty)
        { }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// This value provides if this expression is read only.
        /// It does this by checking that there is only one expression
        /// part and then checks the expression part to see if it is a 
        /// ADF Binding expression part.
        /// After the ADFBinding expression is found it is then checks to see if the
        /// expression part is read only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (ExpressionParts.Count != 1)
                {
                    return true;
                }
                ExpressionPart part = ExpressionParts[0];
                return !(part is RTExpressionPartADFmBinding) || (part as RTExpressionPartADFmBinding).ReadOnly;
            }
        }

        /// <summary>
        /// This method sets the value to the expression part
        /// that is a RTExpressionPartADFmBinding.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="onlyIfChanged"></param>
        /// <param name="isErrorValue"></param>
        /// <returns></returns>
        public bool SetValue(string value, bool onlyIfChanged, bool isErrorValue)
        {
            if (ReadOnly)
            {
                throw new RTErrors.CannotSetReadOnlyExpressionException();
            }
            return (ExpressionParts[0] as RTExpressionPartADFmBinding).SetValue(value, onlyIfChanged, isErrorValue);
        }
        /// <summary>
        /// Get the value of this expression.
        /// </summary>
        public string Value
        {
            get
            {
                return EvaluatedValue as string;
            }
        }
        /// <summary>
        /// Provides the ADF DataType for the expression
        /// from the attribute def of the expessionPart.
        /// </summary>
        public string DataType
        {
            get
            {
                if (ExpressionParts.Count == 0)
                {
                    return null;
                }
                ExpressionPart part = ExpressionParts[0];
                if (part is RTExpressionPartADFmBinding)
                {
                    return (part as RTExpressionPartADFmBinding).DataType;
                }
                return null;
            }
        }
        /// <summary>
        /// Provides the AttributeDef for the expression
        /// from the expessionPart.
        /// </summary>
        internal datamanager.AttributeDef AttributeDef
        {
            get
            {
                if (ExpressionParts.Count != 1)
                {
                    return null;
                }
                ExpressionPart part = ExpressionParts[0];
                if (part is RTExpressionPartADFmBinding)
                {
                    return (part as RTExpressionPartADFmBinding).GetAttributeDef();
                }
                return null;
            }
        }
        /// <summary>
        /// Provides the tables Id for the expression that
        /// is used for tables.
        /// </summary>
        public string TableAttributeId
        {
            get
            {
                if (ExpressionParts.Count != 1)
                {
                    return null;
                }
                RTExpressionPartADFmBinding rtExpressionPart = ExpressionParts[0] as RTExpressionPartADFmBinding;
                if (rtExpressionPart != null)
                {
                    return rtExpressionPart.TreeAttributeId;
                }
                return null;
            }
        }
        /// <summary>
        /// Provides the control binding that this expression references from the
        /// ADF BindingContainer based on the expressionsID.
        /// </summary>
        public datamanager.ControlBinding ControlBinding
        {
            get
            {
                if (ExpressionParts.Count != 1)
                {
                    return null;
                }
                RTExpressionPartADFmBinding expressionPart = ExpressionParts[0] as RTExpressionPartADFmBinding;
                if (expressionPart == null)
                {
                    return null;
                }
                return expressionPart.ControlBinding;
            }
        }

        /// <summary>
        /// Provides whether or not this expression
        /// is a nested expression, typically found
        /// in Text, such as ${attrs.key} etc
        /// </summary>
        internal bool IsNested { get; set; }
        #endregion Properties
    }
}
