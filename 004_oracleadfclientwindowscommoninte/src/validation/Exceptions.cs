using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.common_internal.validation {

    /// <summary>
    /// This exception is thrown to indicate that validation rule has chosen to skip validation of the context.
    /// This exception should only be caught internally.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SkipValidationException : AdfdiException {
        public SkipValidationException() {
        }
    }
    /// <summary>
    /// This exception is throw if a validation rule fails
    /// </summary>
    public class ValidationException : AdfdiException {
        private string m_detailText;
        private ValidationContext m_overrideContext;
        private ValidationSeverity m_overrideSeverity;

        [ExcludeFromCodeCoverage]
        public ValidationException(string message) : this(null, message) {
        }

        public ValidationException(string fmt, params object[] args) : this(null, fmt, args) {
        }

        public ValidationException(System.Exception inner, string message) : base(message, inner) {
            //if we are wrapping another ValidationException - take its DetailText property so that we get the chain
            if (inner != null && inner is ValidationException) {
                var ex2 = inner as ValidationException;
                this.OverrideContext = ex2.OverrideContext;
                this.OverrideSeverity = ex2.OverrideSeverity;
                this.DetailText = ex2.DetailText;
            }
        }

        public ValidationException(System.Exception inner, string fmt, params object[] args)
            : this(inner, StringHelper.SafeFormat(fmt, args)) {
        }
        /// <summary>
        /// If the validation fails on a child property, this override allows
        /// to contextual information to be reported in as the child property
        /// as opposed to the parent. Likely the parent property.
        /// </summary>
        public ValidationContext OverrideContext {
            get {
                return m_overrideContext;
            }
            set {
                m_overrideContext = value;
            }
        }

        /// <summary>
        /// If set, this property indicates the severity for this exception,
        /// overriding the default set on the rule
        /// </summary>
        public ValidationSeverity OverrideSeverity {
            get {
                return m_overrideSeverity;
            }
            set {
                m_overrideSeverity = value;
            }
        }
        /// <summary>
        /// If not null, this property specifies a description indicating
        /// why the validation failed.
        /// </summary>
        public string DetailText {
            get {
                return m_detailText;
            }
            set {
                m_detailText = value;
            }
        }
    }
}
