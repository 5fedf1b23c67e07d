namespace FensaRel.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed partial class FensaRelSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static FensaRelSettings defaultInstance = ((FensaRelSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new FensaRelSettings())));
        
        public static FensaRelSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MessagesNotToShowAgain {
            get {
                return ((string)(this["MessagesNotToShowAgain"]));
            }
            set {
                this["MessagesNotToShowAgain"] = value;
            }
        }
    }
}
