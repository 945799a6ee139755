/*
 * Drives a hub-in report page. The user picks OEM or plant, a fiscal or calendar time type, a
 * timeline and a range. The page turns that range into integers, runs a stored procedure, reshapes
 * the rows with nRPT.getGridViewTable into GridView1 and logs the view. Download_Click reruns the
 * same query and writes the grid as an HTML table sent with an Excel content type. prepareVariable
 * fills the fields TL, TLdesc, start and end, which getDBdata, getLastDateAmt and the heading text
 * read, so it has to run first in each request that queries.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Torlato.nTools;
using System.IO;


public partial class indexIn : System.Web.UI.Page
{
    /// <summary>
    /// Timeline code set by prepareVariable: FY, Q, P, D, DP or M, or empty when no timeline radio
    /// is checked. Each request is served by a new page object, so these fields start empty or zero
    /// every time.
    /// </summary>
    string TL ="";
    string TLdesc ="";
    /// <summary>
    /// Range bounds as integers: a plain year for FY, year times 100 plus the second list's value
    /// for Q, P, M and DP, and yyyyMMdd for D.
    /// </summary>
    int start = 0, end = 0;
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Added only on the first load: the handler goes to the client-side request manager,
            // so loadpage2 runs after each asynchronous postback ends.
            ScriptManager.RegisterStartupScript(Page, this.GetType(), "init", "Sys.WebForms.PageRequestManager.getInstance().add_endRequest(loadpage2);", true);
            startDate.Attributes.Add("onclick", "calendar(this)");
            endDate.Attributes.Add("onclick", "calendar(this)");
            // The default selection is OEM, fiscal period and the fiscal time type;
            // change_timetype then fills the lists and runs the first query.
            isOEM.Checked = P.Checked = fiscal.Checked = true;
            change_timetype(fiscal);
            
        }
    }

    /// <summary>
    /// Shows every range control, then hides the ones the chosen timeline does not use and refills
    /// the year and sub-period lists through nRPT. The grid is emptied at the end so results for
    /// the old timeline do not stay on screen.
    /// </summary>
    private void changeTimeline(RadioButton o)
    {
        showAll();

        switch (o.ID)
        {
            case "Q":
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "Q");
                startDate.Visible = endDate.Visible = false;

                break;
            case "M":
                nRPT.setYear(ref startFY, ref endFY, "");
                nRPT.setDDL(ref startQP, ref endQP, "M");
                startDate.Visible = endDate.Visible = false;

                break;
            case "P":
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "P");
                startDate.Visible = endDate.Visible = false;

                break;
            case "FY":
                nRPT.setYear(ref startFY, ref endFY, "FY");
                startDate.Visible = endDate.Visible = false;
                startQP.Visible = endQP.Visible = false;
                // The default fiscal-year range is the last two list items: with items 2022, 2023
                // and 2024, start is 2023 and end is 2024.
                startFY.SelectedIndex = startFY.Items.Count - 2;
                endFY.SelectedIndex = endFY.Items.Count - 1;
                break;

            case "D":
                startFY.Visible = endFY.Visible = false;
                startQP.Visible = endQP.Visible = false;
                // From the 17th, AddDays(1 - 17) moves back 16 days.
                DateTime tmpDate = DateTime.Today;
                tmpDate = tmpDate.AddDays(1 - tmpDate.Day); //設定成本月的第一天
                startDate.Text = tmpDate.ToShortDateString();
                // Adding a month to the first day and subtracting one day gives the month's last
                // day, for example March 1 becomes March 31.
                endDate.Text = tmpDate.AddMonths(1).AddDays(-1).ToShortDateString();
                break;
            // The daily view covers one fiscal period: the end lists and the "to" label are hidden
            // and the start lists are set to the current period.
            case "DP":
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "P");
                startDate.Visible = endDate.Visible = false;
                endQP.Visible = endFY.Visible = false;
                toLabel.Visible = false;
                
                setCurrentPeriod();
                break;

            default:
                break;
        }
        GridView1.DataSource = new DataTable();
        GridView1.DataBind();
    }

    private void setCurrentPeriod()
    {
        int currentPeriod = nRPT.getCurrentPeriod();
        // A value is used only when it lies between 190000 and 209900, and it is read as yyyyPP.
        // For 202407 the period list gets index 6 and the year list gets the item whose value is
        // "2024"; if no year item matches, the year selection is left as it was.
        if (currentPeriod > 190000 && currentPeriod < 209900)
        {
            string tt = currentPeriod.ToString();
            int pidx = Convert.ToInt16(tt.Substring(4, 2));
            startQP.SelectedIndex = pidx-1;
            tt = tt.Substring(0, 4);
            for (int i = 0; i < startFY.Items.Count; i++)
            {
                if (startFY.Items[i].Value == tt)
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
    /// Switching timeline resets the range controls to their defaults and queries at once with
    /// those defaults.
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

    private void querying()
    {
        prepareVariable();   //準備查詢條件
        // The message is hidden before the query runs. Afterwards, a visible message means
        // getDBdata caught an error, and its text must not be overwritten.
        message.Visible = false;
        Download.Visible = true;

        DataTable dt = getResult();
        // Heading range text. DP has a single period, so it reads "in" plus that period instead of
        // a from-to pair.
        string t = "from " + nRPT.headerName(start.ToString(), TL) + " to " + nRPT.headerName(end.ToString(), TL);
        if (TL == "DP") t = "in " + nRPT.headerName(start.ToString(), TL);

        // With no rows, the download button is hidden and the range searched is reported instead,
        // unless the query failed.
        if (!(dt.Rows.Count>0))
        {
            Download.Visible = false;
            if (!message.Visible) message.Text = "No record found " + t;
            message.Visible = true;
        }

        Label1.Text = "Hub In Report " + TLdesc + t;
        GridView1.DataSource = dt;
        GridView1.DataBind();
        // Every view is logged with the user name, heading text, URL and session id, including
        // views that found no rows.
        nLog.addLog(User.Identity.Name.ToString(), "viewReport", Label1.Text, Request.Url.ToString(), Session.SessionID.ToString());
        // Label2 is cleared on each query and refilled only for the D and DP timelines.
        Label2.Text = "";
        if (TL == "D" || TL == "DP") getLastDateAmt();
    }

    //準備query search db的參數
    private void prepareVariable()
    {
        // The first checked radio wins, in the order FY, Q, P, D, DP, M. With none checked, TL
        // stays empty and start and end keep their earlier values, which are zero on a fresh
        // request.
        TL = "";
        TLdesc = "";
        if (FY.Checked)
        {
            TL = "FY";
            TLdesc = "(Fiscal year) ";
        }
        else if (Q.Checked)
        {
            TL = "Q";
            TLdesc = "(Fiscal Quarter) ";

        }
        else if (P.Checked)
        {
            TL = "P";
            TLdesc = "(Fiscal Period) ";
        }
        else if (D.Checked)
        {
            TL = "D";
            TLdesc = "(Date) ";
        }
        else if (DP.Checked)
        {
            TL = "DP";
            TLdesc = "(Daily) ";
        }
        else if (M.Checked)
        {
            TL = "M";
            TLdesc = "(Monthly) ";
        }


        if (TL != "")
        {
            // Both bounds start from the year lists, even for D. There the lists are hidden, and
            // their values are kept only when a date box cannot be read.
            start = Convert.ToInt32(startFY.SelectedValue);
            end = Convert.ToInt32(endFY.SelectedValue);
            switch (TL)
            {
                case "D":
                    // The text is read in the server's culture, as the default range is written. It
                    // becomes a yyyyMMdd integer, for example 3/5/2024 becomes 20240305. A blank or
                    // unreadable box keeps the year value.
                    DateTime d;
                    if (DateTime.TryParse(startDate.Text.Trim(), out d)) start = Convert.ToInt32(d.ToString("yyyyMMdd"));
                    if (DateTime.TryParse(endDate.Text.Trim(), out d)) end = Convert.ToInt32(d.ToString("yyyyMMdd"));
                    break;
                case "DP":
                    // Only one period is used: year 2024 with period 7 gives 202407 for both start
                    // and end. The Text of a DropDownList is its selected value.
                    start = start * 100 + Convert.ToInt32(startQP.Text);
                    end = start;
                    break;
                case "M":
                case "Q":
                case "P":
                    // Year and sub-period combine as year * 100 + n, so 2023 with 4 gives 202304.
                    start = start * 100 + Convert.ToInt32(startQP.Text);
                    end = end * 100 + Convert.ToInt32(endQP.Text);
                    break;

            }
        }
    }

    private DataTable getResult()
    {
        // The stored procedure's rows are reshaped by nRPT.getGridViewTable only when there are
        // any; otherwise an empty table without columns is returned.
        DataTable dt = getDBdata();
        if (dt.Rows.Count > 0)
            return nRPT.getGridViewTable(dt, TL);
        else
            return new DataTable();

    }

    private DataTable getDBdata()
    {
        // Maps the timeline code to the number sent as @timeline: FY 1, Q 2, P 3, D 4, DP 5, M 6.
        Hashtable ht = new Hashtable();
        ht.Add("FY", 1);
        ht.Add("Q", 2);
        ht.Add("P", 3);
        ht.Add("D", 4);
        ht.Add("DP",5);
        ht.Add("M", 6);

        DataTable dt = new DataTable();

        using (SqlDB sdb = new SqlDB(ConfigurationManager.ConnectionStrings["DBConnectionString"].ToString()))
        {
            try
            {
                string spName = "sp_HubIn_QueryAcl2";
                // An AmountType value of "0" selects the LDP procedure and any other value selects
                // the Acl one. Both get the same four parameters.
                if (AmountType.SelectedValue == "0") spName = "sp_HubIn_QueryLDP2";

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = spName;
                cmd.CommandType = CommandType.StoredProcedure;

                // An empty TL is not a key, so the indexer returns null and Convert.ToInt32 turns
                // it into 0.
                cmd.Parameters.AddWithValue("@timeline", Convert.ToInt32(ht[TL]));
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);
                // @isOEM is true unless the plant radio is checked.
                cmd.Parameters.AddWithValue("@isOEM", !isPlant.Checked);


                dt = sdb.getDataTableWithCmd(ref cmd);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                message.Visible = true;
                // A failure is shown in the message label and an empty table is returned.
                message.Text = ex.ToString();
            }
        }
        return dt;
    }
    

    /// <summary>
    /// Asks the database for a last date and its amount for the start value, then writes them into
    /// Label2; querying calls it only for D and DP.
    /// </summary>
    private void getLastDateAmt()
    {
        Hashtable ht = new Hashtable();
        ht.Add("FY", 1);
        ht.Add("Q", 2);
        ht.Add("P", 3);
        ht.Add("D", 4);
        ht.Add("DP",3);//DP=P
        ht.Add("M", 6);

        int d = 0, amt = 0;
        using (SqlDB sdb = new SqlDB(ConfigurationManager.ConnectionStrings["DBConnectionString"].ToString()))
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_HubIn_lastPDayAmt");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@inputTime", start);
                cmd.Parameters.AddWithValue("@byTimeLine", Convert.ToInt32(ht[TL]));
                // Both outputs are seeded with 0 and marked Output, and their values are read only
                // after execSqlWithCmd returns.
                SqlParameter pd = cmd.Parameters.AddWithValue("@lastdate", 0);
                SqlParameter pamt = cmd.Parameters.AddWithValue("@amount", 0);
                pd.Direction = ParameterDirection.Output;
                pamt.Direction = ParameterDirection.Output;


                sdb.execSqlWithCmd(ref cmd);
                d = Convert.ToInt32(pd.Value);
                amt = Convert.ToInt32(pamt.Value);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                message.Visible = true;
                message.Text = ex.ToString();
            }
        }
        // Nothing is shown when no positive date came back or the call failed. For example, date
        // 20240305 and amount 1200 give 'date':'20240305','amt':1200.
        if (d > 0) Label2.Text = "'date':'" + d.ToString() + "','amt':" + amt.ToString();
        
    }

    protected void Download_Click(object sender, EventArgs e)
    {
        // Download rebuilds the query from the current control values instead of reading the grid
        // on screen, and writes nothing when no rows are found.
        prepareVariable();   //準備查詢條件
        DataTable dt = getResult();
       
        if (!(dt.Rows.Count > 0)) return;

        string t = "from " + nRPT.headerName(start.ToString(), TL) + " to " + nRPT.headerName(end.ToString(), TL);
        if (TL == "DP") t = "in " + nRPT.headerName(start.ToString(), TL);
         // The file name is built from the range text, with spaces turned into underscores.
         string fileName = "hub_in_reposrt_from_"+t.Replace(" ","_")+".xls";
        string title = "Hub In Report " + t;
        Response.Clear();
        Response.Charset = "";
        Response.Buffer = true;
        Response.ContentType = "application/vnd.ms-excel";
        Response.AddHeader("Content-Disposition", "attachment;filename=\"" + fileName + "\"");


        // mso-number-format:\@ tells Excel to treat every cell as text, so values keep their shown
        // form instead of being converted to numbers or dates.
        string printstr = "<style>td { mso-number-format:\\@;}</style>";
        Response.Write(printstr);


        // The title label and an auto-column grid go into one panel, which is rendered to a string
        // and written after the style block.
        Panel p = new Panel();
        Label label = new Label();
        label.Text = "<b style='font-size:16px'>Hub In Reports</b><br />" + title + "<br />&nbsp;";
        p.Controls.Add(label);



        GridView myDG = new GridView();
        myDG.AutoGenerateColumns = true;
        p.Controls.Add(myDG);

        using (StringWriter stringWrite = new StringWriter())
        {
            using (HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite))
            {
                myDG.DataSource = dt;
                myDG.DataBind();
                p.RenderControl(htmlWrite);
                dt.Dispose();
                Response.Write(stringWrite.ToString());
                // Response.End stops the page here, so none of the page's own markup is added to
                // the file.
                Response.End();
            }
        }
    }
    /// <summary>
    /// Changing the amount type reruns the query with the current range, and so does changing the
    /// OEM choice below.
    /// </summary>
    protected void AmountType_SelectedIndexChanged(object sender, EventArgs e)
    {
        querying();
    }
    protected void isOEM_CheckedChanged(object sender, EventArgs e)
    {
        querying();
    }
    /// <summary>
    /// Clears all six timeline radios. It then picks P with the fiscal panel when the sender is the
    /// fiscal radio, or M with the calendar panel for any other sender, before resetting the range
    /// and querying.
    /// </summary>
    private void change_timetype(RadioButton sender)
    {
       M.Checked = P.Checked = FY.Checked = Q.Checked = D.Checked = DP.Checked = false;
        if (sender.ID == "fiscal")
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
    /// Handler for the time-type radios; the sender's ID decides fiscal or calendar.
    /// </summary>
    protected void fiscal_CheckedChanged(object sender, EventArgs e)
    {
        change_timetype((RadioButton)sender);
    }
}
