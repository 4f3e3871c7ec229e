/*
 * Exception thrown when an XML element contains a child element that it may not have. Besides the
 * standard constructors, it has one that builds a localized message from the parent and child
 * element names.
 */
using System;
using System.Runtime.Serialization;

using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager.exception
{
/// <summary>
/// Marked serializable, together with the protected SerializationInfo constructor, so the base can
/// carry the message through serialization.
/// </summary>
[Serializable]
  public class InvalidChildElementException : Exception
  {
    /// <summary>
    /// For Serializable compliance
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected InvalidChildElementException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Default ctor
    /// </summary>
    public InvalidChildElementException()
      : base()
    {
    }

    /// <summary>
    /// Ctor with message
    /// </summary>
    /// <param name="msg">Exception message</param>
    public InvalidChildElementException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Ctor with message and inner exception
    /// </summary>
    /// <param name="msg">Exception message</param>
    /// <param name="inner">The inner exception</param>
    public InvalidChildElementException(string msg, Exception inner)
      : base(msg, inner)
    {
    }

    /// <summary>
    /// The message formatter is given the child element name first and the parent name second,
    /// which is the reverse of this constructor's parameter order.
    /// </summary>
    public InvalidChildElementException(string parentElement, string childElement)
      : base(DataManagerErrors.ErrorInvalidChildElement.GetMessage(childElement, parentElement))
    {
    }
  }
}
