using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common_internal.res;
using oracle.adf.client.windows.common_internal.validation.attribute;
using logger = oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common_internal.validation {
    /// <summary>
    /// Represents an individual rule being validated.  This class is not intended to be used directly.
    /// </summary>
    public sealed class ValidationRule {
        ValidationContext m_ctx;
        ValidationRuleAttribute m_rule;
        ValidationException m_ex;

        public ValidationRule(ValidationContext ctx, ValidationRuleAttribute rule) {
            m_ctx = ctx;
            m_rule = rule;
        }

        /// <summary>
        /// Executes the rule and records the validation exception if any occurred.
        /// </summary>
        internal void ExecuteRule() {
            m_ex = null;
            try {
                m_rule.InternalExecuteValidation(m_ctx);

            } catch (SkipValidationException) {
                //validation is skipped.
            } catch (ValidationException vEx) {
                Exception = vEx;

            } catch (System.Exception ex) {
                //an unexpected error within a validation rule should normally
                //surface as a validation exception.

                //but just in case it does not, we need to handle and log.
                Exception = new ValidationException(ex, CommonValidationResources.UnexpectedError);
            }
        }

        public ValidationContext Context {
            get {
                if (m_ex != null) {
                    if (m_ex.OverrideContext != null) {
                        return m_ex.OverrideContext;
                    }
                }
                return m_ctx;
            }
        }

        public ValidationSeverity Severity {
            get {
                //if the overriding exception defines a severity, use it over default.
                if (m_ex != null) {
                    if (m_ex.OverrideSeverity != ValidationSeverity.None) {
                        return m_ex.OverrideSeverity;
                    }
                }
                return m_rule.ErrorSeverity;
            }
        }

        public ValidationException Exception {
            get {
                return m_ex;
            }
            private set {
                m_ex = value;
                var severity = Severity;
                if (severity == ValidationSeverity.Error && logger.Logger.CommonLogger.IsError) {
                    var msg = CommonInternalErrors.ConfigurationValidationError.GetMessage(this.Context.FullPath, m_ex.Message);
                    logger.Logger.CommonLogger.LogError(msg);
                } else if (severity == ValidationSeverity.Warning && logger.Logger.CommonLogger.IsWarning) {
                    var warning = CommonInternalErrors.ConfigurationValidationWarning.GetMessage(this.Context.FullPath, m_ex.Message);
                    logger.Logger.CommonLogger.LogWarning(warning);
                }

                LogUnexpectedDetails();
            }
        }

        private void LogUnexpectedDetails() {
            if (logger.Logger.CommonLogger.IsVerbose && this.Exception.InnerException != null && !(this.Exception.InnerException is ValidationException)) {
                logger.Logger.CommonLogger.LogVerbose(this.Exception.InnerException,
                    "Unexpected exception executing rule: {0}", m_rule);
            }
        }
    }
}
