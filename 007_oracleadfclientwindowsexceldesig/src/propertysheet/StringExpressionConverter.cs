/*
 * Converts StringExpression property values to and from their text by naming StringExpression as
 * the target of the shared expression converter.
 */
using oracle.adf.client.windows.excel.common.compdef;
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.util;
namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class StringExpressionConverter : BaseExpressionConverter
  {
    /// <summary>
    /// ConvertFrom constructs a StringExpression for each string typed into the grid.
    /// </summary>
    protected override Type TargetType { get { return typeof(StringExpression); } }
  }
}
