#pragma warning disable 1591

namespace pHub.sso {
    
    /// <remarks/>
    [System.Web.Services.WebServiceBindingAttribute(Name="SSOAuthenSoap", Namespace="http://tempuri.org/")]
    public partial class SSOAuthen : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public SSOAuthen() {
            this.Url = global::pHub.Properties.Settings.Default.pHub_sso_SSOAuthen;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/getSSOLoginPage")]
        public string getSSOLoginPage() {
            return ((string)(this.Invoke("getSSOLoginPage", new object[0])[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/getSSOLogoutPage")]
        public string getSSOLogoutPage() {
            return ((string)(this.Invoke("getSSOLogoutPage", new object[0])[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/getAuthentication")]
        public string getAuthentication(string ticket) {
            return ((string)(this.Invoke("getAuthentication", new object[] {ticket})[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void getAuthenticationCompletedEventHandler(object sender, getAuthenticationCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void getSSOLoginPageCompletedEventHandler(object sender, getSSOLoginPageCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void getSSOLogoutPageCompletedEventHandler(object sender, getSSOLogoutPageCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void isLdapUserCompletedEventHandler(object sender, isLdapUserCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void testAuthenticationCompletedEventHandler(object sender, testAuthenticationCompletedEventArgs e);
    
    /// <remarks/>
    public partial class getAuthenticationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal getAuthenticationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    public partial class getSSOLoginPageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal getSSOLoginPageCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    public partial class getSSOLogoutPageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal getSSOLogoutPageCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    public partial class isLdapUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal isLdapUserCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }

    /// <remarks/>
    public partial class testAuthenticationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        internal testAuthenticationCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
        }
    }
}

#pragma warning restore 1591
