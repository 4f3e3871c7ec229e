namespace oracle.adf.client.windows.excel.runtime.res {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DataValidationResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DataValidationResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.runtime.res.DataValidationResources", typeof(DataValidationResources).Assembly);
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
        
        internal static string InvalidFormCellLabel {
            get {
                return ResourceManager.GetString("InvalidFormCellLabel", resourceCulture);
            }
        }
        
        internal static string InvalidRowStatus {
            get {
                return ResourceManager.GetString("InvalidRowStatus", resourceCulture);
            }
        }
        
        internal static string InvalidRowStatusDetail {
            get {
                return ResourceManager.GetString("InvalidRowStatusDetail", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeBoolean {
            get {
                return ResourceManager.GetString("InvalidValueTypeBoolean", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeBooleanAction {
            get {
                return ResourceManager.GetString("InvalidValueTypeBooleanAction", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeDate {
            get {
                return ResourceManager.GetString("InvalidValueTypeDate", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeDateAction {
            get {
                return ResourceManager.GetString("InvalidValueTypeDateAction", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeDateTime {
            get {
                return ResourceManager.GetString("InvalidValueTypeDateTime", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeDateTimeAction {
            get {
                return ResourceManager.GetString("InvalidValueTypeDateTimeAction", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeNumber {
            get {
                return ResourceManager.GetString("InvalidValueTypeNumber", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeNumberAction {
            get {
                return ResourceManager.GetString("InvalidValueTypeNumberAction", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeWholeNumber {
            get {
                return ResourceManager.GetString("InvalidValueTypeWholeNumber", resourceCulture);
            }
        }
        
        internal static string InvalidValueTypeWholeNumberAction {
            get {
                return ResourceManager.GetString("InvalidValueTypeWholeNumberAction", resourceCulture);
            }
        }
        
        internal static string MandatoryAttributeEmpty {
            get {
                return ResourceManager.GetString("MandatoryAttributeEmpty", resourceCulture);
            }
        }
        
        internal static string MandatoryAttributeEmptyAction {
            get {
                return ResourceManager.GetString("MandatoryAttributeEmptyAction", resourceCulture);
            }
        }
    }
}
