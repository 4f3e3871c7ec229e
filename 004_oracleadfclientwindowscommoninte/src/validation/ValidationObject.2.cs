using System.Collections.Generic;
using logger = oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common_internal.validation {

    /// <summary>
    /// This class is used to hold and execute validation logic for a given Object.
    /// This class can be used either to simply obtain the list of validation rules
    /// for a given object or it can be used to execute the rules & obtain the 
    /// list of failures.
    /// This class uses a ValidationContext to store state information such as
    /// which object is being validated.
    /// </summary>
    public sealed class ValidationObject {
        private ValidationContext m_ctx;
        private List<ValidationRule> m_rules;
        private List<ValidationRule> m_failureRules;
        private bool m_executed;
        public ValidationObject(object value) {
            m_ctx = new ValidationContext(value);
        }
        /// <summary>
        /// Returns a collection of failed rules having executed rules
        /// </summary>
        public List<ValidationRule> Failures {
            get {
                if (!m_executed) {
                    ExecuteValidationRules();
                }
                return m_failureRules;
            }
        }

        /// <summary>
        /// Returns the list of rules for the given object
        /// </summary>
        public List<ValidationRule> Rules {
            get {
                if (m_rules == null) {
                    m_rules = m_ctx.LookupRules();
                }
                return m_rules;
            }
        }

        /// <summary>
        /// Looks up validation rules from this object and all of it's children
        /// and executes the validation rules - collecting the rules that failed.
        /// </summary>
        public void ExecuteValidationRules() {
            m_executed = true;
            var lst = Rules;
            m_failureRules = new List<ValidationRule>();
            for (var iRule = 0; iRule < lst.Count; iRule++) {
                var rule = lst[iRule];
                rule.ExecuteRule();
                if (rule.Exception != null) {
                    m_failureRules.Add(rule);
                }
            }
        }
    }
}
