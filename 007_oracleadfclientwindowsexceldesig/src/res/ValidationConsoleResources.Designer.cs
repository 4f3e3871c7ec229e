namespace oracle.adf.client.windows.excel.designtime.res {
    /// <summary>
    ///   Localized resources for the validation error panel
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ValidationConsoleResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ValidationConsoleResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.designtime.res.ValidationConsoleResources", typeof(ValidationConsoleResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CloseButton {
            get {
                return ResourceManager.GetString("CloseButton", resourceCulture);
            }
        }
        
        internal static string ColumnValueWorkbook {
            get {
                return ResourceManager.GetString("ColumnValueWorkbook", resourceCulture);
            }
        }
        
        internal static string ColumnValueWorksheet {
            get {
                return ResourceManager.GetString("ColumnValueWorksheet", resourceCulture);
            }
        }
        
        internal static string ComponentColumnHeader {
            get {
                return ResourceManager.GetString("ComponentColumnHeader", resourceCulture);
            }
        }
        
        internal static string CurrentErrorDetailsLabel {
            get {
                return ResourceManager.GetString("CurrentErrorDetailsLabel", resourceCulture);
            }
        }
        
        internal static string DescColumnHeader {
            get {
                return ResourceManager.GetString("DescColumnHeader", resourceCulture);
            }
        }
        
        internal static string ErrorIconText {
            get {
                return ResourceManager.GetString("ErrorIconText", resourceCulture);
            }
        }
        
        internal static string ErrorTooltip {
            get {
                return ResourceManager.GetString("ErrorTooltip", resourceCulture);
            }
        }
        
        internal static string FailureDetail {
            get {
                return ResourceManager.GetString("FailureDetail", resourceCulture);
            }
        }
        
        internal static string FailureDetail3 {
            get {
                return ResourceManager.GetString("FailureDetail3", resourceCulture);
            }
        }
        
        internal static string PropertyColumnHeader {
            get {
                return ResourceManager.GetString("PropertyColumnHeader", resourceCulture);
            }
        }
        
        internal static string RefreshButton {
            get {
                return ResourceManager.GetString("RefreshButton", resourceCulture);
            }
        }
        
        internal static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        internal static string WarningIconText {
            get {
                return ResourceManager.GetString("WarningIconText", resourceCulture);
            }
        }
        
        internal static string WarningTooltip {
            get {
                return ResourceManager.GetString("WarningTooltip", resourceCulture);
            }
        }
        
        internal static string WindowTitle {
            get {
                return ResourceManager.GetString("WindowTitle", resourceCulture);
            }
        }
        
        internal static string WorksheetColumnHeader {
            get {
                return ResourceManager.GetString("WorksheetColumnHeader", resourceCulture);
            }
        }
    }
}
