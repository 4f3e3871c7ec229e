using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.common_internal.res
{
    [GeneratedCode("oracle.adf.client.windows.dev.XmrGenerator", "3.1.3.0")]
    [ExcludeFromCodeCoverage]
    public static class CommonInternalErrors
    {
        internal static class ConfigurationValidationError
        {
            internal const string Code = "ADFDI-01001";
            internal const string Key = "ConfigurationValidationError";
            internal static string Text { get { return CommonInternalErrorResources.ConfigurationValidationError; } }
            internal static string GetMessage(params object[] args)
            {
                return Text.SafeFormat(args) + " " + "(" + Code + ")";
            }
        }



        internal static class ConfigurationValidationWarning
        {
            internal const string Code = "ADFDI-01002";
            internal const string Key = "ConfigurationValidationWarning";
            internal static string Text { get { return CommonInternalErrorResources.ConfigurationValidationWarning; } }
            internal static string GetMessage(params object[] args)
            {
                return Text.SafeFormat(args) + " " + "(" + Code + ")";
            }
        }
    }
}
