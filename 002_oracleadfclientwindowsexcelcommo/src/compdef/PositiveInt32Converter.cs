/*
 * Used for grid properties that must not go below zero: "-5" converts to 0 and "7" converts to 7.
 */
using System;
using System.ComponentModel;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// Provides a type converter to convert 32-bit signed integer object to and from various
  /// other representations that forces it to the positive value. It derives from Int32 Converter
  /// and overrides only ConvertFrom method to force the value to become 0 if it is a negative integer.
  /// Note that other methods (such as ConvertTo) of the base class work as is.
  /// Inherits from:
  ///   System.ComponentModel.BaseNumberConverter
  ///     System.ComponentModel.Int32Converter
  /// </summary>
  public class PositiveInt32Converter : Int32Converter
  {
    public override object ConvertFrom(ITypeDescriptorContext context,
      System.Globalization.CultureInfo culture, object value)
    {
      object result = base.ConvertFrom(context, culture, value);
      // Only int results are clamped; anything else the base conversion returns passes through
      // unchanged, and its parse failures propagate as thrown.
      if (result is int && ((int)result) < 0)
        return 0;

      return result;
    }
  }
}
