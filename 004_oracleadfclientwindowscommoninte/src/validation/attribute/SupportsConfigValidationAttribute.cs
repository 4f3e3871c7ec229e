/*
 * Controls whether validation applies to an assembly, a class or a property, either as a fixed yes
 * or no or as a condition evaluated against each ValidationContext. ValidationContext reads these
 * attributes when deciding what to validate. A missing attribute on an assembly or class means no,
 * and on a property means yes.
 */
using System;
using oracle.adf.client.windows.common_internal.validation.rules;

namespace oracle.adf.client.windows.common_internal.validation.attribute
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Property,
    AllowMultiple = false)]
    public class SupportsConfigValidationAttribute : Attribute
    {
        public delegate bool SupportsConfigValidationImpl(ValidationContext ctx);
        SupportsConfigValidationImpl m_supportsValidationImpl = null;

        bool m_supportsValidation = true;

        public SupportsConfigValidationAttribute()
        { }

        public SupportsConfigValidationAttribute(bool supportsValidation)
        {
            m_supportsValidation = supportsValidation;
        }

        /// <summary>
        /// Attribute arguments must be compile-time constants, typeof expressions or arrays of
        /// them, so a delegate cannot be passed in attribute syntax; a derived attribute supplies
        /// it through this constructor instead.
        /// </summary>
        public SupportsConfigValidationAttribute(SupportsConfigValidationImpl supportsValidationImpl)
        {
            this.m_supportsValidationImpl = supportsValidationImpl;
        }

        internal bool SupportsValidation(ValidationContext ctx)
        {
            //NOTE: for the non conditional case we ignore ctx
            if (!IsConditional)
            {
                return m_supportsValidation;
            }

            return m_supportsValidationImpl(ctx);
        }

        public bool IsConditional
        {
            get
            {
                return (m_supportsValidationImpl != null);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class,
    AllowMultiple = false)]
    public class SupportsConfigValidationIfEnabledAttribute : SupportsConfigValidationAttribute
    {
        public SupportsConfigValidationIfEnabledAttribute() : base( new SupportsConfigValidationImpl(
            GlobalRules.IsEnabled))
        { }
    }
}
