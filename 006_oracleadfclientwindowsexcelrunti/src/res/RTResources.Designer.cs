namespace oracle.adf.client.windows.excel.runtime.res {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class RTResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RTResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.runtime.res.RTResources", typeof(RTResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clearing the filters of worksheet {0} before {1}..
        /// </summary>
        internal static string ClearWorksheetFilters {
            get {
                return ResourceManager.GetString("ClearWorksheetFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version Mismatch.
        /// </summary>
        internal static string ClientServerMismatchCaption {
            get {
                return ResourceManager.GetString("ClientServerMismatchCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client version: {0} Server: {1} Server version: {2} Compared precision: {3}.
        /// </summary>
        internal static string ClientServerMismatchDetails {
            get {
                return ResourceManager.GetString("ClientServerMismatchDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invoke Action Set.
        /// </summary>
        internal static string ContextMenuInvokeActionSet {
            get {
                return ResourceManager.GetString("ContextMenuInvokeActionSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No action set is defined for the selected cell..
        /// </summary>
        internal static string ContextMenuInvokeActionSetNotFound {
            get {
                return ResourceManager.GetString("ContextMenuInvokeActionSetNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starting {0} runtime, version {1}, workbook {2}..
        /// </summary>
        internal static string ControllerInitBanner {
            get {
                return ResourceManager.GetString("ControllerInitBanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The add-in component is not installed. Download it from {0}?.
        /// </summary>
        internal static string DownloadVbafeAddinWindowPrompt {
            get {
                return ResourceManager.GetString("DownloadVbafeAddinWindowPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download Add-in Component.
        /// </summary>
        internal static string DownloadVbafeAddinWindowTitle {
            get {
                return ResourceManager.GetString("DownloadVbafeAddinWindowTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose a date.
        /// </summary>
        internal static string InputDateDialogText {
            get {
                return ResourceManager.GetString("InputDateDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Login successful: {0}.
        /// </summary>
        internal static string LoginSuccessful {
            get {
                return ResourceManager.GetString("LoginSuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid control binding expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidControlBindingExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidControlBindingExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid table attribute expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidTableAttributeExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidTableAttributeExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid table column expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidTableColumnExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidTableColumnExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid table component expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidTableComponentExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidTableComponentExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unrecognized expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidUnrecognizableExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidUnrecognizableExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid workbook expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidWorkbookExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidWorkbookExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid workbook parameter id: {0}.
        /// </summary>
        internal static string MsgWarningInvalidWorkbookParameterId {
            get {
                return ResourceManager.GetString("MsgWarningInvalidWorkbookParameterId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid worksheet expression part: {0}.
        /// </summary>
        internal static string MsgWarningInvalidWorksheetExpressionPart {
            get {
                return ResourceManager.GetString("MsgWarningInvalidWorksheetExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to read or write the runtime user settings..
        /// </summary>
        internal static string MsgWarningRuntimeUserSettingsIssue {
            get {
                return ResourceManager.GetString("MsgWarningRuntimeUserSettingsIssue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The table action failed..
        /// </summary>
        internal static string TableActionFailed {
            get {
                return ResourceManager.GetString("TableActionFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The number of rows exceeds the row limit..
        /// </summary>
        internal static string TableRowLimitWarning {
            get {
                return ResourceManager.GetString("TableRowLimitWarning", resourceCulture);
            }
        }
    }
}
