public partial class underConstruction {
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected menu menu1;
    protected global::System.Web.UI.WebControls.Panel Panel1;
    protected global::System.Web.UI.WebControls.Label Label1;
}
