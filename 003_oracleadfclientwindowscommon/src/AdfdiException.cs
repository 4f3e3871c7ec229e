using System;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// AdfdiException class.
    /// </summary>
    public class AdfdiException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AdfdiException()
        {
        }

        /// <summary>
        /// Constructor with a message
        /// </summary>
        /// <param name="message"></param>
        public AdfdiException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor with a message and an exception to wrap
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public AdfdiException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
