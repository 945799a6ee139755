/*
 * Serves chart XML for a dashboard on the first, non-postback load. Query-string values choose one
 * of three stored-procedure queries, nRPT.getGridViewTable reshapes the result, and loading turns
 * it into a chart document written straight to the response. Every query first asks
 * sp_getPeriodDate for the current period and passes that period as both @start and @end. The last
 * row of the reshaped table is read as totals; when any total passes a fixed target, the chart
 * switches to a dual-axis form with target and total lines. Each data method catches its own
 * exceptions, so a failed query yields an empty table rather than an error.
 */
using System;
using System.Data;
using System.Configuration;
using pHubShare;
using System.Xml;
using System.Text;
using System.Data.SqlClient;

public partial class DashboardViewXml : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Querying and XML output happen only on the initial request; a postback skips both.
        if (!this.IsPostBack)
        {
            DataTable dt = new DataTable();
            string hubin_out = "";
            // Values are trimmed and upper-cased, so "out", " Out " and "OUT" all select the
            // hub-out query; a missing parameter leaves an empty string.
            if (Request.QueryString["hub"] != null)
                hubin_out = Request.QueryString["hub"].ToString().Trim().ToUpper();

            string plant = "";
            if (Request.QueryString["plant"] != null)
                plant = Request.QueryString["plant"].ToString().Trim().ToUpper();

            // Any other value, including an empty one, falls through to getData.
            switch (hubin_out)
            { 
                case "OUT":
                    dt = getDataHubOut(plant);
                    break;
                case "IN":
                    dt = getDataHubIn(plant);
                    break;
                default:
                    dt = getData(plant);
                    break;
            }
            
            loading(dt);
        }
    }

    /// <summary>
    /// Sets fixed display attributes on the chart root before any child is appended; loading later
    /// adds labelStep and swfurl to the same root.
    /// </summary>
    private void rootSet(XmlElement root)
    {
        root.SetAttribute("showValues", "0");
        root.SetAttribute("showColumnShadow", "0");
        root.SetAttribute("areaOverColumns", "0");
        root.SetAttribute("formatNumberScale", "1");
        
        root.SetAttribute("sYAxisValuesformatNumberScale", "0");
        root.SetAttribute("sFormatNumberScale", "1");
        root.SetAttribute("slantLabels", "1");
        root.SetAttribute("labelDisplay", "WRAP");
    }

    /// <summary>
    /// Column 0 of the reshaped table holds each row's series name and columns 1 onward become
    /// categories, so N columns give N−1 categories and N−1 set values per dataset. Categories are
    /// appended first, then the optional target and total datasets, then one dataset per remaining
    /// row.
    /// </summary>
    private void loading(DataTable dt)
    {
        // Threshold compared with each total and drawn as the flat Hub Target line when exceeded.
        int target = 5000000;

        DataTable dataTable = nRPT.getGridViewTable(dt, "DP");

        //Create chart doc
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<chart />");

        XmlElement root = doc.DocumentElement;
        rootSet(root);
        
        //Create the categories element
        XmlElement categoriesElem = doc.CreateElement("categories");
        root.AppendChild(categoriesElem);

        // Example: 13 columns give 12 categories, which is more than nine, so labelStep is set to
        // 4.
        if (dataTable.Columns.Count > 10) 
        {
            root.SetAttribute("labelStep", "4");
        }
        
        //Create the category elements
        for (int col = 1; col < dataTable.Columns.Count; col++)
        {
            XmlElement categoryElem = doc.CreateElement("category");
            categoryElem.SetAttribute("label", dataTable.Columns[col].ColumnName.Trim().Replace(',', ' '));
            categoriesElem.AppendChild(categoryElem);
        }

        //if total overload, make it be a target.
        bool hubTarget = false;
        // With one row or none, nothing is treated as totals and no swfurl is set; a single row is
        // then drawn as an ordinary dataset.
        if (dataTable.Rows.Count > 1)
        {
            // The last row is the totals row; its cells are unboxed as int, so those columns must
            // be Int32. It is removed after use whichever chart type is chosen, so it is never
            // drawn as a stacked series.
            DataRow drTotal = dataTable.Rows[dataTable.Rows.Count - 1];

            for (int col = 1; col < dataTable.Columns.Count; col++)
            { 
                // Example: totals of 4,800,000 and 5,200,000 — the second exceeds 5,000,000, so
                // hubTarget becomes true and the scan stops.
                if ((int)drTotal[col]>target)//the target number
                { 
                    hubTarget = true; 
                    break;
                }
            }
            
            if (hubTarget)
            {

                root.SetAttribute("swfurl", "flash/StackedColumn3DLineDY.swf");

                XmlElement datasetHubTarget = doc.CreateElement("dataset"); root.AppendChild(datasetHubTarget);
                datasetHubTarget.SetAttribute("seriesName", "Hub Target");
                datasetHubTarget.SetAttribute("parentYAxis", "S");
                datasetHubTarget.SetAttribute("lineThickness", "1");
                datasetHubTarget.SetAttribute("color", "993300");
                datasetHubTarget.SetAttribute("bgColor", "FFC4C8");

                XmlElement datasetSum = doc.CreateElement("dataset"); root.AppendChild(datasetSum);
                datasetSum.SetAttribute("seriesName", "Total");
                datasetSum.SetAttribute("parentYAxis", "S");
                datasetSum.SetAttribute("lineThickness", "1");
                datasetSum.SetAttribute("color", "0718FF");
                datasetSum.SetAttribute("showPlotBorder", "0");
                datasetSum.SetAttribute("bgColor", "A5BCFF");

                // Each category gets one target point equal to the threshold and one total point,
                // so both lines have one point per category.
                for (int col=1; col < dataTable.Columns.Count; col++)
                {
                    XmlElement setLine = doc.CreateElement("set");
                    setLine.SetAttribute("value", target.ToString());
                    datasetHubTarget.AppendChild(setLine);

                    XmlElement setSum = doc.CreateElement("set");
                    setSum.SetAttribute("value", drTotal[col].ToString());
                    datasetSum.AppendChild(setSum);
                }
            }
            else
            { 
                root.SetAttribute("swfurl", "flash/StackedColumn3D.swf");

            }

            //remove no-use row;
            dataTable.Rows.Remove(drTotal);

        }
        // Each remaining row becomes a stacked dataset named by its first cell, with ampersands
        // replaced by %26.
        foreach (DataRow datarow in dataTable.Rows)
        {
            XmlElement dataset = doc.CreateElement("dataset");
            dataset.SetAttribute("seriesName", datarow[0].ToString().Trim().Replace("&","%26"));
            root.AppendChild(dataset);

            for (int col = 1; col < dataTable.Columns.Count; col++)
            {
                XmlElement set = doc.CreateElement("set");
                set.SetAttribute("value", datarow[col].ToString());
                dataset.AppendChild(set);
            }

        }

        // The document goes directly to the output stream as UTF-8 XML.
        Response.ContentType = "text/xml";
        Response.ContentEncoding = System.Text.Encoding.UTF8;
        doc.Save(Response.OutputStream);
    }

    private int getCurrentPeriod()
    { 
        int period = 0;
        using (SqlDB SqlDB1 = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_getPeriodDate");
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter paraPer = cmd.Parameters.AddWithValue("@period", 0);
                paraPer.Direction = ParameterDirection.Output;
                SqlDB1.execSqlWithCmd(ref cmd);
                
                period = Convert.ToInt32(paraPer.Value);
                 cmd.Dispose();

            }
            catch (Exception)
            {
                throw;
            }
        }
        return period;
    }
    private DataTable getData(string plant)
    {
        DataTable dt = new DataTable();
        using (SqlDB SqlDB1 = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {

                SqlCommand cmd = new SqlCommand("sp_getPeriodDate");
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter paraPer = cmd.Parameters.AddWithValue("@period", 0);
                paraPer.Direction = ParameterDirection.Output;

                SqlDB1.execSqlWithCmd(ref cmd);
                int per = Convert.ToInt32(paraPer.Value);
                // Clearing keeps the output @period from being sent to the second procedure.
                cmd.Parameters.Clear();
                cmd.CommandText = "sp_HUBINV_QueryLDP2";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@timeline", 5);
                cmd.Parameters.AddWithValue("@start", per);
                cmd.Parameters.AddWithValue("@end", per);
                cmd.Parameters.AddWithValue("@isOEM", true);

                dt = SqlDB1.getDataTableWithCmd(ref cmd);
                cmd.Dispose();

            }
            catch (Exception)
            {
            }
        }

        return dt;
    }

    private DataTable getDataHubOut(string plant)
    { 
        DataTable dt = new DataTable();
        using (SqlDB SqlDB1 = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        { 
            try
            {

                SqlCommand cmd = new SqlCommand("sp_getPeriodDate");
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter paraPer = cmd.Parameters.AddWithValue("@period", 0);
                paraPer.Direction = ParameterDirection.Output;

                SqlDB1.execSqlWithCmd(ref cmd);
                int per = Convert.ToInt32(paraPer.Value);
                cmd.Parameters.Clear();
                if (plant != "")
                {
                    cmd.CommandText = "sp_HUBOut_QueryACL2Plant";
                    cmd.Parameters.AddWithValue("@plant", plant);
                }
                else
                { 
                    cmd.CommandText = "sp_HUBOut_QueryACL2";
                }
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@timeline", 5);
                cmd.Parameters.AddWithValue("@start", per);
                cmd.Parameters.AddWithValue("@end", per);
                cmd.Parameters.AddWithValue("@isOEM", true);

                dt = SqlDB1.getDataTableWithCmd(ref cmd);
                cmd.Dispose();
            }
            catch (Exception)
            {
            }
        }

        return dt;
    }

    /// <summary>
    /// The period comes from getCurrentPeriod on a separate YieldTrend connection, and the hub-in
    /// procedure runs on the DBConnectionString connection. An exception from getCurrentPeriod is
    /// caught here as well, so the result is an empty table.
    /// </summary>
    private DataTable getDataHubIn(string plant)
    {
        DataTable dt = new DataTable();
        using (SqlDB SqlDB1 = new SqlDB(ConfigurationManager.ConnectionStrings["DBConnectionString"].ToString()))
        {
            try
            {
                int per = getCurrentPeriod();
                SqlCommand cmd = new SqlCommand();
                if (plant != "")
                {
                    cmd.CommandText = "sp_HubIn_QueryAcl2Plant";
                    cmd.Parameters.AddWithValue("@plant", plant);
                }
                else
                {
                    cmd.CommandText = "sp_HubIn_QueryAcl2";
                }

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@timeline", 5);
                cmd.Parameters.AddWithValue("@start", per);
                cmd.Parameters.AddWithValue("@end", per);
                cmd.Parameters.AddWithValue("@isOEM", true);

                dt = SqlDB1.getDataTableWithCmd(ref cmd);
                cmd.Dispose();
            }
            catch (Exception)
            {
            }
        }
        return dt;
    }
}
