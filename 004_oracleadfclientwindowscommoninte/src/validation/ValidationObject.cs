/*
 * Validates one object graph. The constructor wraps the object in a root ValidationContext, Rules
 * collects the rules of the whole graph once and caches them, and ExecuteValidationRules runs
 * every rule and keeps those whose Exception is set afterward. Reading Failures runs the rules on
 * first use. Later reads return the same list unless ExecuteValidationRules is called again, which
 * reruns the cached rules and replaces the list.
 */
using System;
using System.Collections.Generic;
namespace oracle.adf.client.windows.common_internal.validation
{
    /**
    * Class which wraps a Validation object
    * */
    public sealed class ValidationObject
    {
        // local data
        private ValidationContext m_ctx;
        private List<ValidationRule> m_rules;
        private List<ValidationRule> m_failureRules;
        private bool m_executed;

        // cstor
        public ValidationObject(object value)
        {
            // A null value throws here, since the context reads its runtime type.
            m_ctx = new ValidationContext(value);
        }

        public List<ValidationRule> Failures
        {
            get
            {
                if (!m_executed)
                {
                    ExecuteValidationRules();
                }
                return m_failureRules;
            }
        }

        public List<ValidationRule> Rules
        {
            get
            {
                if (m_rules == null)
                {
                    m_rules = m_ctx.LookupRules();
                }
                return m_rules;
            }
        }

        public void ExecuteValidationRules()
        {
            m_executed = true;
            List<ValidationRule> rules = Rules;
            m_failureRules = new List<ValidationRule>();
            int i, rCnt = rules.Count;
            for (i = 0; i < rCnt; i++)
            {
                ValidationRule rule = rules[i];
                rule.ExecuteRule();
                ValidationException vEx = rule.Exception;
                if (vEx == null)
                {
                    continue;
                }
                m_failureRules.Add(rule);
            }
        }
    }
}
