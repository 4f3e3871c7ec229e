using System;
using System.Runtime.Serialization;

namespace oracle.adf.client.windows.datamanager.exception
{
  /// <summary>
  /// Signals that a resource bundle identified by resourceId was not found
  /// for the locale specified.
  /// </summary>
  [Serializable]
  public class MissingResourceBundleException : Exception
  {
    /// <summary>
    /// For Serializable compliance
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected MissingResourceBundleException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Default ctor
    /// </summary>
    public MissingResourceBundleException()
      : base()
    {
    }

    /// <summary>
    /// Ctor with message
    /// </summary>
    /// <param name="msg">Exception message</param>
    public MissingResourceBundleException(string msg)
      : base(msg)
    {
    }
  }
}
