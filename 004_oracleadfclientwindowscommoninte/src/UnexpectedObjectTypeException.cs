#region using list

using oracle.adf.client.windows.common;

#endregion

namespace oracle.adf.client.windows.common_internal
{
    /// <summary>
    /// Indicates the user used an unsupported object type.
    /// </summary>
    public sealed class UnexpectedObjectTypeException : AdfdiException
    {
        #region ctor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cause">The object that was not expected</param>
        public UnexpectedObjectTypeException(object cause)
            : base(GetMessage(cause))
        {
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns the message for this exception.
        /// </summary>
        /// <param name="cause">The object that caused this.</param>
        /// <returns>The message.</returns>
        private static string GetMessage(object cause)
        {
            string typeName = cause == null ? "<null>" : cause.GetType().Name;
            return StringHelper.SafeFormat("Unexpected object type {0}", typeName);
        }

        #endregion
    }
}
