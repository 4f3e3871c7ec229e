using System;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// Exception that occurs when JDeveloper project/workspace cannot be 
    /// loaded.
    /// </summary>
    internal sealed class JdevConfigException : System.ApplicationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public JdevConfigException( string msg )
            : base( msg )
        {           
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public JdevConfigException( string msg, Exception inner )
            : base( msg, inner )
        {
        }           
    }
}
