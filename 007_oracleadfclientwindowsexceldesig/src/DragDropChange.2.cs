using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime
{
  internal sealed class DragDropChange
  {
    // ----- ctors/dtors -----

    /// <summary>
    /// Initializes an empty/invalid instance.
    /// Used to serialize a payload for sending to Excel, e.g. insert drag target payload
    /// </summary>
    internal DragDropChange()
    {
    }

    /// <summary>
    /// Creates a new DragDropChange instance, updating itself based on the cell's content and location.
    /// Used to deserialize a payload Excel received from ADFDI
    /// </summary>
    /// <param name="cell">The cell's content is used to update this object's properties.</param>
    internal DragDropChange(ExcelRange cell)
    {
      Target = cell;
      object value = Target.Value2;
      if (null != value && value is string)
      {
        ParsePayload((string)value);
      }
    }

    // ----- API -----

    internal bool IsValid { get; private set; }
    internal DragDropChangeType Type { get; set; }
    internal ExcelRange Target { get; private set; }
    internal string Data { get; set; }

    internal string GetPayload()
    {
      return string.Format(PayloadPattern, new object[] { DragDropPrefix, (int)Type, Data });
    }

    /// <summary>
    /// Updates this instance based on the drag-n-drop <paramref name="payload"/>.
    /// </summary>
    /// <param name="payload"></param>
    private void ParsePayload(string payload)
    {
      IsValid = false;

      if (null == payload || !payload.StartsWith(DragDropPrefix))
        return;

      string content = payload.Substring(DragDropPrefix.Length + PayloadSeparatorLen);
      int lastPayloadSeparator = content.IndexOf(PayloadSeparator);
      if (-1 == lastPayloadSeparator)
        return;

      string rawType = content.Substring(0, lastPayloadSeparator);
      Data = content.Substring(lastPayloadSeparator + PayloadSeparatorLen);
      if (string.IsNullOrWhiteSpace(Data))
        return;

      int typeValue;
      if (int.TryParse(rawType, out typeValue))
        Type = (DragDropChangeType)typeValue;
      else
        return;

      IsValid = true;
    }

    public override string ToString()
    {
      return string.Format("Type={0}, Data={1}, Target={2}",
        Type, Data, Target);
    }

    // ----- CONSTANTS -----

    // changed to refer to the ADFDI prefix in 3.1
    private const string DragDropPrefix = "'DragDrop:{445B4A43-D850-443d-BA05-1DF4E23BA09F}";

    private const string PayloadPattern = "{0},{1},{2}";
    private const char PayloadSeparator = ',';
    private const int PayloadSeparatorLen = 1;
  }
}
