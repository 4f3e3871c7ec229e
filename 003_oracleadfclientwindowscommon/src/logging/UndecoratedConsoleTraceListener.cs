/*
 * A console trace listener that prints only the message text of each event, without the source
 * name, event type and id prefix that ConsoleTraceListener normally adds.
 */
using System.Diagnostics;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// ADF DI undecorated version of the <see cref="ConsoleTraceListener">System.Diagnostics.ConsoleTraceListener</see>.
  /// Most casual users do not need to see the trace source details of the console log output.
  /// </summary>
  internal sealed class UndecoratedConsoleTraceListener : ConsoleTraceListener
  {
    /// <summary>
    /// Excludes the trace source decoration of the parent <see cref="ConsoleTraceListener"/>'s similar method from
    /// the output.
    /// CA1801 diagnosticity suppressed because we want to preserve trace source information for future variations.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "eventType")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "id")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "source")]
    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id,
      string message)
    {
      // Logger builds each entry completely before tracing it, so the bare message is all that is
      // needed. The other TraceEvent overloads are not overridden and keep the base formatting.
      this.WriteLine(message);
    }
  }
}
