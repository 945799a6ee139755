/*
 * Test page that fills GridView1 on the first request. getData reads a period key from one
 * procedure's output parameter and sends it as both start and end to a second procedure. loadData4
 * passes that result with "DP" to nRPT.getGridViewTable and binds what it returns. The other load
 * methods bind procedure or text-query results with fixed arguments directly and show any
 * exception text in the message label.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class test : System.Web.UI.Page
{

    /// <summary>
    /// The IsPostBack check limits the query and binding to the first request of the page.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            loadData4();
        }
    }


    #region method

    /// <summary>
    /// Binds the procedure result for fixed arguments. On failure, the label is made visible and
    /// shows the exception text.
    /// </summary>
    private void loadData()
    {
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sql = "sp_HubOut_QueryAcl2";

                SqlCommand query = new SqlCommand();
                query.CommandText = sql;
                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@timeline", 1);
                query.Parameters.AddWithValue("@start", 2011);
                query.Parameters.AddWithValue("@end", 2012);
                query.Parameters.AddWithValue("@isOEM", true);

                GridView1.DataSource = mydb.getDataTableWithCmd(ref query);
                GridView1.DataBind();

                query.Dispose();

            }
            catch (Exception err)
            {
                message.Visible = true;
                message.Text = err.ToString();
            }
        }
    }

    private void loadData3()
    {
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                string sql = "sp_HubOut_QueryFYAcl2";

                SqlCommand query = new SqlCommand();
                query.CommandText = sql;
                query.CommandType = CommandType.StoredProcedure;

                query.Parameters.AddWithValue("@start", 2011);
                query.Parameters.AddWithValue("@end", 2012);
                query.Parameters.AddWithValue("@isOEM", true);

                GridView1.DataSource = mydb.getDataTableWithCmd(ref query);
                GridView1.DataBind();

                query.Dispose();

            }
            catch (Exception err)
            {
                message.Visible = true;
                message.Text = err.ToString();
            }
        }
    }

    private void loadData2()
    {
        // Text query with @start and @end placeholders. The LEFT JOIN keeps fiscal years that have
        // no hub-out rows, and isnull turns their missing OEM and sum into '' and 0.
        string sqlStr = "SELECT isnull(OEM,'') as OEM,a.fiscalYear as T,isnull(sum(amount),0) as tamt " +
            "FROM vw_CalenderLDFY as a LEFT JOIN vw_4RP_HubOutExt as b ON a.fiscalYear = b.fiscalYear where a.fiscalYear between @start and @end group by OEM,a.fiscalYear order by a.fiscalYear";

        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand query = new SqlCommand();

                query.CommandText = sqlStr;
                query.CommandType = CommandType.Text;
                query.Parameters.AddWithValue("@timeline", 1);
                query.Parameters.AddWithValue("@start", 2011);
                query.Parameters.AddWithValue("@end", 2011);
                query.Parameters.AddWithValue("@isOEM", true);

                GridView1.DataSource = mydb.getDataTableWithCmd(ref query);
                GridView1.DataBind();

                query.Dispose();

            }
            catch (Exception err)
            {
                message.Visible = true;
                message.Text = err.ToString();
            }
        }
    }

    /// <summary>
    /// getData returns an empty table on failure, so the grid is bound to whatever
    /// nRPT.getGridViewTable makes of that.
    /// </summary>
    private void loadData4()
    {
        DataTable dt = nRPT.getGridViewTable(getData(),"DP");
        GridView1.DataSource = dt;
        GridView1.DataBind();
    }
    #endregion
    /// <summary>
    /// Runs two procedures on one SqlCommand, the first only to obtain the period. Any exception is
    /// caught without a message, so the caller gets the empty table created up front.
    /// </summary>
    private DataTable getData()
    {

        
        DataTable dt = new DataTable();
        using (SqlDB mydb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
              

                SqlCommand query = new SqlCommand("sp_getPeriodDate");

                query.CommandType = CommandType.StoredProcedure;

                // Output direction lets paramDT.Value carry the procedure's value after execution.
                // The initial 0 gives the parameter an int type.
                SqlParameter paramDT = query.Parameters.AddWithValue("@period", 0);
                paramDT.Direction = ParameterDirection.Output;
                mydb.execSqlWithCmd(ref query);

                // selDate goes to both @start and @end, so the second query covers a single
                // period.
                int selDate = Convert.ToInt32(paramDT.Value);
                // Clearing removes the output parameter so that it is not sent to the second
                // procedure.
                query.Parameters.Clear();
                query.CommandText = "sp_HUBINV_QueryLDP2";

                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@timeline", 5);
                query.Parameters.AddWithValue("@start", selDate);
                query.Parameters.AddWithValue("@end", selDate);
                query.Parameters.AddWithValue("@isOEM", true);
                dt =  mydb.getDataTableWithCmd(ref query);

                query.Dispose();


            }
            catch (Exception)
            {
                

            }
            

        }
        return dt;


    }

}
