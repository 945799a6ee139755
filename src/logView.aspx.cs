/*
 * Lets an admin browse activity logs: a tree of days, each holding the users active that day,
 * drives a paged grid of log entries. loadRelate fills the tree from nLog for the chosen date
 * range. The selected day and optional user id are kept in ViewState, so node clicks and paging
 * can reload the grid through loadData.
 */
using System;
using System.Data;
using System.Web.Security;
using System.Web.UI.WebControls;

public partial class logView : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            nUser usr = (nUser)Session["usr"];

            // Requests without an admin nUser in the session are redirected to default.aspx.
            if (usr == null || !usr.isAdmin) Response.Redirect("default.aspx");

            this.startDateTextBox.Text = System.DateTime.Now.AddDays(-14).ToShortDateString();
            this.endDateTextBox.Text = System.DateTime.Now.ToShortDateString();
            loadRelate();
        }
    }

    private void loadRelate()
    {
        nLog log1 = new nLog();

        DateTime startDate, endDate;
        // If either date fails to parse, the search stops and the tree and grid are left as they
        // were.
        if (!DateTime.TryParse(startDateTextBox.Text, out startDate) || !DateTime.TryParse(endDateTextBox.Text, out endDate))
        {
            message.Text = "Invalid date.";
            return;
        }
        log1.startDate = startDate;
        log1.endDate = endDate;

        DataSet dset = log1.getDSLog();

        if (TreeView1.Nodes.Count > 0) TreeView1.Nodes.Clear();

        foreach (DataRow dr in dset.Tables["dTable"].Rows)
        {

            // A day node's value is its eight-character iDate; its text adds the nol count in
            // brackets.
            TreeNode dateNode = new TreeNode(
                 String.Format("{0:d MMM,yyyy}", dr["dDate"]) + " &nbsp;["+dr["nol"].ToString()+"]", dr["iDate"].ToString());
            this.TreeView1.Nodes.Add(dateNode);
            dateNode.ExpandAll();
            dateNode.ImageUrl = "images/calender.png";


            DataRow[] drs = dr.GetChildRows(dset.Relations["dateRelated"]);

            foreach (DataRow dr2 in drs)
            {
                // User node values append uid to iDate, which is how TreeView1_SelectedNodeChanged
                // tells them apart from day nodes.
                TreeNode logNode =
                    new TreeNode(dr2["userName"].ToString(), dr2["iDate"].ToString()+dr2["uid"].ToString());

                dateNode.ChildNodes.Add(logNode);

                logNode.ImageUrl = "images/user.png";

            }

        }

        message.Text = "No record found.";
        // When any day exists, the first one is selected and its full log is loaded with an empty
        // uid.
        if (TreeView1.Nodes.Count > 0)
        {
            message.Text = "";
            TreeView1.Nodes[0].Select();
            ViewState["dt"] = (DateTime)dset.Tables["dTable"].Rows[0]["dDate"];
            ViewState["uid"] = "";
            loadData();
        }

        TreeView1.DataBind();
    }
    protected void TreeView1_SelectedNodeChanged(object sender, EventArgs e)
    {
        string iDate = TreeView1.SelectedValue;
        string uid = "";
        // Values longer than eight characters belong to user nodes: the first eight digits are the
        // yyyyMMdd date and the rest is the uid.
        if (iDate.Length > 8)
        {
            uid = iDate.Substring(8);
            iDate = iDate.Substring(0, 8);
        }

        int year = Convert.ToInt16(iDate.Substring(0, 4));
        int month = Convert.ToInt16(iDate.Substring(4, 2));
        int day = Convert.ToInt16(iDate.Substring(6));

        DateTime dd = new DateTime(year, month, day);
        ViewState["dt"] = dd;
        ViewState["uid"] = uid;
        loadData();

    }

    private void loadData()
    {
        nLog log1 = new nLog();

        log1.startDate = (DateTime)ViewState["dt"];
        log1.endDate = (DateTime)ViewState["dt"];
        bool isUser = false;
        // Start and end are the same day; a blank uid lists every entry for that day, otherwise
        // only that user's entries.
        if (ViewState["uid"].ToString().Trim() != "") isUser = true;

        GridView1.DataSource = isUser ? log1.getLogByUser(ViewState["uid"].ToString()) : log1.getAllLog();

        GridView1.DataBind();
    }
    protected void GridView1_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        // Paging reloads the day and user stored in ViewState.
        GridView1.PageIndex = e.NewPageIndex;
        loadData();
    }   

    protected void SearchLog_Click(object sender, EventArgs e)
    {
        loadRelate();
    }
   
}
