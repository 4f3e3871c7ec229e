using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// A page definition parameter
    [SupportsConfigValidation]
    public class PageDefinitionParameter
    {
        /// The XML property name for this property.
        public const string NamePropertyName = "Name";

        /// The name of the page definition parameter.
        [LocalizedDescription("PageDefParameter.Name")][XmlAttribute][PageDefParamExists]
        public string Name { get; set; }
    }
    
    /// A page definition parameter and the value to pass into it for a worksheet.
    [SupportsConfigValidation]
    public class WorksheetParameter : AnnotatedObject
    {
        /// Value of the parameter; may be an expression.
        [LocalizedCategory("Data")][LocalizedDescription("WorksheetParameter.Value")]
        public ParameterExpression Value { get; set; }

        /// The page definition parameter into which to place the value.
        [LocalizedCategory("Data")][LocalizedDescription("WorksheetParameter.Parameter")][NonNull]
        public PageDefinitionParameter Parameter { get; set; }
    }

    /// a parameter of the workbook whose name is legal in an expression
    [SupportsConfigValidation]
    public class WorkbookParameter : AnnotatedObject
    {
        /// parameter whose Name is legal for this workbook
        [LocalizedCategory("Data")][LocalizedDescription("WorkbookParameter.Parameter")]
        [LegalExpressionIdentifier]
        public string Parameter { get; set; }
    }
}
