public partial class InventorySummary
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.ScriptManager ScriptManager1;
    protected menu menu1;
    protected System.Web.UI.UpdatePanel up1;
    protected System.Web.UI.WebControls.Label title;
    protected System.Web.UI.WebControls.TextBox summaryDate;
    protected System.Web.UI.WebControls.CheckBox isK;
    protected System.Web.UI.WebControls.GridView grid1;
    protected System.Web.UI.WebControls.LinkButton download;
    protected System.Web.UI.WebControls.Label message;
}
