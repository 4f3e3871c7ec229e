using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// string identifying a binding of tree type
    [SupportsConfigValidation(false), ValidationComment("validation not supported - type never exposed in metadata")]
    public class TreeExpression : BindingExpression
    {
    }
    
    /// string identifying a binding of list type
    [SupportsConfigValidation(false), ValidationComment("validation not supported - type never exposed in metadata")]
    public class ListExpression : BindingExpression
    {
    }

    /// a binding identifier of type table
    public class TableBindingID : BindingID 
    {
    }

    /// string identifying a binding of attribute type
    [SupportsConfigValidation(false), ValidationComment("validation not supported - type never exposed in metadata")]
    public class AttributeExpression : BindingExpression
    {
    }
}
