namespace oracle.adf.client.windows.excel.tools.healthcheck.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.tools.healthcheck.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Icon appbuilder_32 {
            get {
                return ((global::System.Drawing.Icon)(ResourceManager.GetObject("appbuilder_32", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap oracle_logo_white {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("oracle_logo_white", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap stat_confirm1_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("stat_confirm1_16", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap stat_error_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("stat_error_16", resourceCulture)));
            }
        }
        
        internal static global::System.Drawing.Bitmap stat_warn_16 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("stat_warn_16", resourceCulture)));
            }
        }
    }
}
