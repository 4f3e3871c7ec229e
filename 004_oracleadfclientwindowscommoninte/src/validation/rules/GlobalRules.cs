/*
 * Implements the checks behind the rule attributes as static methods. Each reads the value held by
 * a ValidationContext and, when the value breaks the rule, throws ValidationException with a
 * resource message filled with the parent type name, the property's display name and the rule
 * parameter. NoDuplicates and MinimumValue reuse the non-null check. A failure on a child property
 * points the exception's OverrideContext at the child. IsEnabled is a predicate, used as the
 * condition for SupportsConfigValidationIfEnabledAttribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using oracle.adf.client.windows.common_internal.res;
namespace oracle.adf.client.windows.common_internal.validation.rules
{
    public static class GlobalRules
    {
        public static void ValidateNonNull(ValidationContext ctx)
        {
            ValidateNonNull(ctx, null);
        }
        /// <summary>
        /// Fails on a null value (with the empty-collection message when the context is a
        /// collection), an empty string, or a collection with zero items. Any other value passes,
        /// unless childPropertyName is given; then the named property of the value is checked the
        /// same way through a child context.
        /// </summary>
        public static void ValidateNonNull(ValidationContext ctx, string childPropertyName)
        {
            object value = ctx.Value;
            if (value == null)
            {
                if (ctx.IsArrayType)
                {
                    throw new ValidationException(CommonValidationResources.NonEmptyArrayError,
                    new object[]{ctx.ParentObjectName, ctx.PropertyName, ctx.ObjectType.Name});
                }
                throw new ValidationException(CommonValidationResources.NonNullError,
                    new object[]{ctx.ParentObjectName, ctx.PropertyName});
            }
            if (value is string)
            {
                if (string.IsNullOrEmpty((string)value))
                {
                    throw new ValidationException(CommonValidationResources.NonNullError,
                        new object[] { ctx.ParentObjectName, ctx.PropertyName });
                }
            }
            else
            {
                if (ctx.IsArrayType)
                {
                    IList ilist = value as IList;
                    if (ilist.Count == 0)
                    {
                        throw new ValidationException(CommonValidationResources.NonEmptyArrayError,
                        new object[]{ctx.ParentObjectName, ctx.PropertyName, ctx.ObjectType.Name});
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(childPropertyName))
                    {
                        PropertyInfo pInfoChild = ctx.GetPropertyInfo(childPropertyName);
                        ValidationContext ctxChild = ctx.CreatePropertyContext(pInfoChild);
                        try
                        {
                            ValidateNonNull(ctxChild, null);
                        }
                        catch (ValidationException e)
                        {
                            // Repoints the failure at the child context, so it is reported against
                            // the child property rather than the owning object.
                            e.OverrideContext = ctxChild;
                            throw e;
                        }
                    }
                }
            }
        }

        public static bool IsNonNull(ValidationContext ctx)
        {
            try
            {
                ValidateNonNull(ctx, null);
            }
            catch (ValidationException)
            {
                return false;
            }
            return true;
        }

        public static void NoDuplicates(ValidationContext ctx, string childPropertyName)
        {
            // Requires a non-empty childPropertyName and a collection context, else argument
            // exceptions are thrown; a null or empty collection passes, leaving that case to
            // ValidateNonNull.
            if (string.IsNullOrEmpty(childPropertyName))
            {
                throw new ArgumentNullException("childPropertyName");
            }
            if (!ctx.IsArrayType)
            {
                throw new ArgumentException("property must be an array");
            }
            if (!IsNonNull(ctx))
            {
                return;
            }
            Int32 numItems = ctx.ItemCount, i;
            Dictionary<string, object> map = new Dictionary<string,object>(numItems);
            for (i = 0; i < numItems; i++)
            {
                ValidationContext itemCtx = ctx.CreateItemContext(i);
                PropertyInfo pInfoChild = itemCtx.GetPropertyInfo(childPropertyName);
                ValidationContext childCtx = itemCtx.CreatePropertyContext(pInfoChild);
                object value = childCtx.Value;
                // Items are compared by the string form of the child property, so a null and an
                // empty string count as equal; for values A, B, A the third item fails and is the
                // one reported through OverrideContext.
                string sValue = value == null ? string.Empty : value.ToString();
                if (map.ContainsKey(sValue))
                {
                    // duplicate entry - throw validation error
                    ValidationException ex = new ValidationException(CommonValidationResources.NoDuplicatesError,
                    new object[]{ctx.ParentObjectName, ctx.PropertyName, childPropertyName});
                    ex.OverrideContext = childCtx;
                    throw ex;
                }
                map[sValue] = null;
            }
        }

        public static void MaxLength(ValidationContext ctx, Int32 maxLength)
        {
            // Other values are measured by their ToString text, so with maxLength 5 the string
            // abcdef (length 6) fails, as does the integer 123456.
            object pValue = ctx.Value;
            if (pValue == null)
            {
                return;
            }
            string val = pValue.ToString();
            if (val.Length > maxLength)
            {
                throw new ValidationException(CommonValidationResources.MaxLengthError,
                    new object[]{ctx.ParentObjectName, ctx.PropertyName, maxLength.ToString()});
            }
        }

        public static void ExpectedValue(ValidationContext ctx, string expectedValue)
        {
            object pValue = ctx.Value;
            // Null is compared as an empty string, and the comparison is ordinal and
            // case-sensitive, so an expected value of true rejects a bool true, whose ToString is
            // True.
            string val = pValue == null ? string.Empty: pValue.ToString();
            if (!val.Equals(expectedValue))
            {
                throw new ValidationException(CommonValidationResources.ExpectedValueError,
                    new object[]{ctx.ParentObjectName, ctx.PropertyName, expectedValue});
            }
        }

        public static void MinimumValue(ValidationContext ctx, int minimumValue)
        {
            object pValue = ctx.Value;
            // Null or empty values fail here with the non-null message before any parsing is
            // tried.
            ValidateNonNull(ctx, null);
            int eval;
            if (pValue is Int32)
            {
                eval = (Int32)pValue;
            }
            else
            {
                // Non-integer values are parsed from their text; text such as abc raises
                // ArgumentException rather than a validation failure. With minimumValue 1, a value
                // of 0 or the text 0 fails.
                if (!Int32.TryParse(pValue.ToString(), out eval))
                {
                    throw new ArgumentException("property must be an integer");
                }
            }
            if (eval < minimumValue)
            {
                throw new ValidationException(CommonValidationResources.MinimumValueError,
                    new object[]{ctx.ParentObjectName, ctx.PropertyName, minimumValue});
            }
        }

        public static bool IsEnabled(ValidationContext ctx)
        {
            // A type without a public Enabled property, a null value, or an Enabled that is not a
            // bool all count as not enabled.
            PropertyInfo pInfo = ctx.GetPropertyInfo("Enabled");
            if (pInfo == null)
            {
                return false;
            }
            object pValue = ctx.GetPropertyValue(pInfo);
            return pValue is bool ? (bool)pValue : false;
        }
    }
}
