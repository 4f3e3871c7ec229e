using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System.Linq;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents a label data field expression.
    /// </summary>
    internal sealed class RTLabelExpression : RTExpression
    {
        #region Constructors
        /// <summary>
        /// This method provides an instance of the Label expression 
        /// from the passed in ExcelController instance,
        /// owner and its LabelExpression.
        /// </summary>
        /// <param name="runtimeWorksheet"></param>
        /// <param name="owner"></param>
        /// <param name="expression"></param>
        internal RTLabelExpression(RuntimeWorksheet runtimeWorksheet, object owner, LabelExpression expression)
            : base(runtimeWorksheet, owner, expression, string.Empty)
        {
        }

        internal RTLabelExpression(ExcelController controller, object owner, LabelExpression expression)
            : base(controller, owner, expression, string.Empty)
        { }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// This is the string value of the RTLabelExpression.
        /// </summary>
        public string Value
        {
            get
            {
                return this.EvaluatedValue as string;
            }
        }
        #endregion Properties
    }
}
