/*
 * Type converters that control how component-definition values appear as text in a property grid.
 * Each ConvertTo picks a display string by falling back in order: a non-empty annotation first,
 * then an identifying ID or value, then the runtime type name. A value of the wrong type yields an
 * empty string. PickablePropertyConverter also accepts plain strings back, wrapping them in a new
 * PickableProperty so that text typed into the grid becomes a value again. ConverterHelper looks
 * up the converter attached to a named property of a type through TypeDescriptor and returns null
 * when the type has no such property.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// Type converter for PickableProperty.
    /// </summary>
    internal sealed class PickablePropertyConverter : StringConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            // Only string output for a PickableProperty is handled here; every other value and
            // target pair falls through to StringConverter.
            if (destinationType == typeof (string) && value is PickableProperty)
            {
                var pickableValue = value as PickableProperty;
                // An empty or null Value is shown as an empty string, so the grid never receives
                // null.
                if (pickableValue == null || String.IsNullOrEmpty(pickableValue.Value))
                {
                    return String.Empty;
                }
                else
                {
                    return pickableValue.Value;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepting PickableProperty as a source lets ConvertFrom pass an existing value
            // straight through unchanged.
            if (sourceType == typeof (string) || sourceType == typeof (PickableProperty))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is PickableProperty)
            {
                return value;
            }
            if (value is string)
            {
                // Typed text becomes a fresh PickableProperty with only Value set; for example,
                // typing "Dept" yields an object whose Value is "Dept".
                return new PickableProperty { Value = value as string };
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Type converter for CachedAttribute.
    /// </summary>
    internal sealed class CachedAttributeConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// As an ExpandableObjectConverter it lets the grid expand the attribute into its
        /// sub-properties, while this override supplies only the one-line summary shown when
        /// collapsed.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            if (destinationType == typeof (string))
            {
                if (value is CachedAttribute)
                {
                    var attrObj = value as CachedAttribute;
                    // Summary order: a non-empty Annotation wins, then the attribute ID, then the
                    // type name. For example, an attribute with no annotation and ID "EmpName"
                    // shows "EmpName", and one with neither shows "CachedAttribute".
                    if (!String.IsNullOrEmpty(attrObj.Annotation))
                    {
                        return attrObj.Annotation;
                    }
                    if (attrObj.AttributeID != null && !string.IsNullOrEmpty(attrObj.AttributeID.ID))
                    {
                        return attrObj.AttributeID.ID;
                    }
                    return attrObj.GetType().Name;
                }
                // For string output, any value that is not a CachedAttribute, including null,
                // shows as an empty string instead of reaching the base converter.
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Type converter for CachedServerContext.
    /// </summary>
    internal sealed class CachedServerContextConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            if (destinationType == typeof (string))
            {
                if (value is CachedServerContext)
                {
                    var csCtx = value as CachedServerContext;
                    if (!String.IsNullOrEmpty(csCtx.Annotation))
                    {
                        return csCtx.Annotation;
                    }
                    // Uses the same fallback as CachedAttributeConverter, but the identifying text
                    // comes from CachedAttributeID.
                    if (csCtx.CachedAttributeID != null && !String.IsNullOrEmpty(csCtx.CachedAttributeID.ID))
                    {
                        return csCtx.CachedAttributeID.ID;
                    }
                    return csCtx.GetType().Name;
                }
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Type converter for CachedTreeAttribute.
    /// </summary>
    internal sealed class CachedTreeAttributeConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                         Type destinationType)
        {
            if (destinationType == typeof (string))
            {
                if (value is CachedTreeAttribute)
                {
                    var attrObj = value as CachedTreeAttribute;
                    if (!String.IsNullOrEmpty(attrObj.Annotation))
                    {
                        return attrObj.Annotation;
                    }
                    // For tree attributes the second choice is the text of the nested Value object
                    // rather than an ID.
                    if (attrObj.Value != null && !String.IsNullOrEmpty(attrObj.Value.Value))
                    {
                        return attrObj.Value.Value;
                    }
                    return attrObj.GetType().Name;
                }
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    internal static class ConverterHelper
    {
        /// <summary>
        /// Returns the converter from the property's descriptor, which reflects any TypeConverter
        /// attribute on that property, or null when the type has no property by that name.
        /// </summary>
        internal static TypeConverter GetConverter(Type type, String propertyName)
        {
            PropertyDescriptor descriptor = GetPropertyDescriptor(type, propertyName);
            if (descriptor == null)
            {
                return null;
            }
            return descriptor.Converter;
        }

        internal static PropertyDescriptor GetPropertyDescriptor(Type type, String propertyName)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(type);
            // Find is called with ignoreCase false, so the property name must match exactly,
            // including case.
            return properties == null ? null : properties.Find(propertyName, false);
        }
    }
}
