/*
 * Declares validation rules as attributes on configuration properties. Every rule holds a severity
 * fixed at construction and one rule parameter. Its Validate override passes the context and that
 * parameter to the matching GlobalRules check, which reports failure by throwing
 * ValidationException. Code in this assembly runs a rule through InternalExecuteValidation,
 * because Validate itself is protected. AllowMultiple is false on each rule, so a property carries
 * at most one rule of each kind, though different kinds may be combined.
 */
using System;
using oracle.adf.client.windows.common_internal.validation.rules;

namespace oracle.adf.client.windows.common_internal.validation.attribute
{
    public abstract class ValidationRuleAttribute : Attribute
    {
        // private data
        private ValidationSeverity m_sev = ValidationSeverity.Error;

        // cstor
        public ValidationRuleAttribute() : this(ValidationSeverity.Error)
        {
        }
        public ValidationRuleAttribute(ValidationSeverity sev)
        {
            m_sev = sev;
        }

        public ValidationSeverity ErrorSeverity
        {
            get { return m_sev; }
        }

        public override string ToString()
        {
            // Gives the rule's kind name by stripping the nine-character Attribute suffix, so
            // MaxLengthAttribute prints as MaxLength; a type name without the suffix is returned
            // unchanged.
            string name = GetType().Name;
            if (name.EndsWith("Attribute"))
            {
                return name.Substring(0, name.Length - 9);
            }
            return name;
        }

        /// <summary>
        /// Lets code elsewhere in this assembly run the protected Validate without making it
        /// public; a failing check surfaces as a ValidationException thrown out of this call.
        /// </summary>
        internal void InternalExecuteValidation( ValidationContext ctx )
        {
            Validate(ctx);
        }

        protected abstract void Validate(ValidationContext ctx);
    }

    [AttributeUsage(AttributeTargets.Property,
    AllowMultiple = false)]
    public class ExpectedValueAttribute : ValidationRuleAttribute
    {
        private string m_expectedValue;

        /// <summary>
        /// The one-argument form defaults to Warning, unlike the other rules here, which default to
        /// Error.
        /// </summary>
        public ExpectedValueAttribute(string expectedValue) : this(expectedValue, ValidationSeverity.Warning)
        {
            m_expectedValue = expectedValue;
        }

        public ExpectedValueAttribute(string expectedValue, ValidationSeverity sev) : base(sev)
        {
            m_expectedValue = expectedValue;
        }

        protected override void Validate(ValidationContext ctx)
        {
            GlobalRules.ExpectedValue(ctx, m_expectedValue);
        }
    }

    [AttributeUsage(AttributeTargets.Property,
    AllowMultiple = false)]
    public class MaxLengthAttribute : ValidationRuleAttribute
    {
        private Int32 m_maxLength;

        public MaxLengthAttribute(Int32 maxLength) : this(maxLength, ValidationSeverity.Error)
        {
        }

        public MaxLengthAttribute(Int32 maxLength, ValidationSeverity sev) : base(sev)
        {
            m_maxLength = maxLength;
        }

        /// <summary>
        /// The limit applies to the length of the value's ToString text, and a null value passes.
        /// </summary>
        protected override void Validate(ValidationContext ctx)
        {
            GlobalRules.MaxLength(ctx, m_maxLength);
        }
    }
    
    [AttributeUsage(AttributeTargets.Property,
    AllowMultiple = false)]
    public class MinimumValueAttribute : ValidationRuleAttribute
    {
        private int m_minValue;
        public MinimumValueAttribute(int minValue): this(minValue, ValidationSeverity.Error)
        {
        }

        public MinimumValueAttribute(int minValue, ValidationSeverity sev) : base(sev)
        {
            m_minValue = minValue;
        }

        protected override void Validate(ValidationContext ctx)
        {
            GlobalRules.MinimumValue(ctx, m_minValue);
        }
    }
    
    [AttributeUsage(AttributeTargets.Property,
    AllowMultiple = false)]
    public class NoDuplicatesAttribute : ValidationRuleAttribute
    {
        /// <summary>
        /// Names the property read from each item of the collection property; items are compared by
        /// that property's string form.
        /// </summary>
        private string m_propertyName;

        public NoDuplicatesAttribute(string propertyName) : this(propertyName, ValidationSeverity.Error) 
        {
        }

        public NoDuplicatesAttribute(string propertyName, ValidationSeverity sev) :base(sev)
        {
            m_propertyName = propertyName;
        }

        protected override void Validate(ValidationContext ctx)
        {
            GlobalRules.NoDuplicates(ctx, m_propertyName);
        }
    }

    [AttributeUsage(AttributeTargets.Property,
    AllowMultiple = false)]
    public class NonNullAttribute : ValidationRuleAttribute
    {
        /// <summary>
        /// When set, names a property of this property's value that must itself be non-null; when
        /// left null, only the value itself is checked.
        /// </summary>
        private string m_propertyName;

        public NonNullAttribute()
        {
        }
        public NonNullAttribute(ValidationSeverity sev) : base(sev)
        {
        }

        /// <summary>
        /// Uses the base parameterless constructor, so the severity is Error.
        /// </summary>
        public NonNullAttribute(string propertyName)
        {
            m_propertyName = propertyName;
        }
        public NonNullAttribute(string propertyName, ValidationSeverity sev) : base(sev)
        {
            m_propertyName = propertyName;
        }

        protected override void Validate(ValidationContext ctx)
        {
            GlobalRules.ValidateNonNull(ctx, m_propertyName);
        }
    }
}
