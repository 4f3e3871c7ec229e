/*
 * Turns expression objects into the text shown in the property grid, and text typed there back
 * into expressions. Subclasses supply only TargetType. ConvertFrom builds an instance of that type
 * through its public parameterless constructor and stores the typed text as its Value. A null
 * expression and a null or empty Value both display as empty text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Globalization;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  abstract class BaseExpressionConverter : StringConverter
  {
    /// <summary>
    /// Type built by ConvertFrom; it must derive from ExpressionBase and have a public
    /// parameterless constructor.
    /// </summary>
    protected abstract Type TargetType {get;}

    public override object ConvertTo(ITypeDescriptorContext context, 
                                     CultureInfo culture, object value, Type destinationType)
    {
      // Any non-string target, or a value that is not an expression, is handled by
      // StringConverter.
      if (destinationType == typeof(string) && value is ExpressionBase)
      {
        ExpressionBase sbExpr = value as ExpressionBase;
        if (sbExpr == null || string.IsNullOrEmpty(sbExpr.Value))
        {
          return string.Empty;
        }
        return sbExpr.Value;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    } // ConvertTo

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string))
      {
        return true;
      }
      return base.CanConvertFrom(context, sourceType);
    } // CanConvertFrom

    public override object ConvertFrom(ITypeDescriptorContext context, 
                                       CultureInfo culture, object value)
    {
      if (value is string)
      {
        // A new instance every time, so typed text never changes the previous expression object.
        // Example: typing abc into a StringExpressionConverter property gives a new
        // StringExpression with Value abc.
        ExpressionBase expr = GetExpressionInstance();
        expr.Value = (string)value;
        return expr;
      }
      return base.ConvertFrom(context, culture, value);
    } // ConvertFrom

    ExpressionBase GetExpressionInstance()
    {
      return TargetType.GetConstructor(new Type[0]).Invoke(null) as ExpressionBase;
    } // GetExpressionInstance
  } // class BaseExpressionConverter
}
