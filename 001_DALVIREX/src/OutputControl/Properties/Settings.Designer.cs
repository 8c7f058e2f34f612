namespace OutputControl.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8086/canlib/canlib_profile_MCS_FDCAN.xml")]
        public string CanLibUrl {
            get {
                return ((string)(this["CanLibUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8086/canlib/timestamp_MCS_FDCAN.xml")]
        public string CanLibTimestampUrl {
            get {
                return ((string)(this["CanLibTimestampUrl"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("../../../../002_BRIRITOR/bin/Debug/net48/BRIRITOR.exe")]
        public string Downloader {
            get {
                return ((string)(this["Downloader"]));
            }
        }
    }
}
