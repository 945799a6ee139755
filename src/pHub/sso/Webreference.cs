#pragma warning disable 1591

namespace pHub.sso {
    
    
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
}

#pragma warning restore 1591
