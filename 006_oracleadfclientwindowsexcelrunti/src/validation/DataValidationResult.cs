/*
 * The outcome of validating entered data: the validators add one message for each failed rule,
 * with the text that says what is wrong, the text that says what to do, and its level.
 */
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.validation
{
  /// <summary>
  /// Collects the messages of the failed validation rules.
  /// </summary>
  internal sealed class DataValidationResult
  {
    private readonly List<DataValidationMessage> m_messages = new List<DataValidationMessage>();

    internal void Add(DataValidationMessage message)
    {
      m_messages.Add(message);
    }
  }

  /// <summary>
  /// One failed validation rule.
  /// </summary>
  internal sealed class DataValidationMessage
  {
    internal enum MessageLevel
    {
      ERROR,
      WARNING
    }

    internal DataValidationMessage(string message, string action, MessageLevel level)
    {
      Message = message;
      Action = action;
      Level = level;
    }

    internal string Message { get; private set; }

    internal string Action { get; private set; }

    internal MessageLevel Level { get; private set; }
  }
}
