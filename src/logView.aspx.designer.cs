public partial class logView
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.ScriptManager ScriptManager1;
    protected menu menu1;
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    protected System.Web.UI.WebControls.Label Label2;
    protected System.Web.UI.WebControls.TextBox startDateTextBox;
    protected System.Web.UI.WebControls.Label Label3;
    protected System.Web.UI.WebControls.TextBox endDateTextBox;
    protected System.Web.UI.WebControls.Button SearchLog;
    protected System.Web.UI.WebControls.Label message;
    protected System.Web.UI.WebControls.TreeView TreeView1;
    protected System.Web.UI.WebControls.GridView GridView1;
}
