/*
 * Exception raised by validation checks. It carries a message formatted through
 * StringHelper.SafeFormat and optional detail text. It also holds an override context, which names
 * the node the failure is reported against, and an override severity. Wrapping another
 * ValidationException copies those three values, so the report target survives the wrap.
 */
using System;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.common_internal.validation
{
    public class ValidationException : AdfdiException
    {
        // private data
        private String m_detailText;
        private ValidationContext m_overrideContext = null;
        private ValidationSeverity m_overrideSeverity;

        // ctors
        public ValidationException(String message) : this(null, message)
        {
        }
        /// <summary>
        /// A call with a single string binds to the message constructor, since C# prefers it over
        /// the expanded params form, so that text is not formatted.
        /// </summary>
        public ValidationException(string fmt, params object [] args) : this(null, fmt, args)
        {
        }
        public ValidationException(Exception inner, String fmt, params object[] args) : 
            this(inner, StringHelper.SafeFormat(fmt, args))
        {
        }

        public ValidationException(Exception inner, String message) : base(message, inner)
        {
            if ((inner != null)
                && (inner is ValidationException))
            {
                // duplicate everything from the inner ValidationException
                ValidationException ex = inner as ValidationException;
                OverrideContext = ex.OverrideContext;
                OverrideSeverity = ex.OverrideSeverity;
                DetailText = ex.DetailText;
            }
        }

        public void SetDetailText( string fmt, params object [] args)
        {
            // Formats like the constructors; the detail text is stored apart from the exception
            // message.
            m_detailText = StringHelper.SafeFormat(fmt, args);
        }

        public ValidationContext OverrideContext
        {
            get { return m_overrideContext; }
            set { m_overrideContext = value; }
        }

        public ValidationSeverity OverrideSeverity
        {
            get { return m_overrideSeverity; }
            set { m_overrideSeverity = value; }
        }

        public String DetailText
        {
            get { return m_detailText; }
            set { m_detailText = value; }
        }
    }
}
