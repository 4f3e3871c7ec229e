/*
 * Plain data classes for cached attribute bindings, annotated parameter objects and a pickable
 * string value, read and written by XmlSerializer with validation driven by their attributes.
 * AnnotatedObject supplies the shared Annotation XML attribute. Its XmlInclude list lets
 * XmlSerializer recognise CachedServerContext, WorksheetParameter and WorkbookParameter when a
 * member is typed as the abstract base; a new subclass needs its own XmlInclude entry, or
 * serializing it through the base type fails. CachedServerContext requires the cached binding but
 * allows the restored one to be empty. Annotation is excluded from validation everywhere it
 * appears, since it has no runtime effect.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.validation.attribute;

namespace oracle.adf.client.windows.excel.common.compdef
{
    /// One cached attribute binding.
    [SupportsConfigValidation]
    public class CachedAttribute
    {
        /// Existing binding in the data model.
        [LocalizedCategory("Data")][LocalizedDescription("CachedAttribute.AttributeID")][NonNull("ID")]
        public AttributeBindingID AttributeID { get; set; }
        
        /// Developer-supplied information; no impact on runtime behavior.
        [XmlAttribute][LocalizedCategory("Design")][LocalizedDescription("Common.Annotation")][SupportsConfigValidation(false)]
        public string Annotation { get; set; }
    }

    /// Base of the objects that carry a developer-supplied annotation.
    [XmlInclude(typeof(CachedServerContext)), XmlInclude(typeof(WorksheetParameter)), XmlInclude(typeof(WorkbookParameter))]
    [SupportsConfigValidation(false), ValidationComment("validation not supported - abstract class")]
    public abstract class AnnotatedObject
    {
        /// Developer-supplied information; no impact on runtime behavior.
        [XmlAttribute][SupportsConfigValidation(false)][LocalizedCategory("Design")][LocalizedDescription("Common.Annotation")]
        public string Annotation { get; set; }
    }

    /// a pair of attribute bindings: one whose value is cached and one into which it is restored
    [SupportsConfigValidation]
    public class CachedServerContext : AnnotatedObject
    {
        /// existing binding in the data model
        [LocalizedCategory("Data")][LocalizedDescription("CachedServerContext.CachedAttributeID")][NonNull("ID")]
        public AttributeBindingID CachedAttributeID { get; set; }

        /// empty is OK
        [LocalizedCategory("Data")][LocalizedDescription("CachedServerContext.RestoredAttributeID")][NoValidationRules("empty is OK")]
        public AttributeBindingID RestoredAttributeID { get; set; }
    }

    /// A cached attribute of a tree node
    [SupportsConfigValidation]
    public class CachedTreeAttribute
    {
        /// The tree node attribute to cache
        [LocalizedCategory("Data")][LocalizedDescription("CachedTreeAttribute.Value")][NonNull("Value")]
        public TreeNodeAttributeExpression Value { get; set; }

        /// Developer-supplied information; no impact on runtime behavior.
        [XmlAttribute][LocalizedCategory("Design")][LocalizedDescription("Common.Annotation")][SupportsConfigValidation(false)]
        public string Annotation { get; set; }
    }

    /// A property whose value can be picked
    [SupportsConfigValidation]
    public class PickableProperty
    {
        /// The XML property name for this property.
        public const string ValuePropertyName = "Value";

        /// <summary>
        /// Has no XmlAttribute, so it is serialized as a child element named Value, matching
        /// ValuePropertyName. It carries no validation attributes of its own. Workbook.Project
        /// seeds it with an empty string, while a PickableProperty built directly starts with a
        /// null Value.
        /// </summary>
        public string Value { get; set; }
    }

    /// A binding string, to be resolved by the ADFm infrastructure, plus any accompanying variable data
    [SupportsConfigValidation, LegalExpression]
    public class ParameterExpression : StringExpression
    {
    }
}
