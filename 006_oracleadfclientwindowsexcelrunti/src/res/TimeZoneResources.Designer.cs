namespace oracle.adf.client.windows.excel.runtime.res {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TimeZoneResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TimeZoneResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.runtime.res.TimeZoneResources", typeof(TimeZoneResources).Assembly);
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
        ///   Looks up a localized string similar to The workbook was last saved in time zone {0}. The current time zone is {1}. Convert the date and time values?.
        /// </summary>
        internal static string ConflictDialogPrompt {
            get {
                return ResourceManager.GetString("ConflictDialogPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Zone Changed.
        /// </summary>
        internal static string ConflictDialogTitle {
            get {
                return ResourceManager.GetString("ConflictDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The date and time values of workbook {0} were converted to time zone {1}..
        /// </summary>
        internal static string ConversionCompleteMessage {
            get {
                return ResourceManager.GetString("ConversionCompleteMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Zone Conversion Complete.
        /// </summary>
        internal static string ConversionCompleteTitle {
            get {
                return ResourceManager.GetString("ConversionCompleteTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Converting date and time values....
        /// </summary>
        internal static string ConversionStatusMessage {
            get {
                return ResourceManager.GetString("ConversionStatusMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Zone Conversion.
        /// </summary>
        internal static string ConversionStatusTitle {
            get {
                return ResourceManager.GetString("ConversionStatusTitle", resourceCulture);
            }
        }
    }
}
