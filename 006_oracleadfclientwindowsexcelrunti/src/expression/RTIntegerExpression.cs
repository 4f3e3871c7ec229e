/*
 * Wraps an IntegerExpression for a worksheet and owner. It passes -1 to the base expression as the
 * default value when the caller gives none, and it exposes the evaluated result as an int.
 */
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents a runtime integer expression
    /// </summary>
    internal sealed class RTIntegerExpression : RTExpression
    {
        public RTIntegerExpression(DIWorksheet diSheet, object owner, IntegerExpression expr) : 
            this(diSheet, owner, expr, -1)
        {
        }

        public RTIntegerExpression(DIWorksheet diSheet, object owner, IntegerExpression expr, int defaultValue) : 
            base(diSheet, owner, expr, defaultValue)
        {
        }

        /// <summary>
        /// Returns the evaluated integer expression's value
        /// </summary>
        public int Value
        {
            get
            {
                // Unboxing cast: it succeeds only when EvaluatedValue holds a boxed int, and it
                // throws when that value is null or of any other type.
                return (int)EvaluatedValue;
            }
        }
    }
}
