/*
 * Shows a daily hub inventory summary in grid1 and offers the same data as a spreadsheet download.
 * loadGrid and loadXML both call getDT with the day before the date in summaryDate, encoded as a
 * yyyyMMdd integer, and the isK checkbox adds the @isK flag. After binding, grid1_DataBound
 * rebuilds the header into two levels with grouped columns and separator cells. grid1_RowDataBound
 * then colours cells and attaches client-side click handlers. The download renames and orders the
 * 17 result columns before handing them to Xcel under a matching two-level header.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

public partial class InventorySummary : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
           
            // With the one-day offset used below, the first view shows yesterday's figures.
            summaryDate.Text = DateTime.Today.ToString("MM/dd/yyyy");
            loadGrid();
        }
    }

    private void loadXML()
    {
        DateTime date = Convert.ToDateTime(summaryDate.Text);
        
        // Example: a summaryDate on the 10th of a month queries the 9th, passed as its eight-digit
        // yyyyMMdd integer.
        DataTable dt = getDT(Convert.ToInt32(date.AddDays(-1).ToString("yyyyMMdd")));
        // A failed query leaves its error in the message and nothing to download.
        if (dt.Columns.Count == 0) return;

        dt.TableName = "Hub Summary on " + date.ToString("ddMMMyyyy");

        // Each call moves a column to the given position and renames it. The calls run in
        // ascending index order, so a column already placed keeps its position when a later column
        // is inserted after it; the 17 calls fill positions 0 to 16.
        DTChange(dt, "oem", "OEM", 0);
        DTChange(dt, "plant", "Plant", 1);
        DTChange(dt, "fcst", "Current Period VMI Booking", 2);
        DTChange(dt, "inAmt", "HUB In", 3);
        DTChange(dt, "outAmt", "HUB Out", 4);
        DTChange(dt, "delta", "Delta", 5);
        DTChange(dt, "fg_total", "Current Period HUB In backlog total", 6);
        DTChange(dt, "fg_available", "Available", 7);
        DTChange(dt, "fg_bal", "Balance to Build", 8);
        DTChange(dt, "over12weeks", "Aging Over 12 Weeks", 9);
        DTChange(dt, "over8weeks", "Aging Over 8 Weeks", 10);
        DTChange(dt, "over6weeks", "Aging Over 6 Weeks", 11);
        DTChange(dt, "over4weeks", "Aging Over 4 Weeks", 12);
        DTChange(dt, "over2weeks", "Aging Over 2 Weeks", 13);
        DTChange(dt, "lessthen2weeks", "Aging less then 2 weeks", 14);
        DTChange(dt, "intransit", "In Transit", 15);
        DTChange(dt, "total", "Total", 16);

       // The table's owning DataSet, not the table itself, is given to Xcel.
       DataSet ds = dt.DataSet;
       Xcel xcel = new Xcel();

       xcel.dataset = ds;
       // The header text mirrors the layout grid1_DataBound builds: three stand-alone columns,
       // then the PTD, backlog and aging groups above their second-row labels.
       xcel.makeCell(1, 1, 0, 1, "OEM");
       xcel.makeCell(1, 2, 0, 1, "Plan");
       xcel.makeCell(1, 3, 0, 1, "Current Period VMI Booking");
       xcel.makeCell(1, 4, 2, 0, "PTD HUB-In-Out Status");
       xcel.makeCell(1, 7, 2, 0, "Current period HUB In backlog");
       xcel.makeCell(1, 10, 7, 0, "Hub Inventory Aging");

       xcel.makeCell(2, 4, 0, 0, "In");
       xcel.makeCell(2, 5, 0, 0, "Out");
       xcel.makeCell(2, 6, 0, 0, "Delta");
       xcel.makeCell(2, 7, 0, 0, "Total");
       xcel.makeCell(2, 8, 0, 0, "F.G. Available");
       xcel.makeCell(2, 9, 0, 0, "Balance to Build");
       xcel.makeCell(2, 10, 0, 0, "Over 12 Weeks");
       xcel.makeCell(2, 11, 0, 0, "Over 8 Weeks");
       xcel.makeCell(2, 12, 0, 0, "Over 6 Weeks");
       xcel.makeCell(2, 13, 0, 0, "Over 4 Weeks");
       xcel.makeCell(2, 14, 0, 0, "Over 2 Weeks");
       xcel.makeCell(2, 15, 0, 0, "Less then 2 Weeks");
       xcel.makeCell(2, 16, 0, 0, "In Transit");
       xcel.makeCell(2, 17, 0, 0, "Total");

       xcel.Run();
       xcel.download("HUB_Summary_" + date.ToString("dd_MMM_yyyy"));

    }

    /// <summary>
    /// Lookup is by the stored-procedure column name, so a missing field makes dt.Columns[field]
    /// null and the call throws. SetOrdinal must come first, since after the rename the column can
    /// no longer be found by field.
    /// </summary>
    private void DTChange(DataTable dt, string field, string name, int index)
    { 
        dt.Columns[field].SetOrdinal(index);
        dt.Columns[field].ColumnName = name;
    }

    /// <summary>
    /// Writes a viewReport entry to nLog with the user, title, URL and session before querying.
    /// </summary>
    private void loadGrid()
    {
        DateTime date = Convert.ToDateTime(summaryDate.Text);

        title.Text = "Hub Inventory Summary in " + date.ToString("dd MMM,yyyy");

        nLog.addLog(User.Identity.Name.ToString(), "viewReport", title.Text, Request.Url.ToString(), Session.SessionID);//insert log

        grid1.DataSource = getDT(Convert.ToInt32(date.AddDays(-1).ToString("yyyyMMdd")));
        grid1.DataBind();
    }
        
    /// <summary>
    /// Runs sp_HubSummary for one day on the YieldTrend connection. On failure the exception text
    /// appears in message and the empty table is returned; it binds as an empty grid and makes
    /// loadXML stop early.
    /// </summary>
    private DataTable getDT(int idate)
    {            
        DataTable dt = new DataTable();

        using (SqlDB SqlDB1 = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sql = "sp_HubSummary";
                
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@idate", idate);

                // When the box is unchecked, @isK is not sent at all rather than sent as false.
                if (isK.Checked) cmd.Parameters.AddWithValue("@isK", true);

                dt = SqlDB1.getDataTableWithCmd(ref cmd);
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                message.Visible = true;
                message.Text = ex.ToString();
            }
        }

        return dt;
    }

    /// <summary>
    /// GridView's first child control is its inner Table, whose row 0 is the rendered header; this
    /// handler reshapes it after binding.
    /// </summary>
    protected void grid1_DataBound(object sender, EventArgs e)
    { 
        //Specify your Header row and add to the .NET Table
        Table table = (Table)grid1.Controls[0];
        TableRow firstRow = table.Rows[0];

        // The new row is inserted above the original header, which becomes the lower header level.
        GridViewRow headerGridRow = new GridViewRow(1, -1, DataControlRowType.Header, DataControlRowState.Normal);
        TableHeaderCell headerCell;

        int i=0;
        // The first three header cells are copied with RowSpan 2 so they cover both header rows;
        // the originals are removed from the lower row afterwards.
        for (; i < 3; i++)
        { 
            headerCell = new TableHeaderCell();
            headerCell.Text = firstRow.Cells[i].Text;
            headerCell.RowSpan = 2;
            if (i < 2)
                headerCell.BackColor = System.Drawing.ColorTranslator.FromHtml("#dddddd");
            else 
                headerCell.BackColor = System.Drawing.ColorTranslator.FromHtml("#D6ACE5");

            headerGridRow.Cells.Add(headerCell);
        }
        headerGridRow.Cells[2].BackColor = System.Drawing.ColorTranslator.FromHtml("#D6ACE5");

        
        TableHeaderCell PTDGrp = new TableHeaderCell();
        PTDGrp.Text = "PTD HUB-In-Out Status";
        // Three spanned cells plus group widths of 3, 3 and 8 give the 17 data columns.
        PTDGrp.ColumnSpan = 3;
        headerGridRow.Cells.Add(PTDGrp);
        PTDGrp.BackColor = System.Drawing.ColorTranslator.FromHtml("#C5E5CA");
        // rowCount is read before the new header is inserted, so with N rows beforehand the
        // separator spans rows 0 to N−1 of the N+1 rows that follow.
        addSep(headerGridRow, 1, table.Rows.Count, "#A5CCA9");

        TableHeaderCell CurrBackG = new TableHeaderCell();
        CurrBackG.Text = "Current period HUB In backlog";
        CurrBackG.ColumnSpan = 3;
        CurrBackG.BackColor = System.Drawing.ColorTranslator.FromHtml("#E5E4BC");
        headerGridRow.Cells.Add(CurrBackG);
        addSep(headerGridRow, 2, table.Rows.Count, "#E5DDA9");

        TableHeaderCell agingGrp = new TableHeaderCell();
        agingGrp.Text = "Hub Inventory Aging";
        agingGrp.ColumnSpan = 8;
        agingGrp.BackColor = System.Drawing.ColorTranslator.FromHtml("#E5CCB9");
        headerGridRow.Cells.Add(agingGrp);
        addSep(headerGridRow, 3, table.Rows.Count, "#E5B7AC");

        table.Rows.AddAt(0, headerGridRow);
        
        // Removing index 0 three times drops the first three original cells, because each removal
        // shifts the rest left.
        firstRow.Cells.Remove(firstRow.Cells[0]);
        firstRow.Cells.Remove(firstRow.Cells[0]);
        firstRow.Cells.Remove(firstRow.Cells[0]);

        // The second-to-last table row gets bold text and the header's colour bands on cells 0–1,
        // 2, 3–5, 6–8 and 9–16, so it must have at least 17 cells.
        TableRow LastRow = table.Rows[table.Rows.Count-2];
        foreach (TableCell tc in LastRow.Cells)
        {
            tc.Font.Bold = true;
            tc.Style.Add("font-weight", "bold");
        }
        LastRow.Cells[0].BackColor = LastRow.Cells[1].BackColor = System.Drawing.ColorTranslator.FromHtml("#dddddd");
        LastRow.Cells[2].BackColor = System.Drawing.ColorTranslator.FromHtml("#D6ACE5");
        LastRow.Cells[6].BackColor = LastRow.Cells[7].BackColor = LastRow.Cells[8].BackColor = System.Drawing.ColorTranslator.FromHtml("#E5E4BC");
        LastRow.Cells[3].BackColor = LastRow.Cells[4].BackColor = LastRow.Cells[5].BackColor = System.Drawing.ColorTranslator.FromHtml("#C5E5CA");
        LastRow.Cells[9].BackColor = LastRow.Cells[10].BackColor = LastRow.Cells[11].BackColor = LastRow.Cells[12].BackColor = LastRow.Cells[13].BackColor = LastRow.Cells[14].BackColor = LastRow.Cells[15].BackColor = LastRow.Cells[16].BackColor = System.Drawing.ColorTranslator.FromHtml("#E5CCB9");


    }

    /// <summary>
    /// Adds a "-" header cell spanning rowCount rows; a click calls the page's OpenUpSlide script
    /// with the group id 1, 2 or 3.
    /// </summary>
    private void addSep(TableRow r1, int id, int rowCount, string color)
    { 
        TableCell c = new TableCell();
        c.VerticalAlign = VerticalAlign.Top;
        c.BackColor = ColorTranslator.FromHtml(color);
        c.Text = "-";
        c.Attributes.Add("onclick", "OpenUpSlide(this,"+id+")");
        c.Attributes.CssStyle.Add("cursor", "pointer");
        c.RowSpan = rowCount;
        c.Style.Add("padding", "1px");
        r1.Cells.Add(c);
    }

    protected void grid1_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Header, footer and pager rows have a negative RowIndex and are left unstyled.
        if (e.Row.RowIndex < 0) 
            return;

        e.Row.Attributes.Add("onmouseover", "this.style.backgroundColor='#FFF6BF'");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=''");

        e.Row.Cells[0].Attributes.Add("onclick", "goFilter(this)");
        e.Row.Cells[1].Attributes.Add("onclick", "plantFilter(this)");

        int cellCount = e.Row.Cells.Count;

        for(int i=2;i<cellCount;i++)
        {
            TableCell c = e.Row.Cells[i];
            // Cells from index 2 are parsed as integers after removing thousands separators, so
            // each must hold a whole number.
            int value = Convert.ToInt32(c.Text.Replace(",", ""));
            if (value < 0)
            {
                c.Style.Add("color","red");
                c.Attributes.Add("onmouseover", "this.style.color='#FF6A00'");
                c.Attributes.Add("onmouseout", "this.style.color='red'");
            }
            else 
            {
                c.Attributes.Add("onmouseover", "this.style.color='#0026FF'");
                c.Attributes.Add("onmouseout", "this.style.color='#000000'");
            }
            // && binds tighter than ||, so this means (9 ≤ i < last) or i is 3, 4 or 6. With 17
            // cells that selects cells 3, 4, 6 and 9–15, leaving the final total unclickable, and
            // cells showing 0 get no handler.
            if (i >= 9 && i < cellCount-1 || i == 3 || i==4 || i == 6)
            {
                if (c.Text != "0")
                {
                    c.Attributes.CssStyle.Add("cursor", "pointer");
                    c.Attributes.Add("onclick", "clickDetail(this," + i + ")");
                }
            }


        }
    }

    /// <summary>
    /// Re-queries with the new isK state and the date currently in summaryDate.
    /// </summary>
    protected void isK_CheckedChanged(object sender, EventArgs e)
    {
        loadGrid();
    }
    /// <summary>
    /// The download runs the query again instead of reusing the bound grid data.
    /// </summary>
    protected void download_Click(object sender, EventArgs e)
    {
        loadXML();
    }
}
