// This is a generated file created by the Xmr XmrGenerator tool.

using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common;


namespace oracle.adf.client.windows.excel.designtime.res
{
    #region Resource definitions

    [ExcludeFromCodeCoverage]
    [GeneratedCodeAttribute("oracle.adf.client.windows.dev.XmrGenerator", "3.1.3.0")]
    public static class DTErrors
    {
        internal static class ErrorPagedefsMissingRoot
        {
            internal const string Code = "ADFDI-05002";
            internal const string Key = "ErrorPagedefsMissingRoot";

            internal static string Text {
                get { return DTErrorResources.ErrorPagedefsMissingRoot; }
            }

            internal static string GetMessage(params object[] args)
            {
                return StringHelper.SafeFormat(Text, args) + " (" + Code + ")";
            }
        }

        internal static class WarningAuthoringPaneComponentexists
        {
            internal const string Code = "ADFDI-05006";
            internal const string Key = "WarningAuthoringPaneComponentexists";

            internal static string Text {
                get { return DTErrorResources.WarningAuthoringPaneComponentexists; }
            }

            internal static string GetMessage(params object[] args)
            {
                return StringHelper.SafeFormat(Text, args) + " (" + Code + ")";
            }
        }

        internal static class WarningPagedefsFileNotFound
        {
            internal const string Code = "ADFDI-05012";
            internal const string Key = "WarningPagedefsFileNotFound";

            internal static string Text {
                get { return DTErrorResources.WarningPagedefsFileNotFound; }
            }

            internal static string GetMessage(params object[] args)
            {
                return StringHelper.SafeFormat(Text, args) + " (" + Code + ")";
            }
        }

        internal static class WarningPagedefsFileNotSelected
        {
            internal const string Code = "ADFDI-05013";
            internal const string Key = "WarningPagedefsFileNotSelected";

            internal static string Text {
                get { return DTErrorResources.WarningPagedefsFileNotSelected; }
            }

            internal static string Message {
                get { return Text + " (" + Code + ")"; }
            }
        }

        
        #region Exception Definitions

        /// <summary>
        /// ADFDI-05016: Workbook settings element not found in configuration file.
        /// </summary>
        internal sealed class WorkbookSettingsMissingException : XmrException
        {
            internal const string Code = "ADFDI-05016";
            internal const string Key = "WorkbookSettingsMissing";

            internal WorkbookSettingsMissingException(params object[] args) : this(null, args) {}

            internal WorkbookSettingsMissingException(Exception inner, params object[] args) : base(Code, Text, inner, args) {}

            internal static string Text {
                get { return DTErrorResources.WorkbookSettingsMissing; }
            }
        }

        internal static class ComponentOverlapError
        {
            internal const string Code = "ADFDI-05019";
            internal const string Key = "ComponentOverlapError";

            internal static string Text {
                get { return DTErrorResources.ComponentOverlapError; }
            }

            internal static string Message {
                get { return Text + " (" + Code + ")"; }
            }
        }

        /// <summary>
        /// ADFDI-05021: Unable to open save location '%1'.
        /// </summary>
        internal sealed class PublishDestinationOpenException : XmrException
        {
            internal const string Code = "ADFDI-05021";
            internal const string Key = "PublishDestinationOpen";

            internal PublishDestinationOpenException(params object[] args) : this(null, args) {}

            internal PublishDestinationOpenException(Exception inner, params object[] args) : base(Code, Text, inner, args) {}

            internal static string Text {
                get { return DTErrorResources.PublishDestinationOpen; }
            }
        }

        /// <summary>
        /// ADFDI-05022: Unable to publish the workbook.
        /// </summary>
        internal sealed class UnexpectedPublishException : XmrException
        {
            internal const string Code = "ADFDI-05022";
            internal const string Key = "UnexpectedPublish";

            internal UnexpectedPublishException(params object[] args) : this(null, args) {}

            internal UnexpectedPublishException(Exception inner, params object[] args) : base(Code, Text, inner, args) {}

            internal static string Text {
                get { return DTErrorResources.UnexpectedPublish; }
            }
        }

        /// <summary>
        /// ADFDI-05023: Publish File Name '%1' does not match with the application currently opened '%2'.
        /// </summary>
        internal sealed class PublishedWorkbookExtensionMismatchException : XmrException
        {
            internal const string Code = "ADFDI-05023";
            internal const string Key = "PublishedWorkbookExtensionMismatch";

            internal PublishedWorkbookExtensionMismatchException(params object[] args) : this(null, args) {}

            internal PublishedWorkbookExtensionMismatchException(Exception inner, params object[] args) : base(Code, Text, inner, args) {}

            internal static string Text {
                get { return DTErrorResources.PublishedWorkbookExtensionMismatch; }
            }
        }

        /// <summary>
        /// ADFDI-05024: The application is not in an editable state to be saved as an editable document.
        /// </summary>
        internal sealed class PublishFormatUnsupportedException : XmrException
        {
            internal const string Code = "ADFDI-05024";
            internal const string Key = "PublishFormatUnsupported";

            internal PublishFormatUnsupportedException() : this(null) {}

            internal PublishFormatUnsupportedException(Exception inner) : base(Code, Text, inner) {}

            internal static string Text {
                get { return DTErrorResources.PublishFormatUnsupported; }
            }
        }

        /// <summary>
        /// ADFDI-05025: Publish target file path '%1' exceeds the maximum allowable '%2' characters.
        /// </summary>
        internal sealed class PublishTargetPathTooLongException : XmrException
        {
            internal const string Code = "ADFDI-05025";
            internal const string Key = "PublishTargetPathTooLong";

            internal PublishTargetPathTooLongException(params object[] args) : this(null, args) {}

            internal PublishTargetPathTooLongException(Exception inner, params object[] args) : base(Code, Text, inner, args) {}

            internal static string Text {
                get { return DTErrorResources.PublishTargetPathTooLong; }
            }
        }

        /// <summary>
        /// ADFDI-05026: Unable to publish the workbook to the selected save-as location.
        /// </summary>
        internal sealed class CustomizableWorkbookPublishDestinationInvalidException : XmrException
        {
            internal const string Code = "ADFDI-05026";
            internal const string Key = "CustomizableWorkbookPublishDestinationInvalid";

            internal CustomizableWorkbookPublishDestinationInvalidException(params object[] args) : this(null, args) {}

            internal CustomizableWorkbookPublishDestinationInvalidException(Exception inner, params object[] args) : base(Code, Text, inner, args) {}

            internal static string Text {
                get { return DTErrorResources.CustomizableWorkbookPublishDestinationInvalid; }
            }
        }

        /// <summary>
        /// ADFDI-05027: Unable to load the customization file %1. Error: 2%. Refer to the respective Log file for more details.
        /// </summary>
        internal static class DataBindingRegistryFileLoadingFailure
        {
            internal const string Code = "ADFDI-05027";
            internal const string Key = "DataBindingRegistryFileLoadingFailure";

            internal static string Text {
                get { return DTErrorResources.DataBindingRegistryFileLoadingFailure; }
            }

            internal static string Message {
                get { return Text + " (" + Code + ")"; }
            }
        }
        #endregion

    }

    #endregion
}
