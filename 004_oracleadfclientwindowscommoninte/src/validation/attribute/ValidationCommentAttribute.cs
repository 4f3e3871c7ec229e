/*
 * Attaches free-text comments to classes and properties that take part in configuration
 * validation, and several may be stacked on one element. The derived NoValidationRulesAttribute is
 * limited to one per element and marks the element as having no rules, together with a comment.
 */
using System;

namespace oracle.adf.client.windows.common_internal.validation.attribute
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property,
    AllowMultiple = true)]
    public class ValidationCommentAttribute : Attribute
    {
        string m_comment;
        public ValidationCommentAttribute(string comment)
        {
            m_comment = comment;
        }

        public string Comment
        {
            get { return m_comment;}
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property,
    AllowMultiple = false)]
    public class NoValidationRulesAttribute : ValidationCommentAttribute
    {
        public NoValidationRulesAttribute(string comment) : base(comment)
        {
        }
    }
}
