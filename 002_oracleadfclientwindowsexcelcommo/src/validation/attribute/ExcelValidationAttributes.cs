/*
 * Validation attributes that each tie a property or class to one rule by overriding Validate to
 * call the matching method on ExcelValidationRules.Instance. Instance is read when the validation
 * runs, so it must be assigned before any attribute validates, and a replaced instance applies
 * from the next call onward. None of them may be applied twice to the same target.
 */
namespace oracle.adf.client.windows.excel.common.validation.attribute
{
    using System;
    using oracle.adf.client.windows.common_internal.validation;
    using oracle.adf.client.windows.common_internal.validation.attribute;
    using oracle.adf.client.windows.excel.common.compdef;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ShouldValidateInsertComponent : SupportsConfigValidationAttribute
    {
        /// <summary>
        /// Gives the base a delegate rather than a rule, and answers from the static check in
        /// ExcelValidationRules, which needs no assigned Instance. It returns true only for an
        /// editable column that does not reuse the update settings, inside a table that has insert
        /// rows enabled.
        /// </summary>
        private static bool Impl(ValidationContext ctx)
        {
            return ExcelValidationRules.ShouldValidateInsertComponent(ctx);
        }

        public ShouldValidateInsertComponent()
            : base(new SupportsConfigValidationAttribute.SupportsConfigValidationImpl(Impl))
        {
        }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class ClassExistsInWebAppAttribute : ValidationRuleAttribute
    {
        public ClassExistsInWebAppAttribute() { }

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.ClassExistsInWebApp( ctx ); }
    }

    /// <summary>
    /// Targets classes, as LegalExpressionAttribute, PageDefExistsAttribute and
    /// ValidBindingAttribute also do; the other attributes here target properties.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple=false )]
    public class LegalActionAttribute : ValidationRuleAttribute 
    {
        public LegalActionAttribute() {}

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.LegalAction( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class LegalClassAttribute : ValidationRuleAttribute 
   {
       public LegalClassAttribute() {}
    
       protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.LegalClass( ctx ); }
   }

    [AttributeUsage( AttributeTargets.Class, AllowMultiple=false )]
    public class LegalExpressionAttribute : ValidationRuleAttribute 
    {
        public LegalExpressionAttribute() {}

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.LegalExpression( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class LegalExpressionIdentifierAttribute : ValidationRuleAttribute 
    {
        public LegalExpressionIdentifierAttribute() {}

        protected override void Validate( ValidationContext ctx )  { ExcelValidationRules.Instance.LegalExpressionIdentifier( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class LegalWorksheetTitleAttribute : ValidationRuleAttribute 
    {
        public LegalWorksheetTitleAttribute() {}

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.LegalWorksheetTitle( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Class, AllowMultiple=false )]
    public class PageDefExistsAttribute : ValidationRuleAttribute 
    {
        public PageDefExistsAttribute() {}

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.PageDefExists( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class PageDefParamExistsAttribute : ValidationRuleAttribute 
    {
        public PageDefParamExistsAttribute() {}

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.PageDefParamExists( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class ProjectExistsAttribute : ValidationRuleAttribute 
    {
        public ProjectExistsAttribute() {}

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.ProjectExists( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Class, AllowMultiple=false )]
    public class ValidBindingAttribute : ValidationRuleAttribute 
    {
        public ValidBindingAttribute() { }

        /// <summary>
        /// Lets the place that applies the attribute choose the severity; the parameterless
        /// constructor keeps the base class default.
        /// </summary>
        public ValidBindingAttribute( ValidationSeverity sev )
            : base( sev )
        {
        }

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.ValidateControlBinding( ctx ); }
    }

    [AttributeUsage( AttributeTargets.Property, AllowMultiple=false )]
    public class WarnOnEmptyOutputTextValueAttribute : ValidationRuleAttribute 
    {
        /// <summary>
        /// Fixes the severity at WARNING, so this rule's findings are always reported as warnings.
        /// </summary>
        public WarnOnEmptyOutputTextValueAttribute()
            : base( ValidationSeverity.Warning )
        {
        }

        protected override void Validate( ValidationContext ctx ) { ExcelValidationRules.Instance.ValidateNonNullOutputTextValue( ctx ); }
    }
}
