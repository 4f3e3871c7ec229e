/*
 * Recognizes cell values written by drag and drop, made of a fixed marker prefix, a numeric type
 * and a data string joined by commas. GetPayload writes that format and ParsePayload reads it
 * back, setting IsValid only when every part parses.
 */
using System;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime
{
  /// <summary>
  /// Cell change handler which handles changes coming from drag & drop
  /// </summary>
  internal sealed class DragDropChange
  {
    //token to look for in the changed value
    private const string DragDropPrefix = "'DragDrop:{445B4A43-D850-443d-BA05-1DF4E23BA09F}";

    private const string PayloadPattern = "{0},{1},{2}";
    private const char PayloadSeparator = ',';
    private const int PayloadSeparatorLen = 1;


    internal DragDropChange(){}

    internal DragDropChange(ExcelRange cell)
    {
      Target = cell;
      object value = Target.Value2;
      // Any value that is not a string leaves IsValid false, so DirectEdit handles the cell as an
      // ordinary edit.
      if ((value != null) && (value is string))
        ParsePayload((string)value);
    }

    internal bool IsValid
    {
      get;
      private set;
    }

    internal DragDropChangeType Type
    {
      get;
      set;
    }

    internal ExcelRange Target
    {
      get;
      private set;
    }

    internal string Data
    {
      get;
      set;
    }

    internal string GetPayload()
    {
      return string.Format(PayloadPattern, DragDropPrefix, (int)Type, Data);
    }

    private void ParsePayload(string payload)
    {
      IsValid = false;

      if (payload == null || !payload.StartsWith(DragDropPrefix))
        return ;

      // Skips the prefix and its comma, then splits only at the next comma. For example, prefix +
      // ",2,abc,def" gives type "2" and Data "abc,def", so the data itself may contain commas.
      string content = payload.Substring(DragDropPrefix.Length + PayloadSeparatorLen);

      int pos = content.IndexOf(PayloadSeparator);
      if (pos == -1)
        return;

      string type = content.Substring(0, pos);
      Data = content.Substring(pos + PayloadSeparatorLen);

      if (Data == null)
        return;

      int intType;
      // Any integer is cast to the enum without a range check; values outside the known types are
      // rejected later by the default branch of ProcessDragDropChange.
      if (Int32.TryParse(type, out intType))
        Type = (DragDropChangeType)intType;
      else
        return;

      IsValid = true;
    }

    public override string ToString()
    {
      return String.Format("Type={0}, Data={1}, Target={2}", Type, Data, Target);
    }
  }
}
