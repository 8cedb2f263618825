namespace ElreNex.Properties
{
    [System.Runtime.CompilerServices.CompilerGenerated, System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default =>
            defaultInstance;

        [System.Configuration.UserScopedSetting, System.Diagnostics.DebuggerNonUserCode, System.Configuration.DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get => 
                (bool)this["UpgradeRequired"];
            set => 
                this["UpgradeRequired"] = value;
        }

        [System.Configuration.UserScopedSetting, System.Diagnostics.DebuggerNonUserCode, System.Configuration.DefaultSettingValue("")]
        public string AuthTokens
        {
            get => 
                (string)this["AuthTokens"];
            set => 
                this["AuthTokens"] = value;
        }
    }
}
