using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;

namespace oracle.adf.client.windows.excel.runtime.validation
{
    /// <summary>
    /// This interface is used to provide capability of performing data validation on a given value.
    /// </summary>
    internal interface IDataValidator
    {
        /// <summary>
        /// Validates given value for the specified attribute definition.
        /// </summary>
        /// <param name="attrDef">
        /// Attribute definition against which the value is to be validated.
        /// </param>
        /// <param name="value">
        /// The object whose value is to be tested for data validation.
        /// </param>
        /// <param name="result">
        /// Optional DataValidationResult object to collect validation error messages.
        /// If null, the caller does not need a list of validation results.
        /// </param>
        /// <returns>
        /// Returns true if validation succeeds, returns false otherwise.
        /// </returns>
        bool Validate(AttributeDef attrDef, object value, DataValidationResult result = null);
    }
}
