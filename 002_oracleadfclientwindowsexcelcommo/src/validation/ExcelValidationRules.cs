/*
 * Base class for the rule set that the validation attributes call through the static Instance. A
 * concrete subclass assigned to Instance must supply the project, page definition, action,
 * binding, parameter and expression checks. The identifier and class-name checks are provided here
 * and may be overridden, and the insert check is static, so it works even while Instance is unset.
 */
namespace oracle.adf.client.windows.excel.common.validation
{
    using System;
    using oracle.adf.client.windows.common_internal.validation;
    using oracle.adf.client.windows.common_internal.validation.rules;
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.res;
    using oracle.adf.client.windows.excel.common.uimetadata;

    public abstract class ExcelValidationRules
    {
        public virtual void LegalExpressionIdentifier( ValidationContext ctx )
        {
            GlobalRules.ValidateNonNull( ctx );
            // Rejects null first, then caps the value's length at 50.
            GlobalRules.MaxLength( ctx, 50 );
        }

        public virtual void LegalClass( ValidationContext ctx )
        {
            GlobalRules.ValidateNonNull( ctx );
            GlobalRules.MaxLength( ctx, 2000 );

            String value = ctx.Value.ToString();

            // Requires at least two dot-separated parts, none of them empty and none containing a
            // space. For example, "a.b.C" passes, while "Foo", "a..b" and "a.b C" fail; only the
            // space character is tested, not other whitespace.
            String [] parts = value.Split( '.' );
            if ( parts.Length < 2 )
                throw new ValidationException( ExcelValidationResources.IllegalJavaClassnameError );

            foreach( String part in parts )
            {
                if ( part.Length == 0 )
                    throw new ValidationException( ExcelValidationResources.IllegalJavaClassnameError );

                if ( part.IndexOf( ' ' ) != -1 )
                    throw new ValidationException( ExcelValidationResources.IllegalJavaClassnameError );
            }
        }

        /// <summary>
        /// Ensures that the class resolves to a class within the web.app.
        /// </summary>
        public virtual void ClassExistsInWebApp( ValidationContext ctx )
        {
        }

        /// <summary>
        /// Empty by default, so every title passes unless a subclass overrides this method.
        /// </summary>
        public virtual void LegalWorksheetTitle( ValidationContext ctx )
        {
        }

        /// <summary>
        /// Ensures that the project exists.
        /// </summary>
        public abstract void ProjectExists( ValidationContext ctx );

        /// <summary>
        /// Ensures that the PageDef artifact exists in the given project.
        /// </summary>
        public abstract void PageDefExists( ValidationContext ctx );

        /// <summary>
        /// Ensures the PageDef.xml actionBindings element contains an Action for the current RowAction, if any.
        /// </summary>
        public abstract void LegalAction( ValidationContext ctx );

        /// <summary>
        /// Ensures references to CompDef components work within the Excel workbooks
        /// </summary>
        public abstract void ValidateControlBinding( ValidationContext ctx );

        public abstract void ValidateControlBinding( PageDefFile pageDef, ControlBindingMD controlBinding );

        public abstract void PageDefParamExists( ValidationContext ctx );

        /// <summary>
        /// validate legality of expression
        /// </summary>
        /// <param name="ctx"></param>
        public abstract void LegalExpression( ValidationContext ctx );

        /// <summary>
        /// warn if output text value is null 
        /// </summary>
        public abstract void ValidateNonNullOutputTextValue( ValidationContext ctx );

        internal static bool ShouldValidateInsertComponent( ValidationContext ctx )
        {
            // Walks up from the current context to the nearest EditableColumn, then from that
            // column to its TableMetadata; any missing link returns false.
            ValidationContext columnCtx = ctx.LookupAncestorContext( typeof( EditableColumn ) );
            if ( columnCtx == null )
                return false;

            EditableColumn col = columnCtx.Value as EditableColumn;
            // Returns false when the column's insert reuses its update settings; the table check
            // that follows returns false when insert rows are disabled.
            if ( col == null || col.InsertUsesUpdate )
                return false;

            ValidationContext tableCtx = columnCtx.LookupAncestorContext( typeof( TableMetadata ) );
            if ( tableCtx == null )
                return false;

            TableMetadata table = tableCtx.Value as TableMetadata;
            if ( table == null || !table.Table.RowActions.InsertRowEnabled )
                return false;

            return true;
        }

        /// <summary>
        /// Protected, so an instance can come only from a subclass.
        /// </summary>
        protected ExcelValidationRules() {}

        public static ExcelValidationRules Instance
        {
            get { return s_instance; }

            set { s_instance = value; }
        }

        /// <summary>
        /// A single object for the whole process, created once, that callers can lock on.
        /// </summary>
        public static object Lock
        {
            get { return s_lock; }
        }

        private static readonly object s_lock = new object();
        private static ExcelValidationRules s_instance;
    }
}
