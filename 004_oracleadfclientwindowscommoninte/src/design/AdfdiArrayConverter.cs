/*
 * Produces the property-grid text for object arrays. A single non-null element shows its own
 * converter's string, and anything else shows a formatted summary of a name and the element count.
 * Other values, other destination types, and arrays of value types (which are not object[]) get
 * ArrayConverter's default result.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.res;

namespace oracle.adf.client.windows.common_internal.design
{
    /// <summary>
    ///     Creates a custom summary string for an array of objects which will
    ///     be displayed in the property browser.
    /// </summary>
    public sealed class AdfdiArrayConverter : ArrayConverter
    {
        /// <inheritdoc/>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                                         object value, Type destinationType)
        {
            // use the default serialization if we don't have an array of objects
            object[] array = value as object[];
            if (array == null || destinationType != typeof (string))
                return base.ConvertTo(context, culture, value, destinationType);

            var size = array.Length;

            // if there's an instance of a type converter for this type, use that to
            // provide the summary
            if (size == 1)
            {
                var item = array[0];
                // A single null element falls through to the count summary, as do empty arrays and
                // arrays with more than one element.
                if (item != null)
                {
                    var converter = TypeDescriptor.GetConverter(item);
                    return converter.ConvertToString(item);
                }
            }

            // otherwise generate a summary string giving the array size.
            // the property name is used for better context, unless this
            // instance is being used to convert a stand-alone array

            string name;
            // Example: a property displayed as Actions holding three items gives the summary
            // resource formatted with Actions and 3; without a property descriptor, the element
            // type's name is used instead.
            if (context != null && context.PropertyDescriptor != null)
            {
                name = context.PropertyDescriptor.DisplayName;
            }
            else
            {
                name = value.GetType().GetElementType().Name;
            }

            return StringHelper.SafeFormat(CommonInternalDesignResources.ArrayPropertySummary,
                                           name, size);
        }

    }
}
