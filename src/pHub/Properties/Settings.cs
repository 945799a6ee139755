/*
 * Provides two application-scoped web service address settings for the SSO authentication proxies.
 * They are reached through one shared Default instance. Each property reads the configured value
 * stored under its own name and falls back to the default in its attribute when configuration
 * doesn't supply one. The properties have no setters, so the values can't be changed at runtime.
 */
namespace pHub.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance so reads from concurrent requests go through
        /// synchronized access.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The WebServiceUrl special setting marks the value as a service address for the generated
        /// proxy to use, and application scope makes it read-only.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://sso.example/ws/SSOauthen.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string pHub_com_ralvinex_bi_SSOAuthen {
            get {
                return ((string)(this["pHub_com_ralvinex_bi_SSOAuthen"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://sso.example/ws/SSOauthen.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string pHub_sso_SSOAuthen {
            get {
                return ((string)(this["pHub_sso_SSOAuthen"]));
            }
        }
    }
}
