/*
 * Calls nRPT's static helpers directly, with no site or database. getGridViewTable pivots
 * procedure rows of key, period and amount into one column per period, one row per key, and a
 * closing TOTAL row. titleName, headerName and getDateToInt map period codes to labels and back.
 */
using System.Data;
using Xunit;

/// <summary>nRPT's rules: the report grid built from procedure rows, and the column titles.</summary>
public class RptTests
{
    [Fact]
    public void gridHasAColumnPerPeriodAKeyRowPerSpellingAndATotalRow()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("OEM");
        dt.Columns.Add("T", typeof(int));
        dt.Columns.Add("tamt", typeof(double));
        // An empty key still adds the Apr(P1) column but no grid row.
        dt.Rows.Add("", 201901, 0);
        dt.Rows.Add("ACME", 201902, 5);
        dt.Rows.Add("acme", 201902, 7);
        dt.Rows.Add("BETA", 201902, 3);

        DataTable grid = nRPT.getGridViewTable(dt, "P");

        Assert.Equal(3, grid.Columns.Count);
        Assert.Equal("OEM", grid.Columns[0].ColumnName);
        Assert.Equal("Apr(P1)", grid.Columns[1].ColumnName);
        Assert.Equal("May(P2)", grid.Columns[2].ColumnName);
        // ACME and acme share one row, shown as ACME, holding 7: the later row's amount replaces
        // the 5 instead of adding to it.
        Assert.Equal(new object[] { "ACME", 0, 7 }, grid.Rows[0].ItemArray);
        Assert.Equal(new object[] { "BETA", 0, 3 }, grid.Rows[1].ItemArray);
        // TOTAL sums each column over the key rows: 7 + 3 = 10.
        Assert.Equal(new object[] { "TOTAL", 0, 10 }, grid.Rows[2].ItemArray);
        Assert.Equal(3, grid.Rows.Count);
    }

    [Fact]
    public void titlesAndHeadersByTimeline()
    {
        Assert.Equal("5 Mar,2007", nRPT.titleName("20070305", "D"));
        // DP formats the leading eight digits as a day and keeps any trailing text as it is.
        Assert.Equal("5 Mar,2007xx", nRPT.titleName("20070305xx", "DP"));
        Assert.Equal("Q3,2019", nRPT.titleName("201903", "Q"));
        // The last two digits are the fiscal period: 10 is January, the tenth month counted from
        // April.
        Assert.Equal("Jan(P10)", nRPT.titleName("201910", "P"));
        Assert.Equal("Jan(P10),2019", nRPT.headerName("201910", "P"));
        Assert.Equal("2019", nRPT.headerName("2019", "FY"));
        Assert.Equal("20070305", nRPT.getDateToInt("5 Mar,2007"));
        // A label that doesn't parse becomes "0".
        Assert.Equal("0", nRPT.getDateToInt("March 5"));
    }
}
