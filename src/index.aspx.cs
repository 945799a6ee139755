/*
 * Drives a hub inventory report page that turns the selected time scale, range, amount type and
 * source into a stored-procedure query, then shows the rows in a grid or streams them as an Excel
 * download. Each event handler calls prepareVariable to fill the shared fields TL, TLdesc, start
 * and end from the controls, then getResult, which calls getDBdata and then reshapes the table
 * through nRPT. changeTimeline must run before a query when the scale changes, because it rebuilds
 * the year and period lists that prepareVariable reads. For daily scales, getLastDateAmt adds a
 * last-date figure to Label2.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public partial class index : System.Web.UI.Page
{
	/// <summary>
	/// Time-scale code chosen by prepareVariable ("FY", "Q", "P", "D", "DP", "M", or empty when no
	/// scale button is checked); it picks the procedure's timeline number and the header wording.
	/// </summary>
	private String TL = "";
	/// <summary>
	/// Range bounds in one of three shapes: a year such as 2016, year*100+period such as 201603, or
	/// a yyyyMMdd date such as 20160315.
	/// </summary>
	private int start = 0;
	private int end = 0;
	/// <summary>
	/// Scale wording put before the range in the report title, e.g. "(Fiscal Quarter) ".
	/// </summary>
	private String TLdesc = "";
	
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Registers the client function loadpage2 to run after every partial postback, so page
            // script is set up again each time an update panel refreshes.
            ScriptManager.RegisterStartupScript(Page, GetType(), "init", "Sys.WebForms.PageRequestManager.getInstance().add_endRequest(loadpage2);", true);
			
			startDate.Attributes.Add("onclick", "calendar(this)");
			endDate.Attributes.Add("onclick", "calendar(this)");
			no_type.Attributes.Add("onchange", "amount_type_change()");
			K_UON.Attributes.Add("onclick", "amount_type_change()");
            // The first view opens on the calendar scales with the OEM source; change_timetype
            // selects the daily scale and runs the first query.
            isOEM.Checked = calender.Checked = true;
			change_timetype(calender);
        }
    }

    private void setYear(String pfx)
    {
        startFY.Items.Clear();
        endFY.Items.Clear();

        int maxYr = DateTime.Today.Year;
        for (int yr = 2007; yr <= (maxYr+1); yr++)
		{
			startFY.Items.Add(new ListItem((pfx+yr), yr.ToString()));
			endFY.Items.Add(new ListItem((pfx+yr), yr.ToString()));
		}
		// The list runs up to next year, so the second-to-last item is the current year; in 2016
		// the years are 2007 to 2017 and 2016 is selected.
		endFY.SelectedIndex = startFY.SelectedIndex = startFY.Items.Count-2;
    }
	private void changeTimeline(RadioButton rb)
	{
		// Every control is made visible first, and each case then hides the ones its scale does
		// not use.
		showAll();
		DateTime d;
		switch (rb.ID)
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
				// The fiscal-year range defaults to the last two years in the list.
				startFY.SelectedIndex = (startFY.Items.Count-2);
				endFY.SelectedIndex = (endFY.Items.Count-1);
				break;
			case "D":
				startFY.Visible = endFY.Visible = false;
				startQP.Visible = endQP.Visible = false;
				d = DateTime.Today;
				// Moves back to the first of the month, and the end box gets the month's last day:
				// on 3/15/2016 the boxes read 3/1/2016 and 3/31/2016.
				d = d.AddDays(1 - d.Day);
				startDate.Text = d.ToShortDateString();
				endDate.Text = (d.AddMonths(1).AddDays(-1).ToShortDateString());
				break;
			case "DP":
				nRPT.setYear(ref startFY, ref endFY, "FY");
				nRPT.setDDL(ref startQP, ref endQP, "P");
				startDate.Visible = endDate.Visible = false;
				// A daily view covers one period, so the end pickers and the "to" label are hidden
				// and prepareVariable copies start into end.
				endQP.Visible = endFY.Visible = false;
				toLabel.Visible = false;

				setCurrentPeriod();
				break;
		}
		// Binding an empty table clears rows left from the previous scale.
		GridView1.DataSource = new DataTable();
		GridView1.DataBind();
	}
	
	private void setCurrentPeriod()
	{
		int curPeriod = nRPT.getCurrentPeriod();
		// The check accepts only a six-digit yyyyMM value. For 201603, the month digits "03"
		// select index 2 of the period list and "2016" selects that year, if it is listed.
		if (curPeriod > 190000 && curPeriod < 209900)
		{
			String[] sp = curPeriod.ToString().Split(new Char[]{','});
			int month = Convert.ToInt16(sp[0].Substring(4, 2));
			startQP.SelectedIndex = month -1 ;
			sp[0] = sp[0].Substring(0,4);
			for (int i = 0; i < startFY.Items.Count; i++)
			{
				if (startFY.Items[i].Value == sp[0])
				{
					startFY.SelectedIndex = i;
					break;
				}
			}
		}
		
	}
	
	//show both start period and ending period
	private void showAll()
	{
		startDate.Visible =  startFY.Visible = startQP.Visible = toLabel.Visible = 
			endDate.Visible = endFY.Visible = endQP.Visible = true;		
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

	private void querying()
	{
		prepareVariable();
		// Hidden before getDBdata runs, so after the call a visible message can only mean the
		// query failed and set its own text.
		message.Visible = false;
		Download.Visible = true;
        DataTable dt = getResult();

        String timeline = "from "+nRPT.headerName(start.ToString(), TL)+" to "+nRPT.headerName(end.ToString(), TL);
        // A daily view covers a single period, so its heading names one period instead of a range.
        if (TL == "DP") timeline = "in "+nRPT.headerName(start.ToString(), TL);
		if (!(dt.Rows.Count > 0)) 
		{
			Download.Visible = false;
			// A failed query keeps its error text.
			if (!message.Visible) message.Text = "No record found "+timeline;
			message.Visible = true;
		}
        Label1.Text = "Hub Inventory Report By " + no_type.SelectedItem.Text + " " + TLdesc + timeline;
		GridView1.DataSource = dt;
		GridView1.DataBind();
		// Each view is logged with the user, the title just built, the URL and the session.
		nLog.addLog(User.Identity.Name.ToString(),"viewReport",Label1.Text, Request.Url.ToString(), Session.SessionID.ToString());
		Label2.Text = "";
		// Label2 is cleared on every query and filled again only for the two daily scales.
		if (TL == "D" || TL == "DP") getLastDateAmt();
	}

	private void prepareVariable()
	{
		//TL = timeline type
		TL = "";
		TLdesc = "";
        if (FY.Checked) { TL = "FY"; TLdesc = "(Fiscal year) "; }
		else if (Q.Checked) { TL = "Q"; TLdesc = "(Fiscal Quarter) "; }
		else if (P.Checked) { TL = "P"; TLdesc = "(Fiscal Period) "; }
		else if (D.Checked) {  TL = "D"; TLdesc = "(Date) "; }
		else if (DP.Checked) {  TL = "DP"; TLdesc = "(Daily) "; }
		else if (M.Checked) {  TL = "M"; TLdesc = "(Monthly) "; }
		
		/****prepare check value {start & end****/
        if (TL != "")
        {
            // Every scale starts from the chosen year values; the switch below widens them to the
            // scale's own format.
            start = Convert.ToInt32(startFY.SelectedValue);
            end = Convert.ToInt32(endFY.SelectedValue);
            switch (TL)
            {
                case "Q":
                case "P":
                case "M":
                    // The period number is appended as two more digits: year 2016 with period 3
                    // gives 201603.
                    start = start * 100 + Convert.ToInt32(startQP.Text);
                    end = end * 100 + Convert.ToInt32(endQP.Text);
                    break;
                case "D":
                    // The date is read in the server's culture, as the default range is written. A
                    // blank or unreadable box keeps the year value read above, and a date becomes
                    // yyyyMMdd, so 3/15/2016 becomes 20160315.
                    DateTime d;
                    if (DateTime.TryParse(startDate.Text.Trim(), out d)) start = Convert.ToInt32(d.ToString("yyyyMMdd"));
                    if (DateTime.TryParse(endDate.Text.Trim(), out d)) end = Convert.ToInt32(d.ToString("yyyyMMdd"));
                    TLdesc = "(Date) ";
                    break;
                case "DP":
                    start = (start * 100) + Convert.ToInt32(startQP.Text);
                    end = start;
                    break;
            }
        }
		/****end check value****/
	}
	
	private DataTable getResult()
	{
		DataTable dt = getDBdata();
		if (dt.Rows.Count > 0)
		{
			// nRPT reshapes the raw rows for the grid according to the scale; an empty result
			// skips it and returns an empty table.
			return nRPT.getGridViewTable(dt, TL);
		}
		else return new DataTable();
	}

	private DataTable getDBdata()
	{
		// Maps each scale code to the number the procedure expects as @timeline; the daily scale
		// uses 5 here.
		Hashtable byType = new Hashtable();
		byType.Add("FY", 1);
		byType.Add("Q", 2);
		byType.Add("P", 3);
		byType.Add("D", 4);
		byType.Add("DP", 5);
		byType.Add("M", 6);
	
		DataTable dt = new DataTable();
		using(SqlDB oDB=new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
		{
			try
			{
                string cmdStr = "sp_HubInv_QueryLDP_";
                // The procedure name is built from parts: quantity mode (index 1) adds "QTY_", and
                // each checked source adds its name, e.g. "sp_HubInv_QueryLDP_QTY_OEM".
                if (no_type.SelectedIndex == 1) cmdStr += "QTY_";
                if (isOEM.Checked) cmdStr += "OEM";
                if (isCEM.Checked) cmdStr += "CEM";
                if (isPlant.Checked) cmdStr += "Plant";

				SqlCommand cmd=new SqlCommand();
				cmd.CommandText=cmdStr;
				cmd.CommandType=CommandType.StoredProcedure;
				
				cmd.Parameters.AddWithValue("@timeline",Convert.ToInt32(byType[TL]));
				cmd.Parameters.AddWithValue("@start",start);
				cmd.Parameters.AddWithValue("@end",end);
				
				dt=oDB.getDataTableWithCmd(ref cmd);
				cmd.Dispose();
			}
			catch(Exception ex)
			{
				// On failure dt stays an empty table and the error text is shown, which querying
				// then leaves in place.
				message.Visible = true;
				message.Text = ex.ToString();
			}
		}
        // Thousands mode divides and rounds each tamt value: 12345 becomes 12.
        if (K_UON.Checked)
        {
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                dr["tamt"] =Math.Round(Convert.ToDouble(dr["tamt"]) / 1000);
            }
        }
		return dt;
	}
	
	private void getLastDateAmt()
	{
		Hashtable byType = new Hashtable();
		byType.Add("FY", 1);
		byType.Add("Q", 2);
		byType.Add("P", 3);
		byType.Add("D", 4);
		// Unlike getDBdata, this map sends the daily scale as 3.
		byType.Add("DP", 3);
		byType.Add("M", 6);
		
		int lPDate = 0;
		int Amt = 0;
		using(SqlDB oDB=new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
		{
			try
			{
				SqlCommand cmd=new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter amtSP;
                if (no_type.SelectedIndex == 1)
                {
                    cmd.CommandText = "sp_HubIO_lastPDayQty";
                    amtSP = cmd.Parameters.AddWithValue("@qty", 0);
                }
                else
                {
                    cmd.CommandText = "sp_HubIO_lastPDayAmt";
                    cmd.Parameters.AddWithValue("@isInventory", true);
                    amtSP = cmd.Parameters.AddWithValue("@amount", 0);
                }
				cmd.Parameters.AddWithValue("@inputTime",start);
				cmd.Parameters.AddWithValue("@byTimeLine",Convert.ToInt32(byType[TL]));
				
				// The procedure returns the last date and the amount or quantity through output
				// parameters, which are read once the command has run.
				SqlParameter lastDateSP = cmd.Parameters.AddWithValue("@lastdate",0);
                lastDateSP.Direction =ParameterDirection.Output;
                amtSP.Direction = ParameterDirection.Output;
                oDB.execSqlWithCmd(ref cmd);
                lPDate = Convert.ToInt32(lastDateSP.Value);
                Amt = Convert.ToInt32(amtSP.Value);
                if (K_UON.Checked)
                    Amt = (int)Math.Round(Amt / 1000.0);
                cmd.Dispose();
			}
			catch(Exception ex)
			{
				message.Visible = true;
				message.Text = ex.ToString();
			}
		}
		// Only a positive date is shown, written as a fragment such as 'date':'20160315','amt':12.
		if (lPDate > 0) Label2.Text = "'date':'"+lPDate.ToString()+"','amt':"+Amt.ToString();
    }
	
	protected void Download_Click(object sender, EventArgs e)
	{
		prepareVariable();
		DataTable dt = getResult();
		// An empty result ends the handler before anything is written to the response.
		if (!(dt.Rows.Count > 0)) return;
        
		String timeline = "from "+nRPT.headerName(start.ToString(), TL)+" to "+nRPT.headerName(end.ToString(), TL);
        if (TL == "DP") timeline = "in " + nRPT.headerName(start.ToString(), TL);
        String title = "Hub Inventory Report "+timeline;
        // Spaces in the range text become underscores in the file name.
        String filename = "hub_inventory_reposrt_from_" + timeline.Replace(" ", "_") + ".xls";
        
		Response.Clear();
        Response.Charset = "";

        Response.Buffer = true;
        Response.ContentType = "application/vnd.ms-excel";
		Response.AddHeader("Content-Disposition", "attachment;filename=\""+filename+"\"");
		
		// The Excel number format "@" makes each cell text, so values such as 201603 are not
		// turned into numbers.
		String style = @"<style>td { mso-number-format:\@;}</style>";
		Response.Write(style);

        System.Web.UI.WebControls.Panel pan = new System.Web.UI.WebControls.Panel();
        Label head = new Label();
        head.Text = "<b style='font-size:16px'>Hub Inventory Reports</b><br />" + title + "<br />&nbsp;";
        pan.Controls.Add(head);
        System.Web.UI.WebControls.GridView gv = new GridView();
        gv.AutoGenerateColumns = true;
        pan.Controls.Add(gv);

        using (System.IO.StringWriter sw = new System.IO.StringWriter())
        {
            using (HtmlTextWriter hw = new HtmlTextWriter(sw))
            {
                gv.DataSource = dt;
                gv.DataBind();
                pan.RenderControl(hw);
                dt.Dispose();

                Response.Write(sw.ToString());
                // Ending the response here stops the page's own markup from being added after the
                // exported table.
                Response.End();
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
	
	private void change_timetype(RadioButton type)
	{
		// All scale buttons are cleared first so that only the default for the chosen type stays
		// checked; the fiscal type defaults to periods, and the calendar type defaults to daily.
		M.Checked = P.Checked = FY.Checked = Q.Checked = D.Checked = DP.Checked = false;
		if (type.ID == "fiscal")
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

    private void swapAmtQty()
    {
        amount_qty.Text = no_type.SelectedItem.Text;
        // Quantity mode sets the target to 0; going back to amounts puts back 5000000 only if the
        // target is still 0, so a value the user typed is kept.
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
