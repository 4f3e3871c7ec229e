using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.common_internal.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    ///  Encapsulate the declarative data of a design-time object for configuring a column for the worksheet
    [SupportsConfigValidation]
    public class ModelDrivenColumnComponent : Subcomponent
    {
        /// Event-driven container of actions to take when the cell is double-clicked in the UI
        [LocalizedCategory("Behavior")][LocalizedDescription("DoubleClickActionSet")][NoValidationRules("empty actions list is OK")]
        public ActionSet DoubleClickActionSet { get; set; }

        /// An expression or the name of an attribute binding in the active presentation model.
        [LocalizedCategory("Data")][LocalizedDescription("InputText.Value")][NonNull("Value", ValidationSeverity.Error)]
        public StringExpression Value { get; set; }

        /// An expression whose result indicates whether the column should be read-only
        [LocalizedCategory("Behavior")][LocalizedDescription("ReadOnly")][NonNull("Value", ValidationSeverity.Error)]
        public BooleanExpression ReadOnly { get; set; }
    }
}
