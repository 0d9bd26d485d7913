namespace FH2Launcher.Properties {
    
    
    /// <summary>
    ///   The launcher's user settings, kept per user by the settings provider.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so settings can be read and written from more than one
        /// thread.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Values set here are kept only after Save() is called on this instance.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Each property name is also the key in the stored user settings, so renaming one loses
        /// the value users already saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstRun {
            get {
                return ((bool)(this["FirstRun"]));
            }
            set {
                this["FirstRun"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForUpdatesOnStartup {
            get {
                return ((bool)(this["CheckForUpdatesOnStartup"]));
            }
            set {
                this["CheckForUpdatesOnStartup"] = value;
            }
        }
        
        /// <summary>
        /// Value-type settings with a default are never null, so the casts in these getters do not
        /// fail.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int MaxUploadSpeed {
            get {
                return ((int)(this["MaxUploadSpeed"]));
            }
            set {
                this["MaxUploadSpeed"] = value;
            }
        }
        
        /// <summary>
        /// This has no default, so it stays null until it is first set. Callers must handle three
        /// states.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool? UseGameSpyProxy {
            get {
                return ((bool?)(this["UseGameSpyProxy"]));
            }
            set {
                this["UseGameSpyProxy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseFhUpdaterNew {
            get {
                return ((bool)(this["UseFhUpdaterNew"]));
            }
            set {
                this["UseFhUpdaterNew"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseDiscordPresence {
            get {
                return ((bool)(this["UseDiscordPresence"]));
            }
            set {
                this["UseDiscordPresence"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseOpenFH2 {
            get {
                return ((bool)(this["UseOpenFH2"]));
            }
            set {
                this["UseOpenFH2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LeaningWarnShow {
            get {
                return ((bool)(this["LeaningWarnShow"]));
            }
            set {
                this["LeaningWarnShow"] = value;
            }
        }
        
        /// <summary>
        /// An empty default gives an empty string, not null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultPlayerAccountId {
            get {
                return ((string)(this["DefaultPlayerAccountId"]));
            }
            set {
                this["DefaultPlayerAccountId"] = value;
            }
        }
        
        /// <summary>
        /// This has no default, so it is null until first assigned. Callers must create the
        /// collection before adding to it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection PlayerPasswords {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PlayerPasswords"]));
            }
            set {
                this["PlayerPasswords"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BetaLogin {
            get {
                return ((string)(this["BetaLogin"]));
            }
            set {
                this["BetaLogin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BetaPassword {
            get {
                return ((string)(this["BetaPassword"]));
            }
            set {
                this["BetaPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BetaQsEnable {
            get {
                return ((bool)(this["BetaQsEnable"]));
            }
            set {
                this["BetaQsEnable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BetaQsCreateLocal {
            get {
                return ((bool)(this["BetaQsCreateLocal"]));
            }
            set {
                this["BetaQsCreateLocal"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BetaQsRunDedi {
            get {
                return ((bool)(this["BetaQsRunDedi"]));
            }
            set {
                this["BetaQsRunDedi"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BetaQsGameMode {
            get {
                return ((int)(this["BetaQsGameMode"]));
            }
            set {
                this["BetaQsGameMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BetaQsMapName {
            get {
                return ((string)(this["BetaQsMapName"]));
            }
            set {
                this["BetaQsMapName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int BetaQsMapSize {
            get {
                return ((int)(this["BetaQsMapSize"]));
            }
            set {
                this["BetaQsMapSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BetaQsServerHost {
            get {
                return ((string)(this["BetaQsServerHost"]));
            }
            set {
                this["BetaQsServerHost"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CMPEnable {
            get {
                return ((bool)(this["CMPEnable"]));
            }
            set {
                this["CMPEnable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CMPTEnable {
            get {
                return ((bool)(this["CMPTEnable"]));
            }
            set {
                this["CMPTEnable"] = value;
            }
        }
        
        /// <summary>
        /// Empty until a version is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CMPUpdaterVersion {
            get {
                return ((string)(this["CMPUpdaterVersion"]));
            }
            set {
                this["CMPUpdaterVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CMPMinimodVersion {
            get {
                return ((string)(this["CMPMinimodVersion"]));
            }
            set {
                this["CMPMinimodVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CMPTournamentVersion {
            get {
                return ((string)(this["CMPTournamentVersion"]));
            }
            set {
                this["CMPTournamentVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CMPSPVersion {
            get {
                return ((string)(this["CMPSPVersion"]));
            }
            set {
                this["CMPSPVersion"] = value;
            }
        }
    }
}
