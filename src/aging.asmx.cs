/*
 * Serves hub inventory reports to browser script as HTML fragments. Each web method turns a date
 * string into a yyyyMMdd integer and calls one stored procedure through SqlDB on the YieldTrend
 * connection string. It then writes the returned DataTable rows into a table, adding a totals row
 * in most methods. getAmountDetail and getCEMDetail use getIDate, which keeps the given day, while
 * every other method uses inDate, which sends the day before. getAging and getOversit write a log
 * entry through nLog before querying. On a database exception, every method returns the exception
 * text in place of HTML.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using System.Web.Script.Services;
using System.Text;

/// <summary>
/// ScriptService lets client script call the web methods. Each method opens and disposes its own
/// SqlDB inside a using block, so calls share no state and can run in any order.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class aging : System.Web.Services.WebService
{

    public aging()
    {
    }

    /// <summary>
    /// Turns a date string into the integer key of the previous day. For example, "2012-03-01"
    /// becomes 2012-02-29 and then 20120229. Any exception from parsing or from the subtraction
    /// yields 0 instead of throwing. A null string, for example, parses to DateTime.MinValue, and
    /// AddDays(-1) on that throws, so the result is 0.
    /// </summary>
    public static int inDate(string date)
    {
        int result = 0;

        try
        {
            DateTime tmpDate = Convert.ToDateTime(date);
            tmpDate = tmpDate.AddDays(-1);
            // Eight digits such as 20120229 stay well under int.MaxValue (2147483647), so the
            // conversion cannot overflow for four-digit years.
            result = Convert.ToInt32(tmpDate.ToString("yyyyMMdd"));
        }
        catch (Exception)
        {

            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Same conversion as inDate but without the one-day shift, so "2012-03-01" gives 20120301.
    /// Unparsable input gives 0, and callers pass that 0 to the procedure unchanged.
    /// </summary>
    public static int getIDate(string date)
    {
        int result = 0;

        try
        {
            result = Convert.ToInt32(Convert.ToDateTime(date).ToString("yyyyMMdd"));
        }
        catch (Exception)
        {
            result = 0;
        }

        return result;
    }

    [WebMethod]
    public string getAmountDetail(string oem, string datename, bool isQty, int isOEM)
    {
        int iDate = getIDate(datename);

        string label = "Amount";

        if (isQty)
            label = "Qty";

        DataTable dt = new DataTable();
        // The using block disposes SqlDB even when the catch returns early.
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand query = new SqlCommand();
                query.CommandText = "sp_HubInv_Query_PartDetail";
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@date", iDate);
                query.Parameters.AddWithValue("@oem", oem);
                query.Parameters.AddWithValue("@isOEM", isOEM);
                query.Parameters.AddWithValue("@isQty", isQty);

                dt = mydb.getDataTableWithCmd(ref query);
            }
            catch (Exception err)
            {
                // A failed query gives the client the exception text where the table would appear,
                // since the return type is a plain string either way.
                return err.ToString();
            }
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("<table class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc' width='250' bgcolor='#FFFBBC'><tr><th>Part No.</th><th>" + label + "</th></tr>");


        foreach (DataRow dr in dt.Rows)
        {
            // {1:N0} rounds to a whole number with group separators, so 12345.6 shows as 12,346.
            sb.Append(string.Format ("<tr><td>{0}</td><td align='right'>{1:N0}</td></tr>",dr[0],dr[1]));
        }

        sb.Append("</table>");

        return sb.ToString();
    }

    /// <summary>
    /// Same query and layout as getAmountDetail, but against the CEM breakdown procedure and in a
    /// full-width table; isOEM also picks the first column header.
    /// </summary>
    [WebMethod]
    public string getCEMDetail(string oem, string datename, bool isQty, int isOEM)
    {
        int iDate = getIDate(datename);

        string label = "Amount";

        if (isQty)
            label = "Qty";

        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand query = new SqlCommand();
                query.CommandText = "[sp_HubInv_Query_CEMDetail]";
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@date", iDate);
                query.Parameters.AddWithValue("@oem", oem);
                query.Parameters.AddWithValue("@isOEM", isOEM);
                query.Parameters.AddWithValue("@isQty", isQty);
                dt = mydb.getDataTableWithCmd(ref query);
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        // Header choice by isOEM: values up to 2 give CEM, values above 2 give Location, and
        // exactly 6 gives OEM because the second check overrides the first.
        string cem = "CEM";

        if (isOEM > 2)
            cem = "Location";

        if (isOEM == 6)
            cem = "OEM";

        StringBuilder sb = new StringBuilder();
        sb.Append("<table class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc' width='100%' bgcolor='#FFFBBC'><tr><th>" + cem + "</th><th>" + label + "</th></tr>");
        foreach (DataRow dr in dt.Rows)
        {
            sb.Append(string.Format("<tr><td>{0}</td><td align='right'>{1:N0}</td></tr>", dr[0], dr[1]));
        }

        sb.Append("</table>");

        return sb.ToString();
    }

    [WebMethod]
    public string getAging(string datename, bool siteonly, bool isK)
    {
        string title = "Aging record on " + datename;
        string sp = "sp_HubInv_AgingGet";
        string subtitle = "<div>in USD</div>";
        if (isK)
        {
            title = "Aging record on (K) " + datename;
            sp = "sp_HubInv_AgingGetK";
            subtitle = "<div>in K/USD</div>";
        }

        // Logging happens before the query, so the view is recorded even when the query later
        // fails. title is used only here; the on-page unit comes from subtitle.
        nLog.addLog(User.Identity.Name.ToString(), "viewReport", title, "", "");

        // inDate means the procedure receives the day before datename, e.g. "2012-03-01" is sent
        // as 20120229.
        int iDate = inDate(datename);
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand query = new SqlCommand();
                query.CommandText = sp;
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@iDate", iDate);
                query.Parameters.AddWithValue("@PlantGroup", siteonly);
                dt = mydb.getDataTableWithCmd(ref query);
                query.Dispose();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        StringBuilder sb = new StringBuilder();
        // datename is HTML-encoded in the heading text and in the empty-result message.
        sb.Append("<div id='aging_title' style='font-size:16px; font-weight:bold; padding:2px;'>Aging record on " + HttpUtility.HtmlEncode(datename) + "</div>");
        sb.Append(subtitle);
        sb.Append("<table id='agingResult' class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc'><tr bgcolor='C4FFF3'><th>OEM</th><th>Plant</th><th>Over 12 weeks</th><th>Over 8 weeks</th><th>Over 6 weeks</th><th>Over 4 weeks</th><th>Over 2 weeks</th><th>less than 2 weeks</th><th>InTransit</th><th>Grand Total</th></tr>");
        if (dt.Rows.Count > 0)
        {
            // Eight running totals, one per numeric column dr[2] to dr[9]. The (double) unboxing
            // casts need those columns to come back as float, and a DBNull throws
            // InvalidCastException outside the try block.
            double[] ssum = new double[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<tr><td>" + dr[0] + "</td><td>" + dr[1] + "</td><td>" + dr[2] + "</td><td>" + dr[3] + "</td><td>" + dr[4] + "</td><td>" + dr[5] + "</td>" +
                    "<td>" + dr[6] + "</td><td>" + dr[7] + "</td><td>" + dr[8] + "</td><td>" + dr[9] + "</td></tr>");

                ssum[0] += (double)dr[2];
                ssum[1] += (double)dr[3];
                ssum[2] += (double)dr[4];
                ssum[3] += (double)dr[5];
                ssum[4] += (double)dr[6];
                ssum[5] += (double)dr[7];
                ssum[6] += (double)dr[8];
                ssum[7] += (double)dr[9];
            }
            // With siteonly the label goes under Plant, otherwise under OEM. Either way two cells
            // come before the eight totals, so the row lines up with the ten headers.
            if (siteonly)
                sb.Append("<tr><td></td><td>Grand Total</td>");
            else
                sb.Append("<tr><td>Grand Total</td><td></td>");

            for (int i = 0; i < ssum.Length; i++)
            {
                // Plain ToString uses default double formatting, so totals print without group
                // separators, unlike the N0 detail tables.
                sb.Append("<td>" + ssum[i].ToString() + "</td>");
            }

            sb.Append("</tr>");
        }
        else
        {
            // colspan 10 spans every header column, so the message fills the table width.
            sb.Append("<tr><td colspan='10' align='center'><div  style='color:red; text-align:center;padding:6px;font-size:14px;'>No Aging record  on " + HttpUtility.HtmlEncode(datename) + "</div></td></tr>");
        }

        sb.Append("</table>");
        return sb.ToString();
    }

    /// <summary>
    /// Lists parts for one OEM and plant whose aging falls between startOV and endOV, with USD
    /// amounts and a total. A null oem or plant makes Trim throw inside the try, so the caller
    /// receives error text.
    /// </summary>
    [WebMethod]
    public string getAgingPartsAmt(string datename, string oem,string plant,int startOV,int endOV)
    {
        int iDate = inDate(datename);
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sql = "sp_HubInv_Aging_detail";
                SqlCommand query = new SqlCommand();
                query.CommandText = sql;
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@iDate", iDate);
                query.Parameters.AddWithValue("@oem", oem.Trim());
                query.Parameters.AddWithValue("@plant", plant.Trim());
                query.Parameters.AddWithValue("@oversitStart", startOV);
                query.Parameters.AddWithValue("@oversitEnd", endOV);

                dt = mydb.getDataTableWithCmd(ref query);
                query.Dispose();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        StringBuilder sb = new StringBuilder();

        sb.Append("<div style='font-size:16px; font-weight:bold; padding:2px;'>Aging detail(" + HttpUtility.HtmlEncode(datename) + ")</div>");
        sb.Append("<table class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc' bgcolor='#ffffff'><tr bgcolor='C4FFF3'><th>OEM</th><th>Plant</th><th>Parts No.</th><th>Amount(USD)</th></tr>");

        // When no rows come back, only the header row is written; no empty-result message is
        // added.
        if (dt.Rows.Count > 0)
        {

            double sumAmt = 0;
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td align='right'>{3:N2}</td></tr>", dr[0], dr[1], dr[2], dr[3]));
                // dr[3] must be a double column. The sum uses unrounded values, and only the
                // displayed figures are rounded by N2. For example, 1.005 plus 2.004 sums before
                // formatting.
                sumAmt += (double)dr[3];
            }

            sb.Append(string.Format("<tr><td colspan='3' align='right'>Total Amount(USD)</td><td align='right'>{0:N2}</td></tr>", sumAmt));

           
        }
        sb.Append("</table>");

        return sb.ToString();
    }

    [WebMethod]
    public string getOversit(string datename, int num,bool siteOnly)
    {
        int iDate = inDate(datename);
        nLog.addLog(User.Identity.Name.ToString(), "viewReport", "Hub Over sit record on " + datename, "", "");
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sql = "sp_HubInv_stockOverSit";

                SqlCommand query = new SqlCommand();
                query.CommandText = sql;
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@iDate", iDate);
                query.Parameters.AddWithValue("@unit", num);
                query.Parameters.AddWithValue("@PlantGroup", siteOnly);

                dt = mydb.getDataTableWithCmd(ref query);
                query.Dispose();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }


        StringBuilder sb = new StringBuilder();

        sb.Append(string.Format("<div>in {0}</div>",(num==1?"USD":"K/USD")));

        string styleTH = "<table id='agingResult' class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc'><tr bgcolor='C4FFF3'><th>OEM</th><th>Plant</th><th class='ot'>Over Due 4 weeks</th><th class='ot'>Over Due 2-4 weeks</th><th class='ot'>Over Due 0-2 weeks</th><th class='nr'>0-1 week to Due</th><th class='nr'>1-2 weeks to due</th><th class='lw'>2-3 weeks to due</th><th class='lw'>3-4 weeks to due</th><th class='lw'>More than 4 weeks to due</th><th>Grand Total</th></tr>";
        sb.Append(styleTH);

        if (dt.Rows.Count > 0)
        {
            // Nine totals in display order. ssum[0] to ssum[2] hold the three over-due buckets
            // (dr[10], dr[9], dr[8]), and ssum[8] holds the Grand Total column from dr[2].
            double[] ssum = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };

            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<tr><td>" + dr[0] + "</td><td>" + dr[1] + "</td><td class='otC'>" + dr[10] + "</td><td class='otC'>" + dr[9] + "</td><td class='otC'>" + dr[8] + "</td><td>" + dr[7] + "</td>" +
                    "<td>" + dr[6] + "</td><td>" + dr[5] + "</td><td>" + dr[4] + "</td><td>" + dr[3] + "</td><td>" + dr[2] + "</td></tr>");

                ssum[0] += (double)dr[10];
                ssum[1] += (double)dr[9];
                ssum[2] += (double)dr[8];
                ssum[3] += (double)dr[7];
                ssum[4] += (double)dr[6];
                ssum[5] += (double)dr[5];
                ssum[6] += (double)dr[4];
                ssum[7] += (double)dr[3];
                ssum[8] += (double)dr[2];
            }


            // g1 starts the totals row and g2 starts the over-due row. Both g2 variants cover four
            // columns, so the over-due sum lands in the fifth column, and the trailing colspan 6
            // completes the eleven columns.
            string g1 = "<tr><td>Grand Total</td><td></td>";
            string g2 = "<td colspan='4' align='right'>Over Due Total</td>";

            if (siteOnly)
            {
                g1 = "<tr><td></td><td>Grand Total</td>";
                g2 = "<td></td><td colspan='3' align='right'>Over Due Total</td>";
            }

            sb.Append(g1);

            for (int i = 0; i < ssum.Length; i++)
            {
                // The first three totals get the otC class, the same as the over-due cells in the
                // data rows.
                if(i<3)
                    sb.Append("<td class='otC'>" + ssum[i].ToString() + "</td>");
                else
                    sb.Append("<td>" + ssum[i].ToString() + "</td>");
            }
            // The over-due total adds the three over-due buckets, e.g. 100 + 50 + 25 = 175.
            double UDOverSit = ssum[0] + ssum[1] + ssum[2];
            sb.Append("</tr><tr>");

            sb.Append(g2 + "<td><div id='blink' class='blink'>" + UDOverSit.ToString()+ "</div></td>");
            sb.Append("<td colspan='6'></td></tr></table>");


            // The heading needs UDOverSit, so it is inserted at position 0 after the table is
            // built, above the unit div. When num is not 1, a K is appended, so 1234.6 shows as
            // "USD 1,235K".
            sb.Insert(0, string.Format("<div id='aging_title' style='font-size:16px; font-weight:bold; padding:2px;'>Hub Over sit record on {0}, Total over due is USD {1}</div>",HttpUtility.HtmlEncode(datename) ,(num==1?UDOverSit.ToString("N0"):UDOverSit.ToString("N0")+"K")));
        }
        else
        {
            // This branch closes the table itself, because in the other branch the closing tag is
            // appended together with the over-due row.
            sb.Append("<tr><td colspan='11' align='center'><div  style='color:red; text-align:center;padding:6px;font-size:14px;'>No Over sit record  on " + HttpUtility.HtmlEncode(datename) + "</div></td></tr></table>");
                
                // Inserted at position 0 as in the other branch, but with no total, since none was
                // computed.
                sb.Insert(0,"<div id='aging_title' style='font-size:16px; font-weight:bold; padding:2px;'>Hub Over sit record on " + HttpUtility.HtmlEncode(datename) + "</div>");
        }

       

        

       

        return sb.ToString();
    }

    [WebMethod]
    public string getOversitPartsAmt(string datename, string oem, string plant, int startOV, int endOV, string title)
    {
        int iDate = inDate(datename);
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sql = "sp_HubInv_stockOverSit_detail";
                SqlCommand query = new SqlCommand();
                query.CommandText = sql;
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@iDate", iDate);
                query.Parameters.AddWithValue("@startday", startOV);
                query.Parameters.AddWithValue("@endday", endOV);
                query.Parameters.AddWithValue("@oem", oem.Trim());
                query.Parameters.AddWithValue("@plant", plant.Trim());

                dt = mydb.getDataTableWithCmd(ref query);
                query.Dispose();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        StringBuilder sb = new StringBuilder();
        sb.Append("<div style='font-size:14px; font-weight:bold; padding:2px;'>Hub over sit detail on " + HttpUtility.HtmlEncode(datename) + "<br />" + HttpUtility.HtmlEncode(title) + "</div>");
        sb.Append("<table class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc' bgcolor='#ffffff'><tr bgcolor='C4FFF3'><th>OEM</th><th>Plant</th><th>Parts No.</th><th>Amount(USD)</th></tr>");

        // As in getAgingPartsAmt, an empty result leaves only the header row.
        if (dt.Rows.Count > 0)
        {

            double sumAmt = 0;
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td align='right'>{3:N2}</td></tr>", dr[0], dr[1], dr[2], dr[3]));
                sumAmt += (double)dr[3];
            }

            sb.Append(string.Format("<tr><td colspan='3' align='right'>Total Amount(USD)</td><td align='right'>{0:N2}</td></tr>", sumAmt));


        }
        sb.Append("</table>");

        return sb.ToString();
    }

    /// <summary>
    /// Per-part finished goods view. dr[4] is shown under Backlog and dr[3] under FG Available, so
    /// the display order reverses the result-set order of these two columns.
    /// </summary>
    [WebMethod]
    public string getFgPartsAmt(string datename, string oem, string plant)
    {
        int iDate = inDate(datename);
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand query = new SqlCommand();
                query.CommandText = "sp_hubSummary_getFGDetail";
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@iDate", iDate);
                query.Parameters.AddWithValue("@oem", oem.Trim());
                query.Parameters.AddWithValue("@plant", plant.Trim());

                dt = mydb.getDataTableWithCmd(ref query);
                query.Dispose();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        StringBuilder sb = new StringBuilder();

        sb.Append("<div style='font-size:16px; font-weight:bold; padding:2px;'>FG detail(" + HttpUtility.HtmlEncode(datename) + ")</div>");
        sb.Append("<table class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc' bgcolor='#ffffff'><tr bgcolor='C4FFF3'><th>OEM</th><th>Plant</th><th>Parts No.</th><th>Backlog</th><th>FG Available</th><th>Bal. to build</th></tr>");

        if (dt.Rows.Count > 0)
        {

            double sumAmt = 0;
            double sumAmt2 = 0;
            double sumAmt3 = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // Balance to build is dr[4] minus dr[3]. For example, a backlog of 500 with 320 FG
                // gives 180; the balance turns negative when FG exceeds backlog.
                double balance = (double)dr[4] - (double)dr[3];
                sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td align='right'>{3:N2}</td><td align='right'>{4:N2}</td><td align='right'>{5:N2}</td></tr>", dr[0], dr[1], dr[2], dr[4], dr[3],balance));
                // sumAmt2 totals dr[3] and sumAmt totals dr[4]. The footer prints sumAmt first, so
                // each total sits under its own column.
                sumAmt2 += (double)dr[3];
                sumAmt += (double)dr[4];
                sumAmt3 += balance;
            }

            sb.Append(string.Format("<tr><td colspan='3' align='right'>Total Amount(USD)</td><td align='right'>{0:N2}</td><td align='right'>{1:N2}</td><td align='right'>{2:N2}</td></tr>", sumAmt, sumAmt2, sumAmt3));


        }
        sb.Append("</table>");

        return sb.ToString();
    }

     /// <summary>
     /// isHubIn switches between the hub-in and hub-out procedures and their titles. Both take the
     /// same parameters and share the four-column layout.
     /// </summary>
     [WebMethod]
    public string getHubInOutPartsAmt(string datename, string oem, string plant,bool isHubIn)
    {
        int iDate = inDate(datename);

        string sp = "sp_hubSummary_getHubOUT";
        // title is built from the raw datename and is HTML-encoded only once, when it is written
        // out.
        string title="Hub Out detail(" + datename + ")";
        if (isHubIn)
        {
            sp = "sp_hubSummary_getHubIN";
            title = "Hub In detail(" + datename + ")";

        }
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                
                SqlCommand query = new SqlCommand();
                query.CommandText = sp;
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@iDate", iDate);
                query.Parameters.AddWithValue("@oem", oem.Trim());
                query.Parameters.AddWithValue("@plant", plant.Trim());

                dt = mydb.getDataTableWithCmd(ref query);
                query.Dispose();
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        StringBuilder sb = new StringBuilder();

        sb.Append("<div style='font-size:16px; font-weight:bold; padding:2px;'>"+HttpUtility.HtmlEncode(title)+"</div>");
        sb.Append("<table class='standardTable' border='1' cellpadding='1' cellspacing='0' borderColor='#cccccc' bgcolor='#ffffff'><tr bgcolor='C4FFF3'><th>OEM</th><th>Plant</th><th>Parts No.</th><th>Total</th></tr>");

        if (dt.Rows.Count > 0)
        {

            double sumAmt = 0;
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td align='right'>{3:N2}</td></tr>", dr[0], dr[1], dr[2], dr[3]));
                sumAmt += (double)dr[3];
            }

            sb.Append(string.Format("<tr><td colspan='3' align='right'>Total Amount(USD)</td><td align='right'>{0:N2}</td></tr>", sumAmt));


        }
        sb.Append("</table>");

        return sb.ToString();
    }
    
}
