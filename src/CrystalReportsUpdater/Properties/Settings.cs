/*
 * Exposes one synchronized settings instance with a single application-scoped string, the webhook
 * address. Its value is read from the config file and falls back to the attribute's default when
 * absent. Form1 passes it to its logging helper at construction.
 */
namespace CrystalReportsUpdater.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webhook.example/IncomingWebhook/WEBHOOK_ID_PLACEHOLDER")]
        public string WebhookURL {
            get {
                return ((string)(this["WebhookURL"]));
            }
        }
    }
}
