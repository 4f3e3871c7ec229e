using oracle.adf.client.windows.excel.common;

namespace oracle.adf.client.windows.excel.runtime.validation
{
    /// <summary>
    /// This interface is used to provide capability for performing data validations.
    /// Any component which requires data validation, must implement this interface.
    /// </summary>
    internal interface IValidateable
    {
        /// <summary>
        /// Invokes the component (the object that implemented this interface) to execute validation routine.
        /// </summary>
        /// <param name="result">
        /// DataValidationResult object to collect validation error messages.
        /// </param>
        /// <returns>
        /// Returns true if validation succeeds, returns false otherwise.
        /// </returns>
        bool Validate(DataValidationResult result);

        /// <summary>
        /// Invokes the component (the object that implemented this interface) to execute validation routine
        /// on the specified value.
        /// </summary>
        /// <param name="value">
        /// The value as an object which is to be validated.
        /// </param>
        /// <param name="result">
        /// Optional DataValidationResult object to collect validation error messages.
        /// If null, the caller does not need a list of validation results.
        /// </param>
        /// <returns>
        /// Returns true if validation succeeds, returns false otherwise.
        /// </returns>
        bool Validate(object value, DataValidationResult result);
    }
}
