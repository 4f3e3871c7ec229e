using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.res;

namespace oracle.adf.client.windows.common_internal.validation.rules {
    /// <summary>
    /// This class provides validation rules that should be applicable 
    /// for all environments.
    /// </summary>
    public static class GlobalRules {
        /// <summary>
        /// For the given validation rule, validates that the property value is non null - throws
        /// an exception if the value is null.
        /// </summary>
        /// <param name="ctx">The current validation context</param>
        public static void ValidateNonNull(ValidationContext ctx) {
            ValidateNonNull(ctx, null);
        }

        /// <summary>
        /// For the given validation context, validates that the property value is
        /// non null - throws an exception if the value is null.  If the chilPropertyName
        /// is specified, this method will validate that the given child
        /// which be a child property of the current property is specified.
        /// This allows for instance to validate that a property of type Dog
        /// has its child property Name specified.
        /// </summary>
        /// <param name="ctx">The validation context</param>
        /// <param name="childPropertyName">The name of the child property to further validate.</param>
        public static void ValidateNonNull(ValidationContext ctx, string childPropertyName) {
            var val = ctx.Value;
            //if this property is null - and the strategy is to check for non null
            if (val == null) {
                if (ctx.IsArrayOrListType) {
                    throw new ValidationException(
                        CommonValidationResources.NonEmptyArrayError,
                        ctx.ParentObjectName, ctx.PropertyName, ctx.ObjectTypeName);
                }
                throw new ValidationException(
                    CommonValidationResources.NonNullError,
                    ctx.ParentObjectName, ctx.PropertyName);
            } else {
                //if this object is a string and is empty
                if (val is string) {
                    if (string.IsNullOrEmpty((string)val)) {
                        throw new ValidationException(
                            CommonValidationResources.NonNullError,
                            ctx.ParentObjectName, ctx.PropertyName);
                    }
                } else if (ctx.IsArrayOrListType) {
                    if ((val as System.Collections.IList).Count == 0) {
                        throw new ValidationException(
                            CommonValidationResources.NonEmptyArrayError,
                            ctx.ParentObjectName, ctx.PropertyName, ctx.ObjectTypeName);
                    }
                } else if (!string.IsNullOrEmpty(childPropertyName)) {
                    //validate that this child context is valid.
                    var pInfo = ctx.GetPropertyInfo(childPropertyName);
                    var cCtx = ctx.CreatePropertyContext(pInfo);
                    try {
                        ValidateNonNull(cCtx, null);
                    } catch (ValidationException e) {
                        //override validation exception hold the context of the child property
                        //has failed so that reporting indicates the child context - which is more meaningful
                        e.OverrideContext = cCtx;
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the 'property' is not null.  This is the same a 
        /// validating non null in all contexts except in the case of a 
        /// non-empty list or string
        /// </summary>
        /// <param name='ctx'>The validation context</param>
        /// <returns>True if non null context, false otherwise</returns>
        public static bool IsNonNull(ValidationContext ctx) {
            try {
                ValidateNonNull(ctx, null);
                return true;
            } catch (ValidationException) {
                return false;
            }
        }

        /// <summary>
        /// For each item in the validation context, validates that the 
        /// childPropertyName child does not contain a duplicate value amongst other items.
        /// </summary>
        /// <param name="ctx">The validation context to use</param>
        /// <param name="childPropertyName">The name of the 
        /// valid child context to use.</param>
        public static void NoDuplicates(ValidationContext ctx, string childPropertyName) {
            if (string.IsNullOrEmpty(childPropertyName)) {
                throw new System.ArgumentNullException("childPropertyName");
            }
            if (!ctx.IsArrayOrListType) {
                throw new System.ArgumentException("property must be an array");
            }

            //if the container list is null - there can be no duplicates
            if (!IsNonNull(ctx)) {
                return;
            }

            var childCount = ctx.ItemCount;
            var lst = new Dictionary<string, object>(childCount);
            for (var i = 0; i < childCount; i++) {
                var iCtx = ctx.CreateItemContext(i);
                var pInfo = iCtx.GetPropertyInfo(childPropertyName);
                var pCtx = iCtx.CreatePropertyContext(pInfo);
                var val = pCtx.Value;
                var str = val == null ? string.Empty : val.ToString();
                if (lst.ContainsKey(str)) {
                    throw new ValidationException(
                        CommonValidationResources.NoDuplicatesError,
                        ctx.ParentObjectName, ctx.PropertyName, childPropertyName) {
                        OverrideContext = pCtx
                    };
                }
                lst[str] = null;
            }
        }

        /// <summary>
        /// Validates the context value to ensure it is not longer than maxLength.
        /// </summary>
        /// <param name="ctx">The current validation context</param>
        /// <param name="maxLength">The maximum length to allow for a string property.
        /// </param>
        public static void ValidateMaxLength(ValidationContext ctx, int maxLength) {
            var val = ctx.Value;
            if (val == null) {
                return;
            }
            if (val.ToString().Length > maxLength) {
                throw new ValidationException(
                    CommonValidationResources.MaxLengthError,
                    ctx.ParentObjectName, ctx.PropertyName, maxLength.ToString());
            }
        }

        /// <summary>
        /// Validates that the given property matches the expected value
        /// </summary>
        /// <param name="ctx">The current validation context</param>
        /// <param name="expectedValue">The value to compare against.</param>
        public static void ValidateExpectedValue(ValidationContext ctx, string expectedValue) {
            var val = ctx.Value;
            var str = val == null ? string.Empty : val.ToString();
            if (!str.Equals(expectedValue)) {
                throw new ValidationException(
                    CommonValidationResources.ExpectedValueError,
                    ctx.ParentObjectName, ctx.PropertyName, expectedValue);
            }
        }

        /// <summary>
        /// This method validates that the current property is an 
        /// integer and that its value is not less than a given value.
        /// </summary>
        /// <param name="ctx">The current validation context</param>
        /// <param name="minimumValue">The minimum allowable value.</param>
        public static void ValidateMinimumValue(ValidationContext ctx, int minimumValue) {
            var val = ctx.Value;
            ValidateNonNull(ctx, null);
            var value = 0;
            if (val is int) {
                value = (int)val;
            } else if (!int.TryParse(val.ToString(), out value)) {
                throw new System.ArgumentException("property must be an integer");
            }
            if (value < minimumValue) {
                throw new ValidationException(
                    CommonValidationResources.MinimumValueError,
                    ctx.ParentObjectName, ctx.PropertyName, minimumValue);
            }
        }

        /// <summary>
        /// Determines whether or not the Enabled flag is true for the current productinfo
        /// </summary>
        /// <param name="ctx">The current validation context</param>
        /// <returns>True if the property is enabled.</returns>
        public static bool IsEnabled(ValidationContext ctx) {
            var pInfo = ctx.GetPropertyInfo("Enabled");
            if (pInfo == null) {
                return false;
            }
            var uVal = ctx.GetPropertyValue(pInfo);
            if (!(uVal is bool)) {
                return false;
            }
            return (bool)uVal;
        }
    }
}
