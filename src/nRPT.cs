/*
 * Static helpers for a report page turn compact date keys such as yyyyMM or yyyyMMdd into month,
 * quarter or period labels, and pivot key/T/tamt rows into a grid with a TOTAL row.
 * getGridViewTable calls titleName to relabel its pivoted columns. setDDL and setYear fill pairs
 * of start/end DropDownLists, and setYear reads the current period from the database through
 * getCurrentPeriod to pick the default year.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;
using System.Web.SessionState;
using System.Data.SqlClient;

public class nRPT
{
	public nRPT()
	{ }

    /// <summary>
    /// Turns "d Mon,yyyy" into year + month number + two-digit day; for example "5 Mar,2021" gives
    /// "2021" + "03" + "05" = "20210305". Input that does not match the pattern returns "0".
    /// </summary>
    public static string getDateToInt(string datestring)
    {
        Hashtable h = new Hashtable(StringComparer.OrdinalIgnoreCase);
        h.Add("Jan", "01"); h.Add("Feb", "02"); h.Add("Mar", "03"); h.Add("Apr", "04");
        h.Add("May", "05"); h.Add("Jun", "06"); h.Add("Jul", "07"); h.Add("Aug", "08");
        h.Add("Sep", "09"); h.Add("Oct", "10"); h.Add("Nov", "11"); h.Add("Dec", "12");
        // The year group is optional, and the month is exactly three letters matched without
        // regard to case, like the table lookup.
        string pattern = "^(?<d>[0-9]+) (?<m>[A-Z]{3}),(?<y>[0-9]{4})?$"; 
        Regex PAT = new Regex(pattern, RegexOptions.IgnoreCase); 
        MatchCollection matches = PAT.Matches(datestring);
        string retVal = "0";
        if (matches.Count > 0)
        {
            string d = matches[0].Groups["d"].ToString();
            if (d.Length == 1) d = "0" + d;
            retVal = matches[0].Groups["y"].ToString() + h[matches[0].Groups["m"].ToString()].ToString() + d;
        }
        return retVal;
    }

    /// <summary>
    /// Splits yyyyMM or yyyyMMdd into day, label and year. The month digits index nameArray, so
    /// "202104" with TL "Q" would need index 4 ("Q4"), and with a period TL it gives
    /// "Jul(P4),2021". Input that does not match is returned unchanged.
    /// </summary>
    public static string headerName(string ad1, string TL)
    {
        string pattern = "^(?<y>[0-9]{4})(?<m>[0-9]{2})(?<d>[0-9]{2})?$";
        string[] monthName = { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun",
        "Jul", "Aug", "Sep","Oct", "Nov", "Dec" };
        string[] quarterName = { "Quarter", "Q1", "Q2", "Q3", "Q4" };
        string[] monthNameP = { "Period", "Apr(P1)", "May(P2)", "Jun(P3)",
        "Jul(P4)", "Aug(P5)", "Sep(P6)","Oct(P7)", "Nov(P8)",
        "Dec(P9)", "Jan(P10)", "Feb(P11)", "Mar(P12)" };

        string[] nameArray;
        switch (TL)
        {
            case "M":
            case "D": nameArray = monthName; break;
            case "Q": nameArray = quarterName; break;
            default: nameArray = monthNameP; break;
        }

        Regex PAT = new Regex(pattern, RegexOptions.IgnoreCase); 
        MatchCollection matches = PAT.Matches(ad1);
        string retVal = "";
        if (matches.Count > 0)
        {
            if (matches[0].Groups["d"].ToString() != "")
                retVal = Convert.ToInt32(matches[0].Groups["d"].ToString()) + " ";
            if (matches[0].Groups["m"].ToString() != "")
                retVal = retVal +nameArray[Convert.ToInt32(matches[0].Groups["m"].ToString())] + ",";
            retVal += matches[0].Groups["y"].ToString(); 
        }
        else
            retVal = ad1;
        return retVal;
    }

    /// <summary>
    /// Works like headerName, but only the first 8 characters are parsed and the rest is appended
    /// unchanged. For period-style TL values the year is left out, so "202101" gives "Apr(P1)".
    /// "DP" also uses calendar month names.
    /// </summary>
    public static string titleName(string ad1, string TL)
    {
        string extraText = "";
        if (ad1.Length > 8)
        {
            extraText = ad1.Substring(8);
            ad1 = ad1.Substring(0, 8);
        }
        string pattern = "^(?<y>[0-9]{4})(?<m>[0-9]{2})(?<d>[0-9]{2})?$";
        string[] monthName = { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun",
        "Jul", "Aug", "Sep","Oct", "Nov", "Dec" };
        string[] quarterName = { "Quarter", "Q1", "Q2", "Q3", "Q4" };
        string[] monthNameP = { "Period", "Apr(P1)", "May(P2)", "Jun(P3)",
        "Jul(P4)", "Aug(P5)", "Sep(P6)","Oct(P7)", "Nov(P8)",
        "Dec(P9)", "Jan(P10)", "Feb(P11)", "Mar(P12)" };

        string[] nameArray; bool showYearText = true;
        switch (TL)
        {
            case "M":
            case "DP":
            case "D": nameArray = monthName; break;
            case "Q": nameArray = quarterName; break;
            default: nameArray = monthNameP; showYearText = false; break;
        }

        Regex PAT = new Regex(pattern, RegexOptions.IgnoreCase); 
        MatchCollection matches = PAT.Matches(ad1);
        string retVal = "";
        if (matches.Count > 0)
        {
            if (matches[0].Groups["d"].ToString() != "")
                retVal = Convert.ToInt32(matches[0].Groups["d"].ToString()) + " ";
            if (matches[0].Groups["m"].ToString() != "")
                retVal = retVal +nameArray[Convert.ToInt32(matches[0].Groups["m"].ToString())];
            if (showYearText)
                retVal = retVal + "," + matches[0].Groups["y"].ToString();
        }
        else
            retVal = ad1;
        return retVal + extraText;
    }

    /// <summary>
    /// Pivots dt, whose first column is the row key, into one row per distinct key and one int
    /// column per distinct T value holding tamt, plus a final TOTAL row of column sums. Column
    /// headers are renamed with titleName.
    /// </summary>
    public static DataTable getGridViewTable(DataTable dt,string TL)
    {
        string sortColName = dt.Columns[0].ColumnName;
        // The T values are captured before blank rows are removed, so a T seen only on a removed
        // row still becomes a column.
        DataTable totalHeaderTable = dt.DefaultView.ToTable(true, "T");

        foreach (DataRow dr in dt.Select(sortColName+"='' and tamt=0"))
            dt.Rows.Remove(dr);

        DataTable originalTable = dt.DefaultView.ToTable(true, sortColName);
        DataTable sortedTable = originalTable.Clone();

        // Drops keys that differ only by case, and keeps the first spelling that ToTable returned.
        Hashtable dupHash = new Hashtable();
        foreach (DataRow dr in originalTable.Rows)
        {
            string pk = dr[sortColName].ToString().ToLower();
            if (!dupHash.ContainsKey(pk))
            {
                dupHash.Add(pk,dr[sortColName]);
                sortedTable.ImportRow(dr);
            }
        }
        dupHash.Clear();
        originalTable.Dispose();

        // With no T values the table keeps only the key column and gets no TOTAL row.
        if (totalHeaderTable.Rows.Count > 0)
        {
            // TOTAL is added before the T columns, so its cells start at the default 0. It remains
            // the last row, which the summing loop relies on.
            sortedTable.Rows.Add(new string[] { "TOTAL" });

            foreach (DataRow dr in totalHeaderTable.Rows)
            {
                DataColumn dc = new DataColumn(dr["T"].ToString(), typeof(int));
                dc.DefaultValue = 0;
                sortedTable.Columns.Add(dc);
            }
            foreach (DataRow dr in sortedTable.Rows)
                foreach (DataRow dr1 in dt.Select(sortColName + "='" + dr[sortColName].ToString().Replace("'", "''") + "'"))
                {
                    dr[dr1["T"].ToString()] = Convert.ToInt32(dr1["tamt"]);
                }

            // Column 0 is the key and is skipped. Each other column is summed into the TOTAL row,
            // and then its T name is relabelled.
            for (int col = 1; col < sortedTable.Columns.Count; col++)
            {
                DataRow tdr = sortedTable.Rows[sortedTable.Rows.Count - 1];
                tdr[col] = Convert.ToDouble(sortedTable.Compute("SUM([" + sortedTable.Columns[col].ColumnName + "])", ""));
                sortedTable.Columns[col].ColumnName = titleName(sortedTable.Columns[col].ColumnName, TL);
            }
        }
        return sortedTable;
    }

    /// <summary>
    /// Fills both lists with 1-based values for type "M", "Q" or "P" and preselects the last entry
    /// in the end list. For any other type the placeholder array has two entries, so the length
    /// check leaves both lists empty.
    /// </summary>
    public static void setDDL(ref DropDownList sDDL, ref DropDownList eDDL, string type)
    {
        sDDL.Items.Clear();
        eDDL.Items.Clear();

        string[] nameArray = { "", "" };
        switch (type)
        {
            case "M": nameArray = new string[12] { "Jan", "Feb", "Mar", "Apr",
                              "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                break;
            case "Q": nameArray = new string[4] { "Q1", "Q2", "Q3", "Q4" };
                break;
            case "P": nameArray = new string[12] { "Apr(P1)", "May(P2)", "Jun(P3)",
                    "Jul(P4)", "Aug(P5)", "Sep(P6)","Oct(P7)", "Nov(P8)",
                    "Dec(P9)","Jan(P10)", "Feb(P11)", "Mar(P12)"};
                break;
        }
        if (nameArray.Length > 3)
        {
            for (int i = 0; i < nameArray.Length; i++)
            {
                string value = (i + 1).ToString();
                sDDL.Items.Add(new ListItem(nameArray[i], value));
                eDDL.Items.Add(new ListItem(nameArray[i], value));
            }
            eDDL.SelectedIndex = nameArray.Length - 1;
        }
    }

    /// <summary>
    /// Lists years from 2007 through next year in both controls, labelled with pfx. Both default to
    /// the second-to-last item, which is the current year.
    /// </summary>
    public static void setYear(ref DropDownList startFY, ref DropDownList endFY, string pfx)
    {
        startFY.Items.Clear();
        endFY.Items.Clear();
        int yr = DateTime.Today.Year;
        for (int i = 2007; i <= yr + 1; i++)
        {
            startFY.Items.Add(new ListItem(pfx + i.ToString(), i.ToString()));
            endFY.Items.Add(new ListItem(pfx + i.ToString(), i.ToString()));
        }
        endFY.SelectedIndex = startFY.SelectedIndex = startFY.Items.Count - 2;
        if (pfx == "FY")
        {
            int p = getCurrentPeriod();
            // A zero or out-of-range period leaves the current-year default. Otherwise its first
            // four digits pick the year item with that value.
            if (p > 190000 && p < 209900)
            {
                string t = p.ToString().Substring(0, 4);

                for (int i = 0; i < startFY.Items.Count; i++)
                {
                    if (startFY.Items[i].Value == t)
                    {
                        startFY.SelectedIndex = i;
                        endFY.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

    }

    public static int getCurrentPeriod()
    {
        int p = 0;
        using (SqlDB db1 = new SqlDB(System.Configuration.ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_getPeriodDate");
                cmd.CommandType = CommandType.StoredProcedure;
                // AddWithValue(0) types the parameter as int before it is switched to output, so
                // the procedure's value can be read back after the call.
                SqlParameter p1 = cmd.Parameters.AddWithValue("@period", 0);
                p1.Direction = ParameterDirection.Output;
                db1.execSqlWithCmd(ref cmd);
                p = Convert.ToInt32(p1.Value);
                cmd.Dispose();
            }
            catch (Exception) 
            { }
        }
        return p;
    }
}
