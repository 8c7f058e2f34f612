namespace BRIRITOR.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string last_file_opened {
            get {
                return ((string)(this["last_file_opened"]));
            }
            set {
                this["last_file_opened"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string last_serial_port {
            get {
                return ((string)(this["last_serial_port"]));
            }
            set {
                this["last_serial_port"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("R0FMTEE=")]
        public string AdditionalEntropy {
            get {
                return ((string)(this["AdditionalEntropy"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<RSAKeyValue><Modulus>0IeMfGby0AGMw8yAheEBNoHBNWIeHiQ1HmTYgHPpHPWylNifp74QvD8rG1Ml/GHQIq/CgaTXeGxJlTTaq0fh2W1qRFHf3OoHL8XSxRHBLtBURGzGxDN47vhqIyh3KHFSrMaT8AQejsrublgDyCHM8ihebewjRPONvyvLgCxrl4YgH83b3LhiT+4LXYpheleSB9pUsITkzkrv4HtRjSU0HE8mTnNPcOpbDvRtQPQqa6mAPKLEK1VjxlE4T2HbUEdILAbW/vxIMr0mhmPh8JzYwG+HVXRWMxt7Ctvmeb//T1QS13BKq1HLrW9ZLEy6s51Qb/+aAHBGH2D8zD8YCP1IBw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>")]
        public string PublicKey {
            get {
                return ((string)(this["PublicKey"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public string ValidPermissions {
            get {
                return ((string)(this["ValidPermissions"]));
            }
        }

        // The users database account is read from the program's .config only, not built in.
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DbUser {
            get {
                return ((string)(this["DbUser"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DbPassword {
            get {
                return ((string)(this["DbPassword"]));
            }
        }
    }
}
