#pragma warning disable 1591

namespace pHub.com.ralvinex.bi {
    
    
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
