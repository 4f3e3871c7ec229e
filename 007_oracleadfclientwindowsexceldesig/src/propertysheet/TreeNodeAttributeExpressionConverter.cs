/*
 * Converts TreeNodeAttributeExpression values to and from grid text, so typed text and text from
 * the tree-node picker are stored the same way.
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
  sealed class TreeNodeAttributeExpressionConverter : BaseExpressionConverter
  {
    /// <summary>
    /// Target type built by the shared ConvertFrom for each typed string.
    /// </summary>
    protected override Type TargetType { get { return typeof(TreeNodeAttributeExpression); } }
  }
}
