namespace oracle.adf.client.windows.excel.runtime.res
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;


    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode]
    internal class RTOverrideResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal RTOverrideResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("oracle.adf.client.windows.excel.runtime.res.RTOverrideResources", typeof(RTOverrideResources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string CLEARDATA_CONFIRM_PROMPT =>
            ResourceManager.GetString("CLEARDATA_CONFIRM_PROMPT", resourceCulture);

        internal static string CLEARDATA_CONFIRM_TITLE =>
            ResourceManager.GetString("CLEARDATA_CONFIRM_TITLE", resourceCulture);

        internal static string COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT =>
            ResourceManager.GetString("COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT", resourceCulture);

        internal static string COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE =>
            ResourceManager.GetString("COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE", resourceCulture);

        internal static string DOWNLOAD_OVERWRITE_PROMPT =>
            ResourceManager.GetString("DOWNLOAD_OVERWRITE_PROMPT", resourceCulture);

        internal static string DOWNLOAD_OVERWRITE_TITLE =>
            ResourceManager.GetString("DOWNLOAD_OVERWRITE_TITLE", resourceCulture);

        internal static string INITIALIZE_OVERWRITE_PROMPT =>
            ResourceManager.GetString("INITIALIZE_OVERWRITE_PROMPT", resourceCulture);

        internal static string INITIALIZE_OVERWRITE_TITLE =>
            ResourceManager.GetString("INITIALIZE_OVERWRITE_TITLE", resourceCulture);

        internal static string LOGOUT_STATUS_PROMPT =>
            ResourceManager.GetString("LOGOUT_STATUS_PROMPT", resourceCulture);

        internal static string LOGOUT_STATUS_TITLE =>
            ResourceManager.GetString("LOGOUT_STATUS_TITLE", resourceCulture);

        internal static string MESSAGE_DETAILS_HELP_LABEL =>
            ResourceManager.GetString("MESSAGE_DETAILS_HELP_LABEL", resourceCulture);

        internal static string MESSAGE_DETAILS_NONE =>
            ResourceManager.GetString("MESSAGE_DETAILS_NONE", resourceCulture);

        internal static string MESSAGE_DETAILS_PARSE_FAILURE =>
            ResourceManager.GetString("MESSAGE_DETAILS_PARSE_FAILURE", resourceCulture);

        internal static string MESSAGE_DETAILS_ROW_PROMPT =>
            ResourceManager.GetString("MESSAGE_DETAILS_ROW_PROMPT", resourceCulture);

        internal static string MESSAGE_DETAILS_ROW_TITLE =>
            ResourceManager.GetString("MESSAGE_DETAILS_ROW_TITLE", resourceCulture);

        internal static string MESSAGE_DETAILS_TABLE_PROMPT =>
            ResourceManager.GetString("MESSAGE_DETAILS_TABLE_PROMPT", resourceCulture);

        internal static string MESSAGE_DETAILS_TABLE_TITLE =>
            ResourceManager.GetString("MESSAGE_DETAILS_TABLE_TITLE", resourceCulture);

        internal static string MESSAGE_DETAILS_WORKSHEET_PROMPT =>
            ResourceManager.GetString("MESSAGE_DETAILS_WORKSHEET_PROMPT", resourceCulture);

        internal static string MESSAGE_DETAILS_WORKSHEET_TITLE =>
            ResourceManager.GetString("MESSAGE_DETAILS_WORKSHEET_TITLE", resourceCulture);

        internal static string MESSAGE_LABEL_DEFAULT_CONTEXT =>
            ResourceManager.GetString("MESSAGE_LABEL_DEFAULT_CONTEXT", resourceCulture);

        internal static string MESSAGE_LABEL_FAILED_1 =>
            ResourceManager.GetString("MESSAGE_LABEL_FAILED_1", resourceCulture);

        internal static string ROWLIMIT_WARNINGS_TITLE =>
            ResourceManager.GetString("ROWLIMIT_WARNINGS_TITLE", resourceCulture);

        internal static string SETTINGS_CONFIRM_PROMPT =>
            ResourceManager.GetString("SETTINGS_CONFIRM_PROMPT", resourceCulture);

        internal static string SETTINGS_CONFIRM_TITLE =>
            ResourceManager.GetString("SETTINGS_CONFIRM_TITLE", resourceCulture);

        internal static string SETTINGS_EDIT_PROMPT =>
            ResourceManager.GetString("SETTINGS_EDIT_PROMPT", resourceCulture);

        internal static string SETTINGS_EDIT_TITLE =>
            ResourceManager.GetString("SETTINGS_EDIT_TITLE", resourceCulture);

        internal static string TABLE_COMMIT_FAILED_1 =>
            ResourceManager.GetString("TABLE_COMMIT_FAILED_1", resourceCulture);

        internal static string TABLE_COMMIT_FAILURE_DETAILS_2 =>
            ResourceManager.GetString("TABLE_COMMIT_FAILURE_DETAILS_2", resourceCulture);

        internal static string TABLE_DELETE_ROW_FAILURE =>
            ResourceManager.GetString("TABLE_DELETE_ROW_FAILURE", resourceCulture);

        internal static string TABLE_DOWNLOAD_FAILURE =>
            ResourceManager.GetString("TABLE_DOWNLOAD_FAILURE", resourceCulture);

        internal static string TABLE_DOWNLOAD_FLAGGED_FAILURE =>
            ResourceManager.GetString("TABLE_DOWNLOAD_FLAGGED_FAILURE", resourceCulture);

        internal static string TABLE_DOWNLOAD_FOR_INSERT_FAILURE =>
            ResourceManager.GetString("TABLE_DOWNLOAD_FOR_INSERT_FAILURE", resourceCulture);

        internal static string TABLE_DOWNLOAD_ROW_FAILURE =>
            ResourceManager.GetString("TABLE_DOWNLOAD_ROW_FAILURE", resourceCulture);

        internal static string TABLE_ROW_KEY_VALUE_INVALID =>
            ResourceManager.GetString("TABLE_ROW_KEY_VALUE_INVALID", resourceCulture);

        internal static string TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE =>
            ResourceManager.GetString("TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE", resourceCulture);

        internal static string TABLE_UPLOAD_RECORD_NOT_FOUND =>
            ResourceManager.GetString("TABLE_UPLOAD_RECORD_NOT_FOUND", resourceCulture);

        internal static string TABLE_UPLOAD_ROW_INSERT_FAILURE =>
            ResourceManager.GetString("TABLE_UPLOAD_ROW_INSERT_FAILURE", resourceCulture);

        internal static string TABLE_UPLOAD_ROW_INSERT_SUCCESS =>
            ResourceManager.GetString("TABLE_UPLOAD_ROW_INSERT_SUCCESS", resourceCulture);

        internal static string TABLE_UPLOAD_ROW_UPDATE_FAILURE =>
            ResourceManager.GetString("TABLE_UPLOAD_ROW_UPDATE_FAILURE", resourceCulture);

        internal static string TABLE_UPLOAD_ROW_UPDATE_SUCCESS =>
            ResourceManager.GetString("TABLE_UPLOAD_ROW_UPDATE_SUCCESS", resourceCulture);

        internal static string UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL =>
            ResourceManager.GetString("UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL", resourceCulture);

        internal static string UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL =>
            ResourceManager.GetString("UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL", resourceCulture);

        internal static string UPLOAD_OPTIONS_TITLE =>
            ResourceManager.GetString("UPLOAD_OPTIONS_TITLE", resourceCulture);

        internal static string UPLOAD_STATUS_NO_UPDATES =>
            ResourceManager.GetString("UPLOAD_STATUS_NO_UPDATES", resourceCulture);
    }
}
