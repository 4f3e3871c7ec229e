/*
 * Marked obsolete in favor of DataManagerErrors.UserSessionRequiredException. The parameterless
 * and inner-only constructors build their message from a fixed code and that error's text. The
 * constructors that take a message pass it to the base unchanged.
 */
using System;
using System.Runtime.Serialization;

using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager.exception
{
  /// <summary>
  /// This exception may be thrown when using the DataManager API to access a data source
  /// in a deferred datasource configuration without an open UserSession.
  /// </summary>
  [Serializable]
  [Obsolete("Use DataManagerErrors.UserSessionRequiredException")]
  public class UserSessionRequiredException : Exception
  {
    /// <summary>
    /// For Serializable compliance
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected UserSessionRequiredException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Ctor with default message
    /// </summary>
    public UserSessionRequiredException()
      : base(GetMessage())
    {
    }

    /// <summary>
    /// Ctor with default message and inner exception
    /// </summary>
    /// <param name="inner">The inner exception</param>
    public UserSessionRequiredException(Exception inner)
      : base(GetMessage(), inner)
    {
    }

    /// <summary>
    /// Ctor with message
    /// </summary>
    /// <param name="msg">Exception message</param>
    public UserSessionRequiredException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Ctor with message and inner exception
    /// </summary>
    /// <param name="msg">Exception message</param>
    /// <param name="inner">The inner exception</param>
    public UserSessionRequiredException(string msg, Exception inner)
      : base(msg, inner)
    {
    }

    /// <summary>
    /// Static because it is called in base-constructor initializers, where instance members are not
    /// available. Joins the code, a colon and a space, and the error text.
    /// </summary>
    static private string GetMessage()
    {
      return "ADFDI-00108"
             + ": "
             + DataManagerErrors.UserSessionRequiredException.Text;
    }
  }
}
