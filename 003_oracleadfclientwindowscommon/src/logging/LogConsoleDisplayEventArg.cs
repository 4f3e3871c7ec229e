/*
 * Carries one flag that tells ConsoleDisplayEvent subscribers whether the log console window has
 * just been shown or closed.
 */
using System;

namespace oracle.adf.client.windows.common.logging
{
  /// <summary>
  /// Log Console Display Event Argument provides context about the log
  /// console display operation.
  /// </summary>
  public sealed class LogConsoleDisplayEventArg : EventArgs
  {
    /// <summary>
    /// Denotes whether the requested operation is a display or a hide
    /// </summary>
    private Boolean m_isOpen;

    /// <summary>
    /// Default constructor for the event args
    /// </summary>
    /// <param name="isOpen">true when the console is opened, false when it is closed</param>
    internal LogConsoleDisplayEventArg(Boolean isOpen)
    {
      // Only code in this assembly can construct it, and the private setter keeps the flag fixed
      // after construction.
      this.IsOpen = isOpen;
    }

    /// <summary>
    /// Available to subscribers to discover whether the operation
    /// is to open or close the log console.
    /// </summary>
    public Boolean IsOpen
    {
      get { return m_isOpen; }
      private set { m_isOpen = value; }
    }
  }
}
