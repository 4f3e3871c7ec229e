namespace oracle.adf.client.windows.excel.runtime.res {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ClientUpgradeResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ClientUpgradeResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("oracle.adf.client.windows.excel.runtime.res.ClientUpgradeResources", typeof(ClientUpgradeResources).Assembly);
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
        
        internal static string CheckForUpdatesLabel {
            get {
                return ResourceManager.GetString("CheckForUpdatesLabel", resourceCulture);
            }
        }
        
        internal static string DownloadLabel {
            get {
                return ResourceManager.GetString("DownloadLabel", resourceCulture);
            }
        }
        
        internal static string InstallLabel {
            get {
                return ResourceManager.GetString("InstallLabel", resourceCulture);
            }
        }
        
        internal static string NextMonthLabel {
            get {
                return ResourceManager.GetString("NextMonthLabel", resourceCulture);
            }
        }
        
        internal static string NextSessionLabel {
            get {
                return ResourceManager.GetString("NextSessionLabel", resourceCulture);
            }
        }
        
        internal static string NextWeekLabel {
            get {
                return ResourceManager.GetString("NextWeekLabel", resourceCulture);
            }
        }
        
        internal static string NextYearLabel {
            get {
                return ResourceManager.GetString("NextYearLabel", resourceCulture);
            }
        }
        
        internal static string NoUpdatesMsg {
            get {
                return ResourceManager.GetString("NoUpdatesMsg", resourceCulture);
            }
        }
        
        internal static string RemindMeLaterLabel {
            get {
                return ResourceManager.GetString("RemindMeLaterLabel", resourceCulture);
            }
        }
        
        internal static string SkipLabel {
            get {
                return ResourceManager.GetString("SkipLabel", resourceCulture);
            }
        }
        
        internal static string UpgradeAvailForAllUsersMsg {
            get {
                return ResourceManager.GetString("UpgradeAvailForAllUsersMsg", resourceCulture);
            }
        }
        
        internal static string UpgradeMsg {
            get {
                return ResourceManager.GetString("UpgradeMsg", resourceCulture);
            }
        }
        
        internal static string UpgradeNoInstallMsg {
            get {
                return ResourceManager.GetString("UpgradeNoInstallMsg", resourceCulture);
            }
        }
    }
}
