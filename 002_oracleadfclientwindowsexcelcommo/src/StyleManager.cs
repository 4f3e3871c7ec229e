/*
 * Makes sure a workbook has every named cell style the add-in relies on, and creates only the ones
 * it lacks. InitializeDefaultStyles walks the fixed list of style names in order and asks the
 * workbook whether each one exists. Each missing name goes to CreateDefaultStyle, which logs it
 * and passes it by name to the matching DefaultStyleUtils builder. Styles already present are left
 * untouched, so a second call on the same workbook creates nothing new.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.om.api.style;
using System;

namespace oracle.adf.client.windows.excel.common
{
  public static class StyleManager
  {
    /// <summary>
    /// This list sets both which styles are checked and the order in which they are created. A name
    /// added here must also get a case in CreateDefaultStyle; otherwise initializing a workbook
    /// that lacks it throws ArgumentException. The constants below can be used here because const
    /// values are fixed at compile time, whatever their declaration order.
    /// </summary>
    private static readonly string[] StyleNames = new string[]
    {
      AdfdiCellLabelStyle,
      AdfdiCellOutputTextStyle,
      AdfdiCellInputTextStyle,
      AdfdiTableHeaderStyle,
      AdfdiTableTriangleHeaderStyle,
      AdfdiROTableDataStyle,
      AdfdiTableCellStyle,
      AdfdiTableCellROStyle,
      AdfdiTableDoubleClickCellStyle,
      AdfdiTableChangedColumnStyle,
      AdfdiTableFlagColumnStyle,
      AdfdiFormTopStyle,
      AdfdiFormBottomStyle,
      AdfdiFormDoubleClickCellStyle,
      AdfdiTableKeyCellStyle
    };
    /// <summary>
    /// All names share the "_ADFDI_" prefix. The public ones can be applied to cells from other
    /// code, while the form styles are private and referenced only in this class.
    /// </summary>
    public const string AdfdiCellLabelStyle = "_ADFDI_LabelStyle";
    public const string AdfdiCellOutputTextStyle = "_ADFDI_OutputTextStyle";
    public const string AdfdiCellInputTextStyle = "_ADFDI_InputTextStyle";
    internal const string AdfdiTableHeaderStyle = "_ADFDI_HeaderStyle";
    public const string AdfdiTableTriangleHeaderStyle = "_ADFDI_TriangleHeaderStyle";
    internal const string AdfdiROTableDataStyle = "_ADFDI_ReadOnlyTableStyle";
    internal const string AdfdiTableCellStyle = "_ADFDI_TableCellStyle";
    public const string AdfdiTableChangedColumnStyle = "_ADFDI_TableChangedColumnStyle";
    public const string AdfdiTableFlagColumnStyle = "_ADFDI_TableFlagColumnStyle";
    public const string AdfdiTableDoubleClickCellStyle = "_ADFDI_TableDoubleClickCellStyle";
    public const string AdfdiTableKeyCellStyle = "_ADFDI_TableKeyCellStyle";
    public const string AdfdiTableCellROStyle = "_ADFDI_TableCellROStyle";
    private const string AdfdiFormTopStyle = "_ADFDI_FormTopStyle";
    private const string AdfdiFormBottomStyle = "_ADFDI_FormBottomStyle";
    private const string AdfdiFormDoubleClickCellStyle = "_ADFDI_FormDoubleClickCellStyle";
    /// <summary>
    /// Each name is checked on its own, so a workbook that is missing only some styles gets just
    /// those created.
    /// </summary>
    public static void InitializeDefaultStyles(ExcelWorkbook workbook)
    {
      foreach (string styleName in StyleManager.StyleNames)
      {
        if (!workbook.IsValidStyle(styleName))
        {
          StyleManager.CreateDefaultStyle(workbook, styleName);
        }
      }
    }
    /// <summary>
    /// This is called only for names the workbook reported as missing, and it does not check again.
    /// </summary>
    private static void CreateDefaultStyle(ExcelWorkbook workbook, string styleName)
    {
      // The log entry is written before the switch, so it also appears for an unrecognized name
      // that then throws.
      Logger.CommonLogger.LogInfo(ExcelCommonResources.StylesAddDefault, new object[]
			{
				styleName
			});
      // Names match exactly and case-sensitively against the constants. Each case returns right
      // after its builder, so only a name with no case reaches the throw.
      switch (styleName)
      {
        case AdfdiCellLabelStyle:
          {
            DefaultStyleUtils.CreateCellLabelStyle(workbook, styleName);
            return;
          }
        case AdfdiCellInputTextStyle:
          {
            DefaultStyleUtils.CreateCellInputTextStyle(workbook, styleName);
            return;
          }
        case AdfdiTableHeaderStyle:
          {
            DefaultStyleUtils.CreateTableHeaderStyle(workbook, styleName);
            return;
          }
        case AdfdiTableTriangleHeaderStyle:
          {
            DefaultStyleUtils.CreateTableTriangleHeaderStyle(workbook, styleName);
            return;
          }
        case AdfdiTableCellStyle:
          {
            DefaultStyleUtils.CreateTableCellStyle(workbook, styleName);
            return;
          }
        case AdfdiTableChangedColumnStyle:
          {
            DefaultStyleUtils.CreateTableChangedColumnStyle(workbook, styleName);
            return;
          }
        case AdfdiTableFlagColumnStyle:
          {
            DefaultStyleUtils.CreateTableFlagColumnStyle(workbook, styleName);
            return;
          }
        case AdfdiTableCellROStyle:
          {
            DefaultStyleUtils.CreateTableCellROStyle(workbook, styleName);
            return;
          }
        case AdfdiTableKeyCellStyle:
          {
            DefaultStyleUtils.CreateTableKeyCellStyle(workbook, styleName);
            return;
          }
        case AdfdiCellOutputTextStyle:
          {
            DefaultStyleUtils.CreateCellOutputTextStyle(workbook, styleName);
            return;
          }
        case AdfdiROTableDataStyle:
          {
            DefaultStyleUtils.ConfigROTableDataStyle(workbook, styleName);
            return;
          }
        case AdfdiTableDoubleClickCellStyle:
          {
            DefaultStyleUtils.CreateTableDoubleClickCellStyle(workbook, styleName);
            return;
          }
        case AdfdiFormDoubleClickCellStyle:
          {
            DefaultStyleUtils.CreateFormDoubleClickCellStyle(workbook, styleName);
            return;
          }
        case AdfdiFormTopStyle:
          {
            DefaultStyleUtils.CreateFormTopStyle(workbook, styleName);
            return;
          }
        case AdfdiFormBottomStyle:
          {
            DefaultStyleUtils.CreateFormBottomStyle(workbook, styleName);
            return;
          }
      }
      // This is reached only by a name that no case covers, and the exception message carries that
      // name.
      throw new ArgumentException(styleName);
    }
  }
}
