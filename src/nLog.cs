/*
 * Writes and reads the report activity log through stored procedures on the YieldTrend connection.
 * The static addLog records one action per call and needs no instance. An instance holds a date
 * window, by default the last seven days up to now, which the read methods pass to the database.
 * getLogByUser, getLogByAction and getAllLog share getDT and differ only in a type code, while
 * getDSLog builds a DataSet of dates with their log rows nested beneath. Dispose does nothing.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Torlato.nTools;

public class nLog : IDisposable
{
    /// <summary>
    /// Public, so callers can move the window before reading. Both ends are sent as short date
    /// strings in the server's culture, so the time of day is dropped.
    /// </summary>
    public DateTime startDate , endDate;
    string __conn =  ConfigurationManager.ConnectionStrings["YieldTrend"].ToString();

	public nLog()
	{
		startDate = DateTime.Now.AddDays(-7);
        endDate = DateTime.Now;
	}

    /// <summary>
    /// Writes one log row at once. This constructor does not set the date window, so startDate and
    /// endDate keep DateTime.MinValue.
    /// </summary>
    public nLog(string uid, string action, string description, string url, string sessId)
    {
        addLog(uid, action, description, url, sessId);
    }

    public void Dispose()
    { }

    /// <summary>
    /// Opens its own connection for each call, so no instance state is involved.
    /// </summary>
    public static void addLog(string uid, string action, string description, string url, string sessId)
    {
        using (SqlDB sdb = new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            System.Data.SqlClient.SqlCommand cmd;
            cmd = new System.Data.SqlClient.SqlCommand("sp_HUBINV_logging2");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@uid", uid);
            cmd.Parameters.AddWithValue("@action", action);
            cmd.Parameters.AddWithValue("@description", description);
            cmd.Parameters.AddWithValue("@url", url);
            cmd.Parameters.AddWithValue("@sessId", sessId);
            
            sdb.execSqlWithCmd(ref cmd);
            cmd.Dispose();
        }
    }

    /// <summary>
    /// Type code 0 reads all entries, 1 filters by user id and 2 by action, as the three public
    /// wrappers pass them.
    /// </summary>
    private DataTable getDT(int t, string key)
    {
        DataTable dt;
        using (SqlDB sdb = new SqlDB(__conn))
        {
            System.Data.SqlClient.SqlCommand cmd;
            cmd = new System.Data.SqlClient.SqlCommand("sp_HUBINV_getLog");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@type", t);
            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@startDate", startDate.ToShortDateString());
            cmd.Parameters.AddWithValue("@endDate", endDate.ToShortDateString());
            dt = sdb.getDataTableWithCmd(ref cmd);
            cmd.Dispose();
        }
        return dt;
    }

    public DataTable getLogByUser(string uid)
    {
        return getDT(1,uid);
    }

    public DataTable getLogByAction(string action)
    {
        return getDT(2,action);
    }

    public DataTable getAllLog()
    {
        return getDT(0,"");
    }

    public DataSet getDSLog()
    {
        DataSet ds = new DataSet("ds");
        

        using (SqlDB sdb = new SqlDB(__conn))
        {
            System.Data.SqlClient.SqlCommand cmd;
            cmd = new System.Data.SqlClient.SqlCommand("sp_HUBINV_getLogByDate");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@isDateList", true);
            cmd.Parameters.AddWithValue("@startDate", startDate.ToShortDateString());
            cmd.Parameters.AddWithValue("@endDate", endDate.ToShortDateString());
            sdb.addDTtoDSWithCmd(ref ds, ref cmd, "data");
            // The same command runs twice with the date parameters unchanged. The first run, with
            // @isDateList true, fills table "data"; the second, with it false, fills table
            // "dTable".
            cmd.Parameters.Remove(cmd.Parameters["@isDateList"]);
            cmd.Parameters.AddWithValue("@isDateList", false);
            sdb.addDTtoDSWithCmd(ref ds, ref cmd, "dTable");
            cmd.Dispose();

            // Each dTable row is the parent of the data rows that share its iDate. Passing false
            // creates no constraints, so data rows without a matching date do not raise an error.
            System.Data.DataRelation relData;

            // Create the relation with nested data.
            relData = new System.Data.DataRelation("dateRelated", ds.Tables["dTable"].Columns["iDate"], ds.Tables["data"].Columns["iDate"], false);
            // Set the nested property to true.
            relData.Nested = true;
            // Add the relation to the DataSet.
            ds.Relations.Add(relData);

        }
        return ds;
    }

}
