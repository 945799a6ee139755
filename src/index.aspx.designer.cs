public partial class index
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::System.Web.UI.ScriptManager ScriptManager1;
    protected global::menu menu1;
    protected global::System.Web.UI.UpdatePanel UpdatePanel1;
    protected global::System.Web.UI.WebControls.RadioButton isOEM;
    protected global::System.Web.UI.WebControls.RadioButton isPlant;
    protected global::System.Web.UI.WebControls.RadioButton isCEM;
    protected global::System.Web.UI.WebControls.RadioButton fiscal;
    protected global::System.Web.UI.WebControls.RadioButton calender;
    protected global::System.Web.UI.WebControls.Panel fiscal_type_panel;
    protected global::System.Web.UI.WebControls.RadioButton FY;
    protected global::System.Web.UI.WebControls.RadioButton Q;
    protected global::System.Web.UI.WebControls.RadioButton P;
    protected global::System.Web.UI.WebControls.Panel calender_type_panel;
    protected global::System.Web.UI.WebControls.RadioButton M;
    protected global::System.Web.UI.WebControls.RadioButton D;
    protected global::System.Web.UI.WebControls.RadioButton DP;
    protected global::System.Web.UI.WebControls.DropDownList startFY;
    protected global::System.Web.UI.WebControls.DropDownList startQP;
    protected global::System.Web.UI.WebControls.TextBox startDate;
    protected global::System.Web.UI.WebControls.Label toLabel;
    protected global::System.Web.UI.WebControls.DropDownList endFY;
    protected global::System.Web.UI.WebControls.DropDownList endQP;
    protected global::System.Web.UI.WebControls.TextBox endDate;
    protected global::System.Web.UI.WebControls.DropDownList no_type;
    protected global::System.Web.UI.WebControls.TextBox hubTarget;
    protected global::System.Web.UI.WebControls.Label amount_qty;
    protected global::System.Web.UI.WebControls.DropDownList AmountType;
    protected global::System.Web.UI.WebControls.CheckBox K_UON;
    protected global::System.Web.UI.WebControls.Button Query;
    protected global::System.Web.UI.WebControls.Button Download;
    protected global::System.Web.UI.WebControls.Label Label1;
    protected global::System.Web.UI.WebControls.Label Label2;
    protected global::System.Web.UI.WebControls.Label message;
    protected global::System.Web.UI.WebControls.GridView GridView1;
}
