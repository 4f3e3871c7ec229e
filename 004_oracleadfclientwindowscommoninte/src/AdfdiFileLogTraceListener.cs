/*
 * Writes each event at Information level or above as one line: a local timestamp and the event
 * type, separated by tabs, then the message with any leading prefix up to a colon removed.
 */
namespace oracle.adf.client.windows.common_internal
{
  using System.Diagnostics;

  public class AdfdiFileLogTraceListener : DelimitedListTraceListener
  {
    public AdfdiFileLogTraceListener(string logPath) : base(logPath)
    {
      Filter = new EventTypeFilter(SourceLevels.Information);
      TraceOutputOptions = TraceOptions.DateTime;
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
      if (Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
      {
        WriteHeader(eventCache, eventType);
        WriteLine(StripMethodCallerPrefix(message));
      }
    }

    private void WriteHeader(TraceEventCache eventCache, TraceEventType eventType)
    {
      // The event type is left-aligned in 11 characters so the columns line up across entries.
      string header = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1,-11}\t", eventCache.DateTime.ToLocalTime(), eventType);
      Write(header);
    }

    private static string StripMethodCallerPrefix(string message)
    {
      if (!message.StartsWith("oacw"))
      {
        return message;
      }

      // With no colon, IndexOf gives -1, so Remove takes nothing and the message is only trimmed.
      int index = message.IndexOf(':', 0);
      return message.Remove(0, index + 1).Trim();
    }
  }
}
