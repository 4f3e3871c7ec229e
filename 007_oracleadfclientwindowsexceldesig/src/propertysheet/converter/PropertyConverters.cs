/*
 * Type converters that PropertySheetUtils attaches to component-definition types, so the property
 * grid shows each value as one line of text and lets the author expand it into its parts. The
 * summaries follow the same order as the cached-attribute converters: a non-empty annotation
 * first, then an identifying value, then the type name. Values that are edited by typing (binding
 * IDs, page definition parameters, dialog pages, window sizes) are also read back from text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using oracle.adf.client.windows.excel.common.compdef;
using Action = oracle.adf.client.windows.excel.common.compdef.Action;

namespace oracle.adf.client.windows.excel.designtime.propertysheet.converter
{
  /// <summary>
  /// Shows the object's Annotation when it has a non-empty one, else its type name.
  /// </summary>
  internal sealed class ExpandableAnnotatedConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType != typeof(string))
      {
        return base.ConvertTo(context, culture, value, destinationType);
      }
      if (value == null)
      {
        return string.Empty;
      }
      string annotation = GetAnnotation(value);
      return string.IsNullOrEmpty(annotation) ? value.GetType().Name : annotation;
    }

    /// <summary>
    /// Reads a property named Annotation through TypeDescriptor, so any type that declares one
    /// qualifies; null when the type has none.
    /// </summary>
    internal static string GetAnnotation(object value)
    {
      PropertyDescriptor descriptor = ConverterHelper.GetPropertyDescriptor(value.GetType(), "Annotation");
      return descriptor == null ? null : descriptor.GetValue(value) as string;
    }
  }

  /// <summary>
  /// For option groups: the row shows no text of its own and only expands into its members.
  /// </summary>
  internal sealed class ExpandableBlankConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        return string.Empty;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }

  /// <summary>
  /// A subcomponent (InputText, OutputText, ListOfValues, column, ...) shows the name of its
  /// concrete type, since choosing that type is what the subcomponent editor does.
  /// </summary>
  internal sealed class ExpandableSubcomponentConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        return value == null ? string.Empty : value.GetType().Name;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }

  /// <summary>
  /// An action shows its annotation, else what it runs: the ADFm action binding, the component
  /// and method, or the worksheet method; any other action shows its type name.
  /// </summary>
  internal sealed class ActionConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType != typeof(string))
      {
        return base.ConvertTo(context, culture, value, destinationType);
      }
      Action action = value as Action;
      if (action == null)
      {
        return string.Empty;
      }
      if (!string.IsNullOrEmpty(action.Annotation))
      {
        return action.Annotation;
      }
      string text = null;
      if (action is ADFmAction)
      {
        ActionBindingID id = ((ADFmAction)action).ActionID;
        text = id == null ? null : id.ID;
      }
      else if (action is ComponentAction)
      {
        ComponentAction componentAction = (ComponentAction)action;
        if (!string.IsNullOrEmpty(componentAction.ComponentID))
        {
          text = componentAction.ComponentID + "." + componentAction.Method;
        }
      }
      else if (action is WorksheetMethod)
      {
        text = ((WorksheetMethod)action).Method.ToString();
      }
      return string.IsNullOrEmpty(text) ? action.GetType().Name : text;
    }
  }

  /// <summary>
  /// Shows the chosen page; typed text becomes a new DialogPage with that page.
  /// </summary>
  internal sealed class DialogPageConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        DialogPage page = value as DialogPage;
        return (page == null || page.Page == null) ? string.Empty : page.Page;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string)
      {
        return new DialogPage { Page = (string)value };
      }
      return base.ConvertFrom(context, culture, value);
    }
  }

  /// <summary>
  /// A binding ID shows as its ID; typed text becomes a new instance of TargetType carrying that
  /// ID, and empty text clears the ID.
  /// </summary>
  internal abstract class BindingIDConverter : StringConverter
  {
    protected abstract Type TargetType { get; }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string) && (value == null || value is BindingID))
      {
        BindingID id = value as BindingID;
        return (id == null || id.ID == null) ? string.Empty : id.ID;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string)
      {
        BindingID id = (BindingID)Activator.CreateInstance(TargetType);
        string text = ((string)value).Trim();
        id.ID = text.Length == 0 ? null : text;
        return id;
      }
      return base.ConvertFrom(context, culture, value);
    }
  }

  internal sealed class ActionBindingIDConverter : BindingIDConverter
  {
    protected override Type TargetType { get { return typeof(ActionBindingID); } }
  }

  internal sealed class AttributeBindingIDConverter : BindingIDConverter
  {
    protected override Type TargetType { get { return typeof(AttributeBindingID); } }
  }

  internal sealed class ListBindingIDConverter : BindingIDConverter
  {
    protected override Type TargetType { get { return typeof(ListBindingID); } }
  }

  internal sealed class TreeBindingIDConverter : BindingIDConverter
  {
    protected override Type TargetType { get { return typeof(TreeBindingID); } }
  }

  /// <summary>
  /// Shows the parameter name; typed text becomes a new parameter of that name.
  /// </summary>
  internal sealed class PageDefinitionParameterConverter : StringConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string) && (value == null || value is PageDefinitionParameter))
      {
        PageDefinitionParameter parameter = value as PageDefinitionParameter;
        return (parameter == null || parameter.Name == null) ? string.Empty : parameter.Name;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string)
      {
        return new PageDefinitionParameter { Name = (string)value };
      }
      return base.ConvertFrom(context, culture, value);
    }
  }

  /// <summary>
  /// A cell position shows as its absolute reference, for example $B$7, and expands into its
  /// Row and Column; an unset position shows nothing.
  /// </summary>
  internal sealed class PositionConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        CellReference cell = value as CellReference;
        if (cell == null || (string.IsNullOrEmpty(cell.Row) && string.IsNullOrEmpty(cell.Column)))
        {
          return string.Empty;
        }
        return cell.ToString();
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }

  /// <summary>
  /// Shows the page definition usage ID; the file is chosen through PageDefFileEditor only.
  /// </summary>
  internal sealed class PageDefFileConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        PageDefFile file = value as PageDefFile;
        return (file == null || file.PageDef == null) ? string.Empty : file.PageDef;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }

  /// <summary>
  /// A name/value pair shows as "name = value" from the two expressions' texts.
  /// </summary>
  internal sealed class ExpandableNameValueConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        NameValuePair pair = value as NameValuePair;
        if (pair == null)
        {
          return string.Empty;
        }
        string name = pair.Name == null ? null : pair.Name.Value;
        string text = pair.Value == null ? null : pair.Value.Value;
        if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(text))
        {
          return string.Empty;
        }
        return string.Format("{0} = {1}", name, text);
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }

  /// <summary>
  /// A window size shows as "width, height" and is read back from the same form, like the
  /// grid's own Size converter.
  /// </summary>
  internal sealed class WindowSizeConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                     Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        WindowSize size = value as WindowSize;
        if (size == null)
        {
          return string.Empty;
        }
        string separator = (culture ?? CultureInfo.CurrentCulture).TextInfo.ListSeparator;
        return size.Width.ToString(culture) + separator + " " + size.Height.ToString(culture);
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    /// <summary>
    /// Text that is not two whole numbers throws, so the grid reports it and keeps the old value.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      string text = value as string;
      if (text == null)
      {
        return base.ConvertFrom(context, culture, value);
      }
      culture = culture ?? CultureInfo.CurrentCulture;
      string[] parts = text.Split(new string[] { culture.TextInfo.ListSeparator }, StringSplitOptions.None);
      if (parts.Length != 2)
      {
        throw new ArgumentException(text, "value");
      }
      return new WindowSize
      {
        Width = int.Parse(parts[0].Trim(), NumberStyles.Integer, culture),
        Height = int.Parse(parts[1].Trim(), NumberStyles.Integer, culture)
      };
    }
  }
}
