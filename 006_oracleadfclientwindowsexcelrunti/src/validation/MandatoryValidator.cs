/*
 * Checks that a mandatory attribute received a non-blank value, adds an error message to the
 * optional result when it did not, and returns whether the value passed.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.validation
{
    /// <summary>
    /// Manadatory validator
    /// </summary>
    sealed class MandatoryValidator : IDataValidator
    {
        #region Public membe

        public bool Validate(
            AttributeDef attrDef, 
            object value, 
            DataValidationResult result)
        {
            // A non-mandatory attribute always passes. Otherwise a null value fails, and so does a
            // value whose ToString text is empty or only whitespace: "  " fails while 0 passes.
            bool valid = !attrDef.Mandatory || 
                (value!=null && !string.IsNullOrWhiteSpace(value.ToString()));

            if (!valid && result!=null)
            {
                result.Add(new DataValidationMessage(
                    DataValidationResources.MandatoryAttributeEmpty,
                    DataValidationResources.MandatoryAttributeEmptyAction,
                    DataValidationMessage.MessageLevel.ERROR));

                Logger.CommonLogger.LogVerbose(
                    "Missing value for mandatory attribute: {0}", attrDef.Label);
            }

            return valid;
        }
        #endregion
    }
}
