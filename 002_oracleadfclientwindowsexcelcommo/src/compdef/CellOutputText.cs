using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// A cell that displays output text.
    [XmlType(AnonymousType = true), XmlRoot(Namespace = "", IsNullable = false)]
    [SupportsConfigValidation]
    public class CellOutputText : StyledCellComponent
    {
        /// Subcomponent; see type description
        [LocalizedCategory("Data")][LocalizedDescription("CellOutputText.OutputText")][NoValidationRules("See subcomponent")]
        public OutputText OutputText { get; set; }
    }
}
