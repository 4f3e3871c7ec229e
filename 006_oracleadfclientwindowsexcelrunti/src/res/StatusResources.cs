namespace oracle.adf.client.windows.excel.runtime.res
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;


    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode]
    internal class StatusResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal StatusResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("oracle.adf.client.windows.excel.runtime.res.StatusResources", typeof(StatusResources).Assembly);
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

        internal static string AutoRowRefreshProgressMessage =>
            ResourceManager.GetString("AutoRowRefreshProgressMessage", resourceCulture);

        internal static string AutoRowRefreshProgressTitle =>
            ResourceManager.GetString("AutoRowRefreshProgressTitle", resourceCulture);

        internal static string DataEntryValidationProgressMessage =>
            ResourceManager.GetString("DataEntryValidationProgressMessage", resourceCulture);

        internal static string DataEntryValidationProgressTitle =>
            ResourceManager.GetString("DataEntryValidationProgressTitle", resourceCulture);

        internal static string MainMessage =>
            ResourceManager.GetString("MainMessage", resourceCulture);

        internal static string OperationCanceled =>
            ResourceManager.GetString("OperationCanceled", resourceCulture);

        internal static string ServerAction =>
            ResourceManager.GetString("ServerAction", resourceCulture);

        internal static string TableDelete =>
            ResourceManager.GetString("TableDelete", resourceCulture);

        internal static string TableDownload =>
            ResourceManager.GetString("TableDownload", resourceCulture);

        internal static string TableUpload =>
            ResourceManager.GetString("TableUpload", resourceCulture);

        internal static string WorksheetDownSync =>
            ResourceManager.GetString("WorksheetDownSync", resourceCulture);

        internal static string WorksheetUpSync =>
            ResourceManager.GetString("WorksheetUpSync", resourceCulture);
    }
}
