/*
 * Shows an ActionSet as text by passing its Actions value to the converter declared on that
 * property, so the text matches what the grid shows for the action list itself. The constructor
 * looks up the Actions descriptor once, keeps its converter, and wraps the descriptor in a minimal
 * context. That context answers only PropertyDescriptor, and every other member throws, so the
 * Actions converter may use nothing but the descriptor.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.propertysheet.converter
{
  sealed class ActionSetConverter : ExpandableObjectConverter
  {
    private class PropertyDescriptorOnlyContext: ITypeDescriptorContext
    {
      private PropertyDescriptor m_propertyDescriptor;
      internal PropertyDescriptorOnlyContext(PropertyDescriptor propertyDescriptor)
      {
        m_propertyDescriptor = propertyDescriptor;
      }

      public IContainer Container
      {
        get { throw new NotImplementedException(); }
      }

      public object Instance
      {
        get { throw new NotImplementedException(); }
      }

      public void OnComponentChanged()
      {
        throw new NotImplementedException();
      }

      public bool OnComponentChanging()
      {
        throw new NotImplementedException();
      }

      public PropertyDescriptor PropertyDescriptor
      {
        get { return m_propertyDescriptor; }
      }

      public object GetService(Type serviceType)
      {
        throw new NotImplementedException();
      }
    }
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      var actions = value as ActionSet;
      // Values that are not an ActionSet, and conversions to any type other than string, fall back
      // to ExpandableObjectConverter, which also lets the grid expand the set.
      if ((actions == null) || (destinationType != typeof(string)))
      {
        return base.ConvertTo(context, culture, value, destinationType);
      }
      return ActionsConverter.ConvertToString(ActionsContext ,actions.Actions );
    }

    private readonly PropertyDescriptorOnlyContext ActionsContext;
    private readonly TypeConverter ActionsConverter;
    public ActionSetConverter()
    {
      // Done once for each converter instance; ConvertTo then reuses the cached converter and
      // context on every call.
      var descriptor = ConverterHelper.GetPropertyDescriptor(typeof(ActionSet), "Actions");
      ActionsConverter = descriptor.Converter;
      ActionsContext = new PropertyDescriptorOnlyContext(descriptor);
    }
  }
}
