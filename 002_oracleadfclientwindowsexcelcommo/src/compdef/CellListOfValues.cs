using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// A cell that contains a list of values.
    [XmlType(AnonymousType = true), XmlRoot(Namespace = "", IsNullable = false)]
    [SupportsConfigValidation]
    public class CellListOfValues : StyledCellComponent
    {
        /// See subcomponent.
        [LocalizedCategory("Data")][LocalizedDescription("CellListOfValues.ListOfValues")][NoValidationRules("See subcomponent")]
        public ListOfValues ListOfValues { get; set; }
    }
}
