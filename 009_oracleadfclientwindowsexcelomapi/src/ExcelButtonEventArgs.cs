/*
 * Carries the clicked ExcelButton to Clicked subscribers. Only this assembly can create one.
 */
using System;
using Microsoft.Office.Tools.Excel.Controls;
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
  public sealed class ExcelButtonEventArgs : System.EventArgs
  {
    internal ExcelButtonEventArgs(ExcelButton button)
    {
      
      Button = button;
    }

    public ExcelButton Button { get; private set; }
  }
}
