namespace oracle.adf.client.windows.excel.runtime.res {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class RTErrorResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RTErrorResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.runtime.res.RTErrorResources", typeof(RTErrorResources).Assembly);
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
        ///   Looks up a localized string similar to Problem with part of a field expression: {0}.
        /// </summary>
        internal static string BindExpressionPart {
            get {
                return ResourceManager.GetString("BindExpressionPart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to set readonly field as part of field expression.
        /// </summary>
        internal static string CannotSetReadOnlyExpression {
            get {
                return ResourceManager.GetString("CannotSetReadOnlyExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The add-in client is a version later than the server.
        /// </summary>
        internal static string ClientServerVersionMismatch {
            get {
                return ResourceManager.GetString("ClientServerVersionMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabling clientSideClose on binding {0} could corrupt the document.
        /// </summary>
        internal static string ClientSideCloseDisabledWarning {
            get {
                return ResourceManager.GetString("ClientSideCloseDisabledWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Problem while writing data to Excel for {0}.
        /// </summary>
        internal static string ComponentWriteDataToSheetError {
            get {
                return ResourceManager.GetString("ComponentWriteDataToSheetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Method ({0}) is not found in control ({1}).
        /// </summary>
        internal static string ComponentsMethodNotFound {
            get {
                return ResourceManager.GetString("ComponentsMethodNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading data failed.
        /// </summary>
        internal static string DownloadFailed {
            get {
                return ResourceManager.GetString("DownloadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table structure changed for flagged table named {0}.
        /// </summary>
        internal static string DownloadFlaggedTableStructureChanged {
            get {
                return ResourceManager.GetString("DownloadFlaggedTableStructureChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mismatch for attribute value {0}.
        /// </summary>
        internal static string ErrorCacheAttributeValueMismatch {
            get {
                return ResourceManager.GetString("ErrorCacheAttributeValueMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data Context misconfiguration.
        /// </summary>
        internal static string ErrorCacheDataContextMisconfiguration {
            get {
                return ResourceManager.GetString("ErrorCacheDataContextMisconfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to restore context from cache.
        /// </summary>
        internal static string ErrorCacheUnableToRestoreContext {
            get {
                return ResourceManager.GetString("ErrorCacheUnableToRestoreContext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The tree node action {0} is not found on control {1}, aborting writing data to Excel for this binding.
        /// </summary>
        internal static string ErrorComponentsActionNotFound {
            get {
                return ResourceManager.GetString("ErrorComponentsActionNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The tree node attribute {0} is not found on control {1}, aborting writing data to Excel for this binding.
        /// </summary>
        internal static string ErrorComponentsAttributeNotFound {
            get {
                return ResourceManager.GetString("ErrorComponentsAttributeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Component not found: {0}.
        /// </summary>
        internal static string ErrorComponentsCompNotFound {
            get {
                return ResourceManager.GetString("ErrorComponentsCompNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control ({0}) binding not found.
        /// </summary>
        internal static string ErrorComponentsControlBindingNotfound {
            get {
                return ResourceManager.GetString("ErrorComponentsControlBindingNotfound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid data in {0}.
        /// </summary>
        internal static string ErrorComponentsInvalidList {
            get {
                return ResourceManager.GetString("ErrorComponentsInvalidList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Componentss List {0} was not found.
        /// </summary>
        internal static string ErrorComponentsListNotFound {
            get {
                return ResourceManager.GetString("ErrorComponentsListNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control ({0}) is missing required property {1}.
        /// </summary>
        internal static string ErrorComponentsMissingRequiredProperty {
            get {
                return ResourceManager.GetString("ErrorComponentsMissingRequiredProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to insert column.
        /// </summary>
        internal static string ErrorComponentsTableColInsertFail {
            get {
                return ResourceManager.GetString("ErrorComponentsTableColInsertFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to remove column.
        /// </summary>
        internal static string ErrorComponentsTableColRemoveFail {
            get {
                return ResourceManager.GetString("ErrorComponentsTableColRemoveFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Control ({0}) binding is not a Tree binding.
        /// </summary>
        internal static string ErrorComponentsWrongBindingType {
            get {
                return ResourceManager.GetString("ErrorComponentsWrongBindingType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting flagged rows failed..
        /// </summary>
        internal static string ErrorDeleteFlaggedRowsFailed {
            get {
                return ResourceManager.GetString("ErrorDeleteFlaggedRowsFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A row that has not been inserted on the server cannot be deleted..
        /// </summary>
        internal static string ErrorDeleteFlaggedRowsInsertRow {
            get {
                return ResourceManager.GetString("ErrorDeleteFlaggedRowsInsertRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The row to delete was not found on the server..
        /// </summary>
        internal static string ErrorDeleteFlaggedRowsRecordNotFound {
            get {
                return ResourceManager.GetString("ErrorDeleteFlaggedRowsRecordNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internal error occurred when working with the DLOV cache.
        /// </summary>
        internal static string ErrorDlovCacheError {
            get {
                return ResourceManager.GetString("ErrorDlovCacheError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internal error occurred when working with the LOV data file.
        /// </summary>
        internal static string ErrorLovCacheError {
            get {
                return ResourceManager.GetString("ErrorLovCacheError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to restore savepoint.
        /// </summary>
        internal static string ErrorRestoreSavepoint {
            get {
                return ResourceManager.GetString("ErrorRestoreSavepoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cached Row [{0} {1} {2}] contained invalid data. This document cannot be uploaded. Re-download the data.
        /// </summary>
        internal static string ErrorRowcacheDataInvalid {
            get {
                return ResourceManager.GetString("ErrorRowcacheDataInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Table named range {0} not found.
        /// </summary>
        internal static string ErrorTableNamedRangeNotFound {
            get {
                return ResourceManager.GetString("ErrorTableNamedRangeNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to set position.
        /// </summary>
        internal static string ErrorTableUnableToSetPosition {
            get {
                return ResourceManager.GetString("ErrorTableUnableToSetPosition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internal error occurred when performing tampering check.
        /// </summary>
        internal static string ErrorTampercheckError {
            get {
                return ResourceManager.GetString("ErrorTampercheckError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hashvalue mismatch detected while tampering.
        /// </summary>
        internal static string ErrorTampercheckHashvalueMismatch {
            get {
                return ResourceManager.GetString("ErrorTampercheckHashvalueMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upload failed..
        /// </summary>
        internal static string ErrorUploadFailed {
            get {
                return ResourceManager.GetString("ErrorUploadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to initialize Worksheet OM.
        /// </summary>
        internal static string ErrorWorksheetSheetInitFailed {
            get {
                return ResourceManager.GetString("ErrorWorksheetSheetInitFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid XML character found..
        /// </summary>
        internal static string ErrorXmlInvalidCharacterFound {
            get {
                return ResourceManager.GetString("ErrorXmlInvalidCharacterFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to UI binding {0} can not be found while calculating expression.
        /// </summary>
        internal static string ExpressionControlNotFound {
            get {
                return ResourceManager.GetString("ExpressionControlNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Key column unlocked, modified by user or by inputvalue expressions.
        /// </summary>
        internal static string KeyColumnModifiedWarning {
            get {
                return ResourceManager.GetString("KeyColumnModifiedWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to undo key column change.
        /// </summary>
        internal static string KeyColumnUndoFailed {
            get {
                return ResourceManager.GetString("KeyColumnUndoFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The limit of {0} for caching resource bundles has been exceeded.
        /// </summary>
        internal static string ResourceBundleCountExceededWarning {
            get {
                return ResourceManager.GetString("ResourceBundleCountExceededWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The add-in can't find the resource bundle {0}.
        /// </summary>
        internal static string ResourceBundleNotFound {
            get {
                return ResourceManager.GetString("ResourceBundleNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The add-in can't find the resource {0}.
        /// </summary>
        internal static string ResourceNotFound {
            get {
                return ResourceManager.GetString("ResourceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Row level action failed.
        /// </summary>
        internal static string RowLevelAction {
            get {
                return ResourceManager.GetString("RowLevelAction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to convert time zone {0} on component {1}.
        /// </summary>
        internal static string TimeZoneConversionFailure {
            get {
                return ResourceManager.GetString("TimeZoneConversionFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unexpected Automation failure occurred saving data into Excel.
        /// </summary>
        internal static string UnexpectedAutomationError {
            get {
                return ResourceManager.GetString("UnexpectedAutomationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to XL Table {0} experienced an unexpected failure.
        /// </summary>
        internal static string UnexpectedTableFailure {
            get {
                return ResourceManager.GetString("UnexpectedTableFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to unprotect worksheet.
        /// </summary>
        internal static string UnprotectWorksheetFailure {
            get {
                return ResourceManager.GetString("UnprotectWorksheetFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Misconfiguration on the DLOV: {0}.
        /// </summary>
        internal static string WarningDlovMisconfiguration {
            get {
                return ResourceManager.GetString("WarningDlovMisconfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download ignored for insert-only table {0}..
        /// </summary>
        internal static string WarningInsertOnlyDownloadIgnored {
            get {
                return ResourceManager.GetString("WarningInsertOnlyDownloadIgnored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List cache could not initialize.
        /// </summary>
        internal static string WarningListCacheInitFailed {
            get {
                return ResourceManager.GetString("WarningListCacheInitFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The worksheet metadata version does not match..
        /// </summary>
        internal static string WarningMismatchedUimetadataVersion {
            get {
                return ResourceManager.GetString("WarningMismatchedUimetadataVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to read multisync response.
        /// </summary>
        internal static string WarningReadMultisyncResponseFailed {
            get {
                return ResourceManager.GetString("WarningReadMultisyncResponseFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RSDC file was corrupt and had to be regenerated.
        /// </summary>
        internal static string WarningRsdcCacheCorrupt {
            get {
                return ResourceManager.GetString("WarningRsdcCacheCorrupt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The status column is hidden and has been set to visible.
        /// </summary>
        internal static string WarningStatusColumnHidden {
            get {
                return ResourceManager.GetString("WarningStatusColumnHidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Too many list-of-values cache items, deleting {0}.
        /// </summary>
        internal static string WarningTooManyLovCacheItems {
            get {
                return ResourceManager.GetString("WarningTooManyLovCacheItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to load Worksheet Metadata file.
        /// </summary>
        internal static string WorksheetMdLoadFailed {
            get {
                return ResourceManager.GetString("WorksheetMdLoadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not set {0} as the default table instructions for table {1} because {0} is not a HTML tag.
        /// </summary>
        internal static string WrongHTMLTagWarning {
            get {
                return ResourceManager.GetString("WrongHTMLTagWarning", resourceCulture);
            }
        }
    }
}
