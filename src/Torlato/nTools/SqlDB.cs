using System;
using System.Data;
using System.Data.SqlClient;

namespace Torlato.nTools
{
    /// <summary>
    /// Runs commands on one SqlConnection to the given connection string. The connection opens on
    /// the first command and closes on Dispose.
    /// </summary>
    public class SqlDB : IDisposable
    {
        private SqlConnection conn;

        public SqlDB(string connectionString)
        {
            conn = new SqlConnection(connectionString);
        }

        private void attach(SqlCommand cmd)
        {
            cmd.Connection = conn;
            if (conn.State != ConnectionState.Open) conn.Open();
        }

        /// <summary>
        /// The command's first result set, as a table of its own DataSet (callers such as the
        /// summary's download read dt.DataSet).
        /// </summary>
        public DataTable getDataTableWithCmd(ref SqlCommand cmd)
        {
            DataSet ds = new DataSet();
            attach(cmd);
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(ds);
            }
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        /// <summary>
        /// Output parameters hold their values when this returns.
        /// </summary>
        public void execSqlWithCmd(ref SqlCommand cmd)
        {
            attach(cmd);
            cmd.ExecuteNonQuery();
        }

        public void addDTtoDSWithCmd(ref DataSet ds, ref SqlCommand cmd, string tableName)
        {
            attach(cmd);
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(ds, tableName);
            }
        }

        public void Dispose()
        {
            conn.Dispose();
        }
    }
}
