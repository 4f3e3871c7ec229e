using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System.Linq;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents a integer data field expression.
    /// </summary>
    internal sealed class RTIntegerExpression : RTExpression
    {
        #region Constructors

        /// <summary>
        /// This method provides an instance of the Integer expression 
        /// from the passed in ExcelController instance,
        /// owner and its IntegerExpression.
        /// </summary>
        /// <param name="runtimeWorksheet"></param>
        /// <param name="owner"></param>
        /// <param name="expr"></param>
        public RTIntegerExpression(RuntimeWorksheet runtimeWorksheet, object owner, IntegerExpression expr) :
            this(runtimeWorksheet, owner, expr, -1)
        {
        }
        /// <summary>
        /// This method provides an instance of the Integer expression
        /// from the passed in ExcelController instance,
        /// owner, its IntegerExpression and a default value
        /// </summary>
        /// <param name="runtimeWorksheet"></param>
        /// <param name="owner"></param>
        /// <param name="expr"></param>
        /// <param name="defaultValue"></param>
        public RTIntegerExpression(RuntimeWorksheet runtimeWorksheet, object owner, IntegerExpression expr, int defaultValue) :
            base(runtimeWorksheet, owner, expr, defaultValue)
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// This instance of the Integer expressions Value property.
        /// </summary>
        public int Value
        {
            get
            {
                return (int)EvaluatedValue;
            }
        }
        #endregion Properties
    }
}
