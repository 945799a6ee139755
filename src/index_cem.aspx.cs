/*
 * Builds a hub inventory report. The user picks a time grain (fiscal year, quarter, period, month,
 * date range or daily period), a range, an amount or quantity measure and a grouping. The page
 * runs a matching stored procedure and shows the rows in a grid, or sends them as an
 * Excel-readable download. Control changes go through changeTimeline to reset the range controls,
 * then through querying. querying calls prepareVariable to fill the shared fields TL, TLdesc,
 * start and end, which getResult, getDBdata and getLastDateAmt then read, so prepareVariable must
 * run first in every request that queries.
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
using System.Data.SqlClient;  //必須要有
using System.IO;              //必須要有


public partial class index_cem : System.Web.UI.Page
{
    /// <summary>
    /// Timeline code set by prepareVariable: "FY", "Q", "P", "M", "D", "DP", or empty when no radio
    /// is checked. It keys the timeline-number tables and is passed to nRPT for headers and grid
    /// shaping.
    /// </summary>
    String TL = "";
    /// <summary>
    /// start and end hold the range as whole numbers: a year, year*100 plus a quarter, period or
    /// month, or yyyyMMdd for dates.
    /// </summary>
    int start = 0;
    int end = 0;
    String TLdesc = "";


    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // The handler is hooked to the client's endRequest, so the script function loadpage
            // runs again after every partial postback, not only after the first load.
            ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "init", "Sys.WebForms.PageRequestManager.getInstance().add_endRequest(loadpage);", true);
            startDate.Attributes.Add("onclick", "calendar(this)");
            endDate.Attributes.Add("onclick", "calendar(this)");
            no_type.Attributes.Add("onchange", "amount_type_change()");
            K_UON.Attributes.Add("onclick", "amount_type_change()");
            // Initial state is OEM grouping in calendar mode; change_timetype then picks the
            // daily-period timeline and runs the first query.
            isOEM.Checked=calender.Checked=true;
            change_timetype(calender);
        }
    }


    /// <summary>
    /// Fills both year lists from 2007 through next year. The value is the bare year and the text
    /// carries the prefix.
    /// </summary>
    private void setYear(string pfx)
    {
        startFY.Items.Clear();
        endFY.Items.Clear();
        int thisYear=DateTime.Today.Year;
        for (int iYear = 2007; iYear <= thisYear+1; iYear++)
        {
            startFY.Items.Add(new ListItem(pfx+iYear.ToString(), iYear.ToString()));
            endFY.Items.Add(new ListItem(pfx+iYear.ToString(), iYear.ToString()));
        }
        // The last item is next year, so Count-2 selects the current year in both lists.
        endFY.SelectedIndex = startFY.SelectedIndex = startFY.Items.Count-2;
    }


    /// <summary>
    /// showAll runs first, so each case only has to hide the controls its timeline doesn't use.
    /// </summary>
    private void changeTimeline(RadioButton rbtn)
    {
        showAll();

        String id = rbtn.ID;
        switch (id)
        {
            case "Q":   //Quarter
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "Q");
                startDate.Visible = endDate.Visible=false;
                break;
            case "M":   //Monthly
                nRPT.setYear(ref startFY, ref endFY, "");
                nRPT.setDDL(ref startQP, ref endQP, "M");
                startDate.Visible = endDate.Visible = false;
                break;
            case "P":   //Period
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "P");
                startDate.Visible = endDate.Visible = false;
                break;
            case "FY":  //Year
                nRPT.setYear(ref startFY, ref endFY, "FY");
                startDate.Visible = endDate.Visible = false;
                startQP.Visible = endQP.Visible = false;
                // The year range defaults to the second-last through the last entry of the lists
                // nRPT built.
                startFY.SelectedIndex = startFY.Items.Count - 2;
                endFY.SelectedIndex = endFY.Items.Count - 1;
                break;
            case "D":   //Date
                startFY.Visible = endFY.Visible = false;
                startQP.Visible = endQP.Visible = false;
                DateTime nd = DateTime.Today;
                // Moves back to the first of this month; for example, on day 17, AddDays(-16)
                // gives day 1. The end box gets the day before the first of next month, which is
                // the month's last day.
                nd = nd.AddDays(1 - nd.Day);
                startDate.Text = nd.ToShortDateString();
                endDate.Text = nd.AddMonths(1).AddDays(-1).ToShortDateString();
                break;
            case "DP":  //Daily Period
                //調整 UI
                nRPT.setYear(ref startFY, ref endFY, "FY");
                nRPT.setDDL(ref startQP, ref endQP, "P");    //開始/結束 區間
                startDate.Visible = endDate.Visible = false;
                // A daily period covers only one period, so only the start lists stay visible.
                endQP.Visible = endFY.Visible = false;
                toLabel.Visible = false;
                setCurrentPeriod();
                break;
        }
        // The grid is emptied so old rows aren't shown under the new timeline until the next query
        // fills it.
        GridView1.DataSource = new DataTable();
        GridView1.DataBind();
    }



    private void setCurrentPeriod()
    {
        int thisPeriod = nRPT.getCurrentPeriod();   //2011XX=2011年XX月
        // The value is read as yyyyPP. Anything outside this range leaves the current selections
        // as they are.
        if (thisPeriod > 190000 && thisPeriod < 209900)
        {
            string p =thisPeriod.ToString();
            int iPeriod = Convert.ToInt16(p.Substring(4, 2));
            // This assumes the period list starts at period 1, so period 03 selects index 2.
            startQP.SelectedIndex = iPeriod-1;
            p = p.Substring(0, 4);
            // The year part is matched against the list values, which are bare years; if no value
            // matches, the year selection is left unchanged.
            for (int a = 0; a < startFY.Items.Count; a++)
            {
                if (startFY.Items[a].Value == p)
                {
                    startFY.SelectedIndex = a;
                    break;
                }
            }
        }
    }


    private void showAll()
    {
        startDate.Visible=startFY.Visible=startQP.Visible=endDate.Visible=endFY.Visible=endQP.Visible=toLabel.Visible=true;
    }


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
    /// message is hidden before the query, so getDBdata can turn it on with exception text, and the
    /// no-record branch below then leaves that text in place.
    /// </summary>
    private void querying()
    {
        prepareVariable();

        message.Visible = false;
        Download.Visible = true;
        DataTable dt = getResult();

        // Show 無資料
        string tstr = "from " + nRPT.headerName(start.ToString(), TL) + " to " + nRPT.headerName(end.ToString(), TL);
        // A daily period is a single period, so the header reads "in X" rather than a from-to
        // range.
        if (TL == "DP") tstr = "in " + nRPT.headerName(start.ToString(), TL);
        if (dt.Rows.Count <= 0)
        {
            Download.Visible = false;
            // A failed query keeps its error text.
            if (!message.Visible) message.Text = "No record found " + tstr;
            message.Visible = true;
        }

        Label1.Text = "Hub Inventory/CEM Report By " + no_type.SelectedItem.Text + " " + TLdesc + tstr;
        GridView1.DataSource = dt;
        GridView1.DataBind();

        // Each view is logged with the header text built just above as the description.
        nLog.addLog(User.Identity.Name.ToString(), "viewReport", Label1.Text, Request.Url.ToString(), Session.SessionID.ToString());
        Label2.Text = "";
        // Only the date timelines show the last day's figure, and Label2 was cleared just above,
        // so it stays empty otherwise.
        if (TL == "D" || TL == "DP") getLastDateAmt();
    }

    /// <summary>
    /// The radios are tested in a fixed order, and the first checked one sets TL. If none is
    /// checked, TL stays empty and start and end keep their values from earlier in this request, or
    /// zero on a fresh page instance.
    /// </summary>
    private void prepareVariable()
    {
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
            // The year comes first. The date case replaces it when a box parses, and the other
            // cases multiply it by 100 and add the sub-unit.
            start = System.Convert.ToInt32(startFY.SelectedValue);
            end = System.Convert.ToInt32(endFY.SelectedValue);
            switch (TL)
            {
                case "D":  //Date
                    // Dates are read in the server's culture, as the default range is written; a
                    // blank or unreadable box leaves the FY value in place of the date.
                    DateTime d;
                    if (DateTime.TryParse(startDate.Text.Trim(), out d)) start = System.Convert.ToInt32(d.ToString("yyyyMMdd"));
                    if (DateTime.TryParse(endDate.Text.Trim(), out d)) end = System.Convert.ToInt32(d.ToString("yyyyMMdd"));
                    TLdesc = "(Date) ";
                    break;
                case "DP":  //P->DP
                    // For example, year value Y and period 3 give Y*100+3. end is set equal to
                    // start, since the end lists are hidden for DP.
                    start = start * 100 + System.Convert.ToInt32(startQP.Text);
                    end = start;
                    break;
                case "M":
                case "Q":
                case "P":  //Quarter(Q)/Period(P)/Monthly(M)
                    // For example, quarter 2 of year Y gives Y*100+2; a month or period is encoded
                    // the same way.
                    start = start * 100 + System.Convert.ToInt32(startQP.Text);
                    end = end * 100 + System.Convert.ToInt32(endQP.Text);
                    break;
            }
        }
    }

    private DataTable getResult()
    {
        DataTable dt = getDBdata();
        // An empty result comes back as a column-less table. Otherwise nRPT reshapes the rows for
        // the grid according to TL.
        return dt.Rows.Count <= 0 ? new DataTable() : nRPT.getGridViewTable(dt, TL);
    }


    DataTable getDBdata()
    {
        // Maps the timeline code to the number the procedure expects. An empty TL finds nothing,
        // and Convert.ToInt32(null) gives 0.
        Hashtable tlH = new Hashtable();
        tlH.Add("FY", 1);
        tlH.Add("Q", 2);
        tlH.Add("P", 3);
        tlH.Add("D", 4);
        tlH.Add("DP", 5);
        tlH.Add("M", 6);

        DataTable dt = new DataTable();
        using (SqlDB rs = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                // The procedure name is built from a fixed prefix, then "QTY_" when the second
                // measure item is chosen, then each checked grouping box's suffix. For example,
                // quantity with CEM gives sp_HubInv_QueryLDP_QTY_CEM.
                string sqlSp1 = "sp_HubInv_QueryLDP_";
                if (no_type.SelectedIndex == 1) sqlSp1 += "QTY_";
                if (isOEM.Checked) sqlSp1 += "OEM";
                if (isCEM.Checked) sqlSp1 += "CEM";
                if (isPlant.Checked) sqlSp1 += "Plant";
                if (isOEMCEM.Checked) sqlSp1 += "OEMCEM";
                if (isCEMOEM.Checked) sqlSp1 += "CEMOEM";
                if (isCEMLOC.Checked) sqlSp1 += "CEMLoc";

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = sqlSp1;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@timeline", System.Convert.ToInt32(tlH[TL]));
                cmd.Parameters.AddWithValue("@start", start);
                cmd.Parameters.AddWithValue("@end", end);
                dt = rs.getDataTableWithCmd(ref cmd);
                cmd.Dispose();
            }
            catch (Exception exc)
            {
                message.Visible = true;
                message.Text = exc.ToString();
            }
        }

        // In thousands mode each tamt value is divided by 1000 and rounded in place; for example,
        // 12,400 becomes 12. An empty table passes through unchanged.
        if (K_UON.Checked) foreach (DataRow r in dt.Rows) r["tamt"] = Math.Round(System.Convert.ToDouble(r["tamt"]) / 1000, 0);
        return dt;
    }


    /// <summary>
    /// Fetches the last day's figure for the selected start through output parameters and puts it
    /// in Label2. DP maps to 3 here, the period number, not 5 as in getDBdata.
    /// </summary>
    private void getLastDateAmt()
    {
        Hashtable tlH = new Hashtable();
        tlH.Add("FY", 1);
        tlH.Add("Q", 2);
        tlH.Add("P", 3);
        tlH.Add("D", 4);
        tlH.Add("DP", 3);
        tlH.Add("M", 6);
        int lastDate = 0;
        int lastDateAmt = 0;

        using (SqlDB rs = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter sp_amt;
                // Quantity uses a different procedure from amount. The amount procedure also takes
                // an inventory flag.
                if (no_type.SelectedIndex == 1)
                {
                    cmd.CommandText = "sp_HubIO_lastPDayQty";
                    sp_amt = cmd.Parameters.AddWithValue("@qty", 0);
                }
                else
                {
                    cmd.CommandText = "sp_HubIO_lastPDayAmt";
                    cmd.Parameters.AddWithValue("@isInventory", true);  //for inventory
                    sp_amt = cmd.Parameters.AddWithValue("@amount", 0);
                }
                cmd.Parameters.AddWithValue("@inputTime", start);
                cmd.Parameters.AddWithValue("@byTimeLine", System.Convert.ToInt32(tlH[TL]));
                // AddWithValue seeds both outputs with 0, and their direction is switched to
                // output before the call so the procedure can write back.
                SqlParameter lastDateSP = cmd.Parameters.AddWithValue("@lastdate", 0);
                lastDateSP.Direction = ParameterDirection.Output;
                sp_amt.Direction = ParameterDirection.Output;
                rs.execSqlWithCmd(ref cmd);
                lastDate = System.Convert.ToInt32(lastDateSP.Value);
                lastDateAmt = System.Convert.ToInt32(sp_amt.Value);
                // Rounded to whole thousands as the grid is, e.g. 1999 becomes 2.
                if(K_UON.Checked) lastDateAmt = (int)Math.Round(lastDateAmt / 1000.0, 0);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                message.Visible = true;
                message.Text = ex.ToString();
            }
        }

        // Label2 gets quoted key-value text such as 'date':'D','amt':N. When lastDate is 0 or the
        // call failed, Label2 stays empty.
        if(lastDate>0) Label2.Text = "'date':'" + lastDate.ToString() + "','amt':"+lastDateAmt.ToString();
    }


    protected void Download_Click(object sender, EventArgs e)
    {
        // Page fields aren't kept between requests, so the variables and data are rebuilt from the
        // controls before the export.
        prepareVariable();
        DataTable dt = getResult();
        if (dt.Rows.Count <= 0)
        {
            return;
        }
        else
        {
            string tstr = "from " + nRPT.headerName(start.ToString(), TL) + " to " + nRPT.headerName(end.ToString(), TL);
            if (TL == "DP") tstr = "in " + nRPT.headerName(start.ToString(), TL);
            // Spaces in the range text become underscores so the file name has no blanks.
            string fileName = "hub_inventory_reposrt_from_" + tstr.Replace(" ", "_") + ".xls";
            string title = "Hub Inventory Report " + tstr;

            Response.Clear();
            Response.Charset = "";
            Response.Buffer = true;
            Response.ContentType = "application/vnd.ms-excel";
            Response.AddHeader("Content-Disposition", "attachment;filename=\"" + fileName + "\"");

            // mso-number-format with \@ makes Excel treat every cell as text, so codes and numbers
            // keep the form they have in the HTML.
            String style = @"<style>td { mso-number-format:\@;}</style>";
            Response.Write(style);

            // A title label and an auto-column grid are rendered into one panel. The HTML markup
            // is then sent as the .xls body.
            Panel panel = new Panel();
            Label lbl = new Label();
            lbl.Text = "<b style='font-size:16px'>Hub Inventory Reports</b><br />" + title + "<br />&nbsp;";
            panel.Controls.Add(lbl);

            GridView grid1 = new GridView();
            grid1.AutoGenerateColumns = true;
            panel.Controls.Add(grid1);

            using (StringWriter sw = new StringWriter())
            {
                using (HtmlTextWriter htw = new HtmlTextWriter(sw))
                {
                    grid1.DataSource = dt;
                    grid1.DataBind();

                    panel.RenderControl(htw);
                    dt.Dispose();
                    Response.Write(sw.ToString());
                    // Response.End stops the page, so no page markup is added after the exported
                    // table.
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
    protected void fiscal_CheckedChanged(object sender, EventArgs e)
    {
        change_timetype((RadioButton)sender);
    }

    /// <summary>
    /// Clears all six timeline radios, then checks the default one for the mode: period for fiscal,
    /// daily period otherwise. It shows the matching panel, resets the range controls and queries.
    /// </summary>
    private void change_timetype(RadioButton objRBtn)
    {
        M.Checked = P.Checked = FY.Checked = Q.Checked = D.Checked = DP.Checked = false;
        if (objRBtn.ID == "fiscal")
        {
            P.Checked = true;
            calender_type_panel.Visible = false;
            fiscal_type_panel.Visible = true;

            changeTimeline(P);
        }
        else
        {
            DP.Checked = true;
            calender_type_panel.Visible = true;
            fiscal_type_panel.Visible = false;

            changeTimeline(DP);
        }
        querying();
    }
    protected void type_SelectedIndexChanged(object sender, EventArgs e)
    {
        swapAmtQty();
    }

    /// <summary>
    /// Switching to quantity sets the target to 0. Switching back restores the default only while
    /// the target is still 0, so a value the user entered is kept.
    /// </summary>
    private void swapAmtQty()
    {
        amount_qty.Text = no_type.SelectedItem.Text;
        if (no_type.SelectedIndex == 1)
        {
            hubTarget.Text = "0";
        }
        else
        {
            if (hubTarget.Text == "0") hubTarget.Text = "5000000";
        }

        querying();
    }
}
