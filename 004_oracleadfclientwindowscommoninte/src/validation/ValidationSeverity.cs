/*
 * Levels of validation result: none, error or warning.
 */
namespace oracle.adf.client.windows.common_internal.validation
{
    public enum ValidationSeverity
    {
        None = 0,
        Error = 1,
        Warning = 2
    }
}
