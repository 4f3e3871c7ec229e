/*
 * Base of the generated, numbered error classes (the *Errors classes of the other parts). The
 * message is the error code, a colon and a space, and the text formatted with the arguments.
 */
using System;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// An exception with an error code and a localized, formatted text.
    /// </summary>
    public class XmrException : AdfdiException
    {
        /// <summary>
        /// Creates the exception from the code and the unformatted text.
        /// </summary>
        public XmrException(string code, string text, Exception inner)
            : this(code, text, inner, null)
        {
        }

        /// <summary>
        /// Creates the exception from the code and the text formatted with args.
        /// </summary>
        public XmrException(string code, string text, Exception inner, params object[] args)
            : base(code + ": " + StringHelper.SafeFormat(text, args), inner)
        {
        }
    }
}
