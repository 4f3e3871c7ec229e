/*
 * Runtime label expression built either from a worksheet, for the user-cached case, or from the
 * controller, for the layout-cached case. In both constructor pairs a null or omitted default
 * becomes the empty string, so the base expression always receives a string default; the evaluated
 * result is read back as a string.
 */
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    /// Represents a runtime label expression
    /// </summary>
    internal sealed class RTLabelExpression : RTExpression
    {
        /// <summary>
        /// Constructor for the user cached expression case
        /// </summary>
        public RTLabelExpression(DIWorksheet diSheet, object owner, LabelExpression expression) : 
            this(diSheet, owner, expression, string.Empty)
        {
        }

        /// <summary>
        /// Constructor for the user cached expression case
        /// </summary>
        public RTLabelExpression(DIWorksheet diSheet, object owner, LabelExpression expression, string defaultValue) :    
            base(diSheet, owner, expression, (defaultValue == null ? string.Empty : defaultValue))
        {
        }

        /// <summary>
        /// Constructor for the layout cached expression case
        /// </summary>
        public RTLabelExpression(ExcelController controller, object owner, LabelExpression expression) : 
            this(controller, owner, expression, string.Empty)
        {
        }

        /// <summary>
        /// Constructor for the layout cached expression case
        /// </summary>
        public RTLabelExpression(ExcelController controller, object owner, LabelExpression expression, string defaultValue) : 
            base(controller, owner, expression, (defaultValue == null ? string.Empty : defaultValue))
        {
        }

        /// <summary>
        /// Returns the evaluated label expression's string value
        /// </summary>
        public string Value
        {
            get
            {
                // The as-cast yields null instead of throwing when the evaluated value is not a
                // string.
                return EvaluatedValue as string;
            }
        }
    }
}
