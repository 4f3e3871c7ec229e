using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// Defines a button control in a cell on the grid.
    [XmlType(AnonymousType = true), XmlRoot(Namespace = "", IsNullable = false)]
    [SupportsConfigValidation]
    public class Button : CellComponent
    {
        /// An action container of actions to take when the control has been clicked
        [LocalizedCategory("Behavior")][LocalizedDescription("Button.ClickActionSet")][NonNull("Actions")]
        public ActionSet ClickActionSet { get; set; }

        /// Accessor for the property. The text to display in the control's UI.
        [LocalizedCategory("Data")][LocalizedDescription("Button.Label")][NoValidationRules("see LabelExpression")]
        public LabelExpression Label { get; set; }

        /// The lower right corner of the component; only used at design time.
        [LocalizedCategory("Layout")][LocalizedDescription("Button.LowerRightCorner")][SupportsConfigValidation(false), ValidationComment("only used at DT; actual position exposed as cell ref in md sheet row")]
        public CellReference LowerRightCorner { get; set; }
    }
}
