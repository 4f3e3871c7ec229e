/*
 * Turns a list of server exceptions into a flat list of user-facing SyncErrorMessage entries.
 * AddError unwraps exceptions that have exactly one detail and recurses into exceptions with
 * several. AddMessage picks the text and severity, logs the entry and then follows the cause
 * chain. Messages that the list's Contains already reports as present are skipped. A null input
 * returns null and an empty input returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Text;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// This class is used to convert the JavaThrowable objects into a list of SyncErrorMessages.
  /// The list will contain only the errors that the user should see, the other errors will be
  /// logged. 
  /// </summary>
  public static class JavaExceptionAnalyzer
  {
    public static List<SyncErrorMessage> AnalyzeExceptions(List<JavaThrowable> exceptionList)
    {
      // no exceptions. Just return (null).
      if (exceptionList == null)
        return null;

      // start off by creating the list that will be returned.
      List<SyncErrorMessage> newList = new List<SyncErrorMessage>();

      // parse all the exceptions in the list.
      foreach (JavaThrowable ex in exceptionList)
      {
        // Messages are appended in input order, and each exception's nested messages come before
        // the next exception's.
        AddError(newList, ex);
      }

      return newList;

    }

    /// <summary>
    /// Example: an exception with one detail D adds only D's messages. One with details D1 and D2
    /// adds its own message first, then D1's, then D2's. Anything that is not a JavaJboException is
    /// added directly, with no attribute id.
    /// </summary>
    private static void AddError(List<SyncErrorMessage> context, JavaThrowable ex)
    {
      if (Logger.CommonLogger.IsVerbose)
      {
        Logger.CommonLogger.LogVerbose(ex.ToString());
      }

      if (!(ex is JavaJboException))
      {
        AddMessage(context, null, ex);
        return;
      }

      JavaJboException currError = (JavaJboException)ex;

      List<JavaThrowable> innerErrors = currError.Details;

      // if there is only one detail, treat it as the real error
      if ((innerErrors != null) && (innerErrors.Count == 1))
      {
        AddError(context, innerErrors[0]);
        return;
      }

      // if we get here, add this message to the list, then parse the inner errors and add THOSE to the list.
      AddMessage(context, currError.AttributeId, ex);
      // Details are processed after the parent's own message, so the parent comes first in the
      // list.
      if (innerErrors != null)
        foreach (JavaThrowable innerError in innerErrors)
        {
          AddError(context, innerError);
        }

    }

    /// <summary>
    /// The message text comes from the custom handler's display message when a handler exists,
    /// otherwise from LocalizedMessage, and otherwise from the Java class name. A null error ends
    /// the recursion through Cause.
    /// </summary>
    private static void AddMessage(List<SyncErrorMessage> context, string attributeId, JavaThrowable error)
    {
      if (error == null)
      {
        return;
      }

      string localizedMessage = null;
      string localizedDetails = null;
      SyncErrorMessage message = null;
      SyncErrorMessage.MessageSeverity messageSeverity = SyncErrorMessage.MessageSeverity.Error;

      // set the messageSeverity based on the Severity of the exception
      if ((error is JavaJboException) && (((JavaJboException)error).Severity == JavaJboException.JboSeverity.Warning))
        messageSeverity = SyncErrorMessage.MessageSeverity.Warning;

      // I am separating out the message fetch logic to give more direction in updates later.

      // if there is a valid CustomHandler, use THAT 
      if (error.CustomHandlerExists)
      {
        localizedMessage = error.DisplayMessage;
        // if DisplayMessage is null, don't display this error message. (The custom handler figured out that
        // displaying this message is not what the user wants). We cannot just return here, because we still
        // want to get to the Cause exception. Therefore check for null before populating the
        // SyncErrorMessage, and before returning obviously.
        if (localizedMessage == null)
        {
          AddMessage(context, attributeId, error.Cause);
          return;
        }
      }

      // If we don't have a message put together yet, and we have a LocalizedMessage attribute on the error,
      // use that.
      if (localizedMessage == null)
      {
        localizedMessage = error.LocalizedMessage;

        // If we still don't have a message and we have a JavaClassName attribute, we will just use the
        // class name as the message. (I realize this seems lame, but this could happen if an exception
        // was already thrown in Java and we are getting the class name from the Throwable.
        if (String.IsNullOrEmpty(localizedMessage))
          localizedMessage = error.JavaClassName;
      }

      localizedDetails = error.DisplayMessageDetails;

      // This section is simply logging.
      if (attributeId != null)
      {
        // Messages tied to an attribute carry its id and are logged only at verbose level. The
        // others are logged as warnings.
        message = new SyncErrorMessage(localizedMessage, localizedDetails, messageSeverity, attributeId);
        if (Logger.CommonLogger.IsVerbose)
        {
          StringBuilder sb = new StringBuilder();
          sb.Append("Adding message for attribute '");
          sb.Append(attributeId).Append("': ").Append(localizedMessage);
          sb.AppendLine().Append(error.ToString());
          Logger.CommonLogger.LogVerbose(sb.ToString());
        }
      }
      else
      {
        message = new SyncErrorMessage(localizedMessage, localizedDetails, messageSeverity);
        if (Logger.CommonLogger.IsWarning)
        {
          StringBuilder sb = new StringBuilder();
          sb.Append("Adding message: ").Append(localizedMessage);
          sb.AppendLine().Append(error.ToString());
          Logger.CommonLogger.LogWarning(sb.ToString());
        }
      }

      // A duplicate returns here, so its cause chain is not walked a second time.
      if (context.Contains(message))
        return;

      context.Add(message);

      // The cause keeps the same attribute id and severity rules. The recursion ends when Cause is
      // null.
      AddMessage(context, attributeId, error.Cause);
    }

  }

}
