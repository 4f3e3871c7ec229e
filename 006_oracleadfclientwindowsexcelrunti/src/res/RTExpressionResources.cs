namespace oracle.adf.client.windows.excel.runtime.res
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;


    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode]
    internal class RTExpressionResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal RTExpressionResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("oracle.adf.client.windows.excel.runtime.res.RTExpressionResources", typeof(RTExpressionResources).Assembly);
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

        internal static string Changed =>
            ResourceManager.GetString("Changed", resourceCulture);

        internal static string COMPONENTS_TABLE_CHANGED_COL_LABEL =>
            ResourceManager.GetString("COMPONENTS_TABLE_CHANGED_COL_LABEL", resourceCulture);

        internal static string COMPONENTS_TABLE_FLAGGED_COL_LABEL =>
            ResourceManager.GetString("COMPONENTS_TABLE_FLAGGED_COL_LABEL", resourceCulture);

        internal static string COMPONENTS_TABLE_ROWKEY_COL_LABEL =>
            ResourceManager.GetString("COMPONENTS_TABLE_ROWKEY_COL_LABEL", resourceCulture);

        internal static string COMPONENTS_TABLE_STATUS_COL_LABEL =>
            ResourceManager.GetString("COMPONENTS_TABLE_STATUS_COL_LABEL", resourceCulture);

        internal static string DIALOGS_ACTION_ALERT_FAILURE_PROMPT =>
            ResourceManager.GetString("DIALOGS_ACTION_ALERT_FAILURE_PROMPT", resourceCulture);

        internal static string DIALOGS_ACTION_ALERT_SUCCESS_PROMPT =>
            ResourceManager.GetString("DIALOGS_ACTION_ALERT_SUCCESS_PROMPT", resourceCulture);

        internal static string DIALOGS_ACTION_CONFIRM_PROMPT =>
            ResourceManager.GetString("DIALOGS_ACTION_CONFIRM_PROMPT", resourceCulture);

        internal static string DIALOGS_ACTION_TITLE =>
            ResourceManager.GetString("DIALOGS_ACTION_TITLE", resourceCulture);

        internal static string DIALOGS_CANCEL_BUTTON_LABEL =>
            ResourceManager.GetString("DIALOGS_CANCEL_BUTTON_LABEL", resourceCulture);

        internal static string DIALOGS_OK_BUTTON_LABEL =>
            ResourceManager.GetString("DIALOGS_OK_BUTTON_LABEL", resourceCulture);

        internal static string Download =>
            ResourceManager.GetString("Download", resourceCulture);

        internal static string Flagged =>
            ResourceManager.GetString("Flagged", resourceCulture);

        internal static string Key =>
            ResourceManager.GetString("Key", resourceCulture);

        internal static string ROWLIMIT_WARNINGS_MESSAGE_1 =>
            ResourceManager.GetString("ROWLIMIT_WARNINGS_MESSAGE_1", resourceCulture);

        internal static string Status =>
            ResourceManager.GetString("Status", resourceCulture);

        internal static string STATUS_MESSAGE_PROMPT =>
            ResourceManager.GetString("STATUS_MESSAGE_PROMPT", resourceCulture);

        internal static string TOOLBAR_MENU_CMD_ABOUT =>
            ResourceManager.GetString("TOOLBAR_MENU_CMD_ABOUT", resourceCulture);

        internal static string TOOLBAR_MENU_CMD_CLEARDATA =>
            ResourceManager.GetString("TOOLBAR_MENU_CMD_CLEARDATA", resourceCulture);

        internal static string TOOLBAR_MENU_CMD_EDITOPTIONS =>
            ResourceManager.GetString("TOOLBAR_MENU_CMD_EDITOPTIONS", resourceCulture);

        internal static string TOOLBAR_MENU_CMD_LOGIN =>
            ResourceManager.GetString("TOOLBAR_MENU_CMD_LOGIN", resourceCulture);

        internal static string TOOLBAR_MENU_CMD_LOGOUT =>
            ResourceManager.GetString("TOOLBAR_MENU_CMD_LOGOUT", resourceCulture);

        internal static string TOOLBAR_MENU_TITLE =>
            ResourceManager.GetString("TOOLBAR_MENU_TITLE", resourceCulture);

        internal static string Upload =>
            ResourceManager.GetString("Upload", resourceCulture);
    }
}
