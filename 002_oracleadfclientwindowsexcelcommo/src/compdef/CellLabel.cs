using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// Defines an immutable label in a cell, with appearance properties.
    [XmlType(AnonymousType = true), XmlRoot(Namespace = "", IsNullable = false)]
    [SupportsConfigValidation]
    public class CellLabel : StyledCellComponent
    {
        /// The text to display in a non-editable cell.
        [LocalizedCategory("Data")][LocalizedDescription("CellLabel.Label")][NoValidationRules("see LabelExpression")]
        public LabelExpression Label { get; set; }
    }
}
