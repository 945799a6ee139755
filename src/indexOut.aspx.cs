/*
 * Shows a hub-out report for a chosen time range in a grid and can export it as an Excel-typed
 * HTML table. Radio buttons pick a fiscal or calendar scheme and a timeline code; changeTimeline
 * lays out and fills the matching range controls, and most handlers then call querying. querying
 * runs prepareVariable, which turns the controls into the TL code and integer start/end keys held
 * in fields. getResult then runs a stored procedure chosen by timeline and amount type, and nRPT
 * reshapes the result. Database errors are caught and written to the message label, and an empty,
 * column-less table tells the callers that the query failed.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class indexOut : System.Web.UI.Page
{
    /// <summary>
    /// TL is the timeline code ("FY", "Q", "P", "D", "DP", "M" or empty) and TLdesc its caption;
    /// prepareVariable resets both before each query.
    /// </summary>
    private string TL = "", TLdesc = "";
    /// <summary>
    /// Range keys built by prepareVariable: the year value for FY, the year times 100 plus the
    /// sub-period for Q, M, P and DP, and yyyyMMdd for D; for example, 2023 with period 7 gives
    /// 202307.
    /// </summary>
    private int start = 0, end = 0;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Runs the client loadpage function after every asynchronous postback, not only after
            // the first load.
            ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "init", "Sys.WebForms.PageRequestManager.getInstance().add_endRequest(loadpage);", true);
            startDate.Attributes.Add("onclick", "calendar(this)");
            endDate.Attributes.Add("onclick", "calendar(this)");
            // Defaults are OEM, the fiscal scheme and the Period timeline; change_timetype then
            // builds the controls and runs the first query.
            isOEM.Checked = P.Checked = fiscal.Checked = true;
            change_timetype(fiscal);
        }
    }

    /// <summary>
    /// Shows every range control, then hides the ones this timeline doesn't use and fills the
    /// dropdowns through nRPT. The grid is emptied so rows from the previous layout don't remain;
    /// an unknown ID only resets visibility and clears the grid.
    /// </summary>
    private void changeTimeline(RadioButton radio)
    {
        showAll();
        switch (radio.ID)
        {
            case "Q": nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "Q");
                endDate.Visible = startDate.Visible = false;
                break;
            case "M": nRPT.setYear(ref startFY, ref endFY, "");
                nRPT.setDDL(ref startQP, ref endQP, "M");
                endDate.Visible = startDate.Visible = false;
                break;
            case "P": nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "P");
                endDate.Visible = startDate.Visible = false;
                break;
            case "FY": nRPT.setYear(ref startFY, ref endFY, "FY");
                endDate.Visible = startDate.Visible = endQP.Visible = startQP.Visible = false;
                // Preselects the last two list entries: the second to last as the start and the
                // last as the end.
                startFY.SelectedIndex = (startFY.Items.Count - 2);
                endFY.SelectedIndex = (endFY.Items.Count - 1);
                break;
            case "D":
                endFY.Visible = startFY.Visible = endQP.Visible = startQP.Visible = false;
                DateTime dd = DateTime.Today;
                // Moves to the first day of the month; on the 17th, AddDays(-16) gives the 1st.
                dd = dd.AddDays(1 - dd.Day);
                startDate.Text = dd.ToShortDateString();
                // The last day of the month: 1 March plus one month minus one day gives 31 March.
                endDate.Text = dd.AddMonths(1).AddDays(-1).ToShortDateString();
                break;
            case "DP":
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "P");
                
                // DP picks a single period, so only the start year and the start period stay
                // visible.
                endDate.Visible = startDate.Visible = endQP.Visible = endFY.Visible = false;
                toLabel.Visible = false;
                setCurrentPeriod();
                break;
        }
        GridView1.DataSource = new DataTable();
        GridView1.DataBind();
    }

    /// <summary>
    /// Expects a yyyyMM integer; anything outside the range check leaves the selections unchanged.
    /// For 202307, month "07" selects startQP item 6 and "2023" is matched against the startFY
    /// values; with no match the year selection stays as it was.
    /// </summary>
    private void setCurrentPeriod()
    {
        int period = nRPT.getCurrentPeriod();
        if (period > 190000 && period < 209900)
        {
            string periodText = period.ToString();
            int month = System.Convert.ToInt16(periodText.Substring(4, 2));
            startQP.SelectedIndex = month - 1;
            periodText = periodText.Substring(0, 4);
            for (int i = 0; i < startFY.Items.Count; i++)
            {
                if (startFY.Items[i].Value == periodText)
                {
                    startFY.SelectedIndex = i;
                    break;
                }
            }

        }
    }

    private void showAll()
    {
        startDate.Visible = startFY.Visible = startQP.Visible = true;
        endDate.Visible = endFY.Visible = endQP.Visible = true;
        toLabel.Visible = true;
    }

    /// <summary>
    /// Shared by all timeline radio buttons; the sender's ID chooses the layout.
    /// </summary>
    protected void Radio_CheckedChanged(object sender, EventArgs e)
    {
            changeTimeline((RadioButton)sender);
            querying();
    }

    protected void Query_Click(object sender, EventArgs e)
    {
        querying();
    }

    /// <summary>
    /// prepareVariable must run before getResult and before the heading text is built. The message
    /// is hidden before getResult so that getDBdata can make it visible to signal an error.
    /// </summary>
    private void querying()
    {
        prepareVariable();
        message.Visible = false;
        Download.Visible = true;
        DataTable dt = getResult();
        // For example "from X to Y", with each end formatted by nRPT.headerName for the current
        // timeline.
        string byname = "from " + nRPT.headerName(start.ToString(), TL) + " to " + nRPT.headerName(end.ToString(), TL);
        if (TL == "DP") byname = "in " + nRPT.headerName(start.ToString(), TL);
        // With no rows, the no-record message is shown, unless getResult set an error text.
        if (dt.Rows.Count <= 0)
        {
            Download.Visible = false;
            if (!message.Visible) message.Text = "No record found " + byname;
            message.Visible = true;
        }

        Label1.Text = "Hub Out Report " + TLdesc + byname;
        GridView1.DataSource = dt;
        GridView1.DataBind();

        // Each displayed query is logged with the user name, the report title, the URL and the
        // session ID.
        nLog.addLog(User.Identity.Name.ToString(), "viewReport", Label1.Text, Request.Url.ToString(), Session.SessionID.ToString());
        Label2.Text = "";
        // Label2 is cleared first, so it only holds last-date data for the D and DP timelines.
        if (TL == "D" || TL == "DP") getLastDateAmt();
    }

    /// <summary>
    /// The first checked radio in the order listed wins. If none is checked, TL stays empty and
    /// start and end keep their current values.
    /// </summary>
    private void prepareVariable()
    {
        TL = ""; TLdesc = "";
        if (FY.Checked) { TL = "FY"; TLdesc = "(Fiscal year) "; }
        else if (Q.Checked) { TL = "Q"; TLdesc = "(Fiscal Quarter) "; }
        else if (P.Checked) { TL = "P"; TLdesc = "(Fiscal Period) "; }
        else if (D.Checked) { TL = "D"; TLdesc = "(Date) "; }
        else if (DP.Checked) { TL = "DP"; TLdesc = "(Daily) "; }
        else if (M.Checked) { TL = "M"; TLdesc = "(Monthly) "; }

        if (TL != "")
        {
            // The year dropdowns are read for every timeline; for D the values are then replaced
            // by dates.
            start = System.Convert.ToInt32(startFY.SelectedValue);
            end = System.Convert.ToInt32(endFY.SelectedValue);

            switch (TL)
            {
                case "DP":
                    // DP is a single period, so end is set equal to start.
                    start = start * 100 + System.Convert.ToInt32(startQP.Text);
                    end = start;
                    break;
                case "D":
                    DateTime d;
                    // Dates become yyyyMMdd integers, so 1 March 2024 gives 20240301. Text that
                    // doesn't parse leaves the year-dropdown value in place.
                    if (DateTime.TryParse(startDate.Text.Trim(), out d))
                        start = System.Convert.ToInt32(d.ToString("yyyyMMdd"));
                    if (DateTime.TryParse(endDate.Text.Trim(), out d))
                        end = System.Convert.ToInt32(d.ToString("yyyyMMdd"));
                    break;
                case "Q":
                case "M":
                case "P":
                    // Q, M and P combine each end's own year and sub-period.
                    start = start * 100 + System.Convert.ToInt32(startQP.Text);
                    end = end * 100 + System.Convert.ToInt32(endQP.Text);
                    break;
            }
        }
    }

    private DataTable getResult()
    {
        DataTable da = getDBdata();
        // A failed query has no columns to lay out; its error is in the message.
        if (da.Columns.Count == 0) return da;
        // nRPT reshapes the raw rows into grid columns for the chosen timeline.
        return nRPT.getGridViewTable(da, TL);
    }

    private DataTable getDBdata()
    {
        Hashtable h = new Hashtable();
        // Maps TL to the integer timeline code sent to the procedures. A missing or empty key
        // yields null, which Convert.ToInt32 turns into 0.
        h.Add("FY", 1); h.Add("Q", 2); h.Add("P", 3); h.Add("D", 4); h.Add("DP", 5); h.Add("M", 6);
        DataTable dt = new DataTable();
        using (SqlDB db = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sp = "sp_HubOut_QueryAcl2";
                // Amount type "0" selects the LDP procedure, and any other value selects the Acl
                // one; FY ignores both and passes the choice as @Acl instead.
                if (AmountType.SelectedValue == "0") sp = "sp_HubOut_QueryLDP2";
                SqlCommand cm = new SqlCommand();
                if (System.Convert.ToInt32(h[TL]) == 1)
                {
                    cm.CommandText = "sp_HubOut_QueryFY2"; cm.CommandType = CommandType.StoredProcedure;
                    cm.Parameters.AddWithValue("@start", start);
                    cm.Parameters.AddWithValue("@end", end);
                    // @isOEM is true unless the plant radio is checked.
                    cm.Parameters.AddWithValue("@isOEM", !isPlant.Checked);
                    cm.Parameters.AddWithValue("@Acl", AmountType.SelectedValue == "1");
                }
                else
                {
                    cm.CommandText = sp; cm.CommandType = CommandType.StoredProcedure;
                    cm.Parameters.AddWithValue("@timeline", System.Convert.ToInt32(h[TL]));
                    cm.Parameters.AddWithValue("@start", start);
                    cm.Parameters.AddWithValue("@end", end);
                    cm.Parameters.AddWithValue("@isOEM", !isPlant.Checked);
                }
                dt = db.getDataTableWithCmd(ref cm);
                cm.Dispose();
            }
            catch (Exception er1)
            {
                // The full exception text is shown in the message. dt stays a new table with no
                // columns, which getResult and querying treat as a failed query.
                message.Visible = true;
               
                message.Text = er1.ToString();
            }
        }
        return dt;
    }

    private void getLastDateAmt()
    {
        Hashtable h = new Hashtable();
        // The same map as in getDBdata, except that DP sends 3 (the P code) instead of 5.
        h.Add("FY", 1); h.Add("Q", 2); h.Add("P", 3); h.Add("D", 4); h.Add("DP", 3); h.Add("M", 6);
        int lasttime = 0; int amt = 0;
        using (SqlDB db = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand cm = new SqlCommand("sp_HubIO_lastPDayAmt"); cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.AddWithValue("@inputTime", start);
                cm.Parameters.AddWithValue("@byTimeLine", System.Convert.ToInt32(h[TL]));
                cm.Parameters.AddWithValue("@isInventory", false);
                // Both output parameters start at 0 and are read back only after the procedure has
                // run.
                SqlParameter ltime = cm.Parameters.AddWithValue("@lastdate", 0);
                SqlParameter aamt = cm.Parameters.AddWithValue("@amount", 0);
                ltime.Direction = ParameterDirection.Output;
                aamt.Direction = ParameterDirection.Output;
                db.execSqlWithCmd(ref cm);
                lasttime = System.Convert.ToInt32(ltime.Value);
                amt = System.Convert.ToInt32(aamt.Value);
                cm.Dispose();
            }
            catch (Exception er1)
            {
                message.Visible = true;
                message.Text = er1.ToString();
            }
        }
        // Filled only when a positive last date came back, for example
        // 'date':'20240315','amt':1200.
        if (lasttime > 0) Label2.Text = "'date':'" + lasttime.ToString() + "','amt':" + amt.ToString();
    }

    /// <summary>
    /// Rebuilds the range from the controls and reruns the query, because the fields are not kept
    /// between requests. With no rows, nothing is written and the postback completes normally.
    /// </summary>
    protected void Download_Click(object sender, EventArgs e)
    {
        prepareVariable();
        DataTable dt = getResult();
        if (dt.Rows.Count > 0)
        {
            string byname = "from " + nRPT.headerName(start.ToString(), TL) + " to " + nRPT.headerName(end.ToString(), TL);
            if (TL == "DP") byname = "in " + nRPT.headerName(start.ToString(), TL);
            string fileName = "hub_out_reposrt_from_" + byname.Replace(" ", "_") + ".xls";
            string titleName = "Hub Out Report " + byname;
            string attachment = "attachment;filename=\"" + fileName + "\"";
            // Replaces the page output with HTML served as an Excel attachment.
            Response.Clear();
            Response.Charset = "";
            Response.Buffer = true;
            Response.ContentType = "application/vnd.ms-excel";
            Response.AddHeader("Content-Disposition", attachment);

            // The mso-number-format text setting makes Excel keep cell values such as numeric keys
            // as written, instead of reformatting them.
            string css = "<style>td { mso-number-format:\\@;}</style>";
            Response.Write(css);

            // A panel with the title label and an auto-column grid is rendered to a string and
            // written as the file body.
            System.Web.UI.WebControls.Panel pan = new System.Web.UI.WebControls.Panel();
            Label tit = new Label(); tit.Text = "<b style='font-size:16px'>Hub Out Reports</b><br />" + titleName + "<br />&nbsp;";
            pan.Controls.Add(tit);
            GridView gv1 = new GridView();
            gv1.AutoGenerateColumns = true;
            pan.Controls.Add(gv1);

            using (System.IO.StringWriter tw = new System.IO.StringWriter())
            {
                using (HtmlTextWriter hw = new HtmlTextWriter(tw))
                {
                    gv1.DataSource = dt;
                    gv1.DataBind();
                    pan.RenderControl(hw);
                    dt.Dispose();
                    Response.Write(tw.ToString());
                    // Ends the response so no page markup follows the exported table.
                    Response.End();
                }
            }
        }
    }

    protected void AmountType_SelectedIndexChanged(object sender, EventArgs e)
    {
        querying();
    }
    protected void isOEM_CheckedChanged(object sender, EventArgs e)
    {
        querying();
    }

    /// <summary>
    /// Clears every timeline radio, then checks P for the fiscal scheme or M for any other sender.
    /// It switches the panels, lays out the range controls and re-queries.
    /// </summary>
    private void change_timetype(RadioButton r)
    {
        M.Checked = P.Checked = FY.Checked = Q.Checked = D.Checked = DP.Checked = false;
        if (r.ID == "fiscal")
        {
            P.Checked = true;
            calender_type_panel.Visible = false;
            fiscal_type_panel.Visible = true;
            changeTimeline(P);
        }
        else
        {
            M.Checked = true;
            calender_type_panel.Visible = true;
            fiscal_type_panel.Visible = false;
            changeTimeline(M);
        }
        querying();
    }

    /// <summary>
    /// Handles both scheme radios; the sender's ID decides fiscal or calendar.
    /// </summary>
    protected void fiscal_CheckedChanged(object sender, EventArgs e)
    {
        change_timetype((RadioButton)sender);
    }

}
