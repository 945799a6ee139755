/*
 * Drives the four report pages through a signed-in Browser and checks the rendered grid rows,
 * titles and error text. Each test first seeds hub_stock or hub_move with rows for one fiscal
 * year, using stock or moves. Both helpers delete that whole year before inserting, so a test sees
 * only its own rows there. Every postBack and click rebuilds the form from the previous response's
 * Html, so steps run in order and each view switch keeps the fields of the query before it.
 */
using System.Data.SqlClient;
using Xunit;

/// <summary>
/// The four reports, each on rows of a fiscal year of its own: index.aspx (FY2015), indexIn.aspx
/// (FY2016), indexOut.aspx (FY2017) and index_cem.aspx with its detail look-ups (FY2018).
/// </summary>
public class ReportTests
{
    /// <summary>
    /// Name and value pairs for click: fiscal periods 1 to 2 of FY2015, which the page titles
    /// Apr(P1) and May(P2).
    /// </summary>
    static readonly string[] P1toP2 = { "startFY", "2015", "startQP", "1", "endFY", "2015", "endQP", "2" };

    /// <summary>
    /// A fiscal year fy runs from 1 April of fy to 31 March of fy+1, so "2015" clears 2015-04-01
    /// through 2016-03-31. int.Parse throws on a non-numeric fy. rows is spliced into the insert as
    /// SQL text, so it must be a tuple list in the listed column order.
    /// </summary>
    static void stock(string fy, string rows)
    {
        Db.exec("delete from hub_stock where day between make_date(@fy, 4, 1) and make_date(@fy + 1, 3, 31)", new SqlParameter("@fy", int.Parse(fy)));
        Db.exec("insert into hub_stock (day, oem, cem, cem_location, plant, part, amount, qty) values " + rows);
    }

    /// <summary>
    /// Same clearing rule as stock, for hub_move. is_in true marks a move into the hub and false a
    /// move out.
    /// </summary>
    static void moves(string fy, string rows)
    {
        Db.exec("delete from hub_move where day between make_date(@fy, 4, 1) and make_date(@fy + 1, 3, 31)", new SqlParameter("@fy", int.Parse(fy)));
        Db.exec("insert into hub_move (day, is_in, oem, plant, part, amount) values " + rows);
    }

    /// <summary>
    /// RPT-A posts twice in April (1000 on the 10th, 12600 on the 20th) and once in May. RPT-B
    /// posts only on 20 April. The fiscal postback leaves index.aspx on period columns.
    /// </summary>
    static Browser inventory()
    {
        stock("2015", "('2015-04-10','RPT-A','C1','L1','P01','X1',1000,10), ('2015-04-20','RPT-A','C1','L1','P01','X1',12600,126)," +
                      "('2015-04-20','RPT-B','C2','L2','P02','X2',400,4), ('2015-05-15','RPT-A','C1','L1','P01','X1',2000,20)");
        Browser b = Browser.signIn("bob");
        b.postBack("fiscal", "caltype", "fiscal");
        return b;
    }

    [Fact]
    public void inventoryByFiscalPeriodShowsTheLastPostingDayOfEach()
    {
        Browser b = inventory();
        b.click("Query", P1toP2);

        Assert.Contains("Hub Inventory Report By Amount (Fiscal Period) from Apr(P1),2015 to May(P2),2015", b.Html);
        Assert.Contains("<th scope=\"col\">Apr(P1)</th><th scope=\"col\">May(P2)</th>", b.Html);
        // April shows 12600, not 13600: a period takes the amount of its last posting day, 20
        // April, rather than summing the days.
        Assert.Equal(new string[] { "12600", "2000" }, b.row("RPT-A"));
        // RPT-B has no May row, so its May cell is 0.
        Assert.Equal(new string[] { "400", "0" }, b.row("RPT-B"));
        // TOTAL adds each column: 12600 + 400 = 13000 in April, and 2000 + 0 in May.
        Assert.Equal(new string[] { "13000", "2000" }, b.row("TOTAL"));
    }

    [Fact]
    public void inventoryInThousandsQuantityAndOtherViews()
    {
        Browser b = inventory();
        // In thousands, amounts are rounded: 12600 gives 13, 2000 gives 2 and 400 gives 0.
        b.click("Query", "startFY", "2015", "startQP", "1", "endFY", "2015", "endQP", "2", "K_UON", "on");
        Assert.Equal(new string[] { "13", "2" }, b.row("RPT-A"));
        Assert.Equal(new string[] { "0", "0" }, b.row("RPT-B"));

        // no_type 1 with K_UON removed switches the same query to quantities: 126 on 20 April and
        // 20 in May.
        b.postBack("no_type", "no_type", "1", "K_UON", null);
        Assert.Equal(new string[] { "126", "20" }, b.row("RPT-A"));
        Assert.Contains("<span id=\"amount_qty\">Qty</span>", b.Html);
        Assert.Contains("value=\"0\" name=\"hubTarget\"", b.Html);

        // no_type goes back to 0 (amounts) in the same post, so the CEM rows repeat the amount
        // figures, keyed by CEM.
        b.postBack("isCEM", "view", "isCEM", "no_type", "0");
        Assert.Contains("<th scope=\"col\">CEM</th>", b.Html);
        Assert.Equal(new string[] { "12600", "2000" }, b.row("C1"));
        b.postBack("isPlant", "view", "isPlant");
        // P02 is RPT-B's only plant, so the plant row carries its 400.
        Assert.Equal(new string[] { "400", "0" }, b.row("P02"));
    }

    [Fact]
    public void inventoryDailyShowsEachDayAndTheLastPostingDay()
    {
        Browser b = inventory();
        b.postBack("calender", "caltype", "calender");
        b.click("Query", "startFY", "2015", "startQP", "1");

        Assert.Contains("<th scope=\"col\">20 Apr,2015</th>", b.Html);
        // row drops the key cell and daily columns start at 1 April, so index 19 is 20 April.
        Assert.Equal("12600", b.row("RPT-A")[19]);
        // The chart data for the last posting day sums every OEM on that day: 12600 + 400.
        Assert.Contains("'date':'20150420','amt':13000", b.Html);

        b.postBack("D", "timeline", "D");
        b.click("Query", "startDate", "2015-04-19", "endDate", "4/21/2015");
        // 19 April shows 0 even though RPT-A stocked on the 10th: a daily cell reads only that
        // day's rows. The two dates are given in different formats.
        Assert.Equal(new string[] { "0", "12600", "0" }, b.row("RPT-A"));

        // A date the database can't read comes back as a SqlException shown on the page, whether
        // the report or the last posting day fails.
        b.click("Query", "startDate", "4/19/2015", "endDate", "1/1/0001");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);
        b.click("Query", "startDate", "1/1/0001", "endDate", "4/21/2015");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);
    }

    [Fact]
    public void inventoryDownloadsAsExcel()
    {
        Browser b = inventory();
        // Download posts the same fields as Query but gets the grid back as a spreadsheet-typed
        // page with no form.
        b.click("Download", P1toP2);

        Assert.Equal("application/vnd.ms-excel", b.ContentType);
        Assert.Contains("Hub Inventory Reports", b.Html);
        Assert.Contains("<td>RPT-A</td><td>12600</td><td>2000</td>", b.Html);
        Assert.DoesNotContain("<form", b.Html);
    }

    [Fact]
    public void hubInShowsLastPostingDayOrAccumulatedAmounts()
    {
        // RPT-A moves in 100 on 5 April, 50 on 25 April and 70 in May; RPT-B moves in 30 on 25
        // April.
        moves("2016", "('2016-04-05',true,'RPT-A','P01','X1',100), ('2016-04-25',true,'RPT-A','P01','X1',50)," +
                      "('2016-04-25',true,'RPT-B','P02','X2',30), ('2016-05-10',true,'RPT-A','P01','X1',70)");
        Browser b = Browser.signIn("bob");
        b.get("indexIn.aspx");
        b.click("Query", "startFY", "2016", "startQP", "1", "endFY", "2016", "endQP", "2");
        Assert.Contains("Hub In Report (Fiscal Period) from Apr(P1),2016 to May(P2),2016", b.Html);
        // By default each period shows its last posting day: 50 from 25 April, and 70 in May.
        Assert.Equal(new string[] { "50", "70" }, b.row("RPT-A"));

        b.postBack("AmountType", "AmountType", "1");
        // AmountType 1 sums within each period: April 100 + 50 = 150, while May stays 70, so there
        // is no carry between periods.
        Assert.Equal(new string[] { "150", "70" }, b.row("RPT-A"));
        b.postBack("isPlant", "view", "isPlant");
        Assert.Equal(new string[] { "30", "0" }, b.row("P02"));

        b.postBack("calender_panel", "caltype", "calender_panel");
        b.postBack("D", "timeline", "D");
        b.click("Query", "startDate", "4/25/2016", "endDate", "1/1/0001");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);
    }

    [Fact]
    public void hubOutByFiscalYearUsesItsOwnProcedure()
    {
        // 1 February 2018 falls before 31 March 2018, so all three out-moves belong to FY2017.
        moves("2017", "('2017-05-01',false,'RPT-A','P01','X1',300), ('2018-02-01',false,'RPT-A','P01','X1',200)," +
                      "('2018-02-01',false,'RPT-B','P02','X2',20)");
        Browser b = Browser.signIn("bob");
        b.get("indexOut.aspx");
        b.postBack("FY", "timeline", "FY");
        b.click("Query", "startFY", "2017", "endFY", "2017", "AmountType", "1");
        Assert.Contains("Hub Out Report (Fiscal year) from 2017 to 2017", b.Html);
        // With the FY timeline and AmountType 1, RPT-A's year sums 300 + 200 = 500.
        Assert.Equal(new string[] { "500" }, b.row("RPT-A"));

        b.postBack("AmountType", "AmountType", "0");
        // AmountType 0 takes only the year's last posting day, 1 February 2018: 200 for RPT-A and
        // 20 for RPT-B.
        Assert.Equal(new string[] { "200" }, b.row("RPT-A"));
        Assert.Equal(new string[] { "20" }, b.row("RPT-B"));
    }

    [Fact]
    public void cemReportViewsAndTheirDetails()
    {
        // On 20 April 2018, RPT-A holds 700 at CEM C1 and 300 at C2, and RPT-B holds 100 at C1,
        // each row at its own location.
        stock("2018", "('2018-04-20','RPT-A','C1','L1','P01','X1',700,7), ('2018-04-20','RPT-A','C2','L2','P01','X2',300,3)," +
                      "('2018-04-20','RPT-B','C1','L3','P02','X3',100,1)");
        Browser b = Browser.signIn("bob");
        b.get("index_cem.aspx");
        b.postBack("isOEMCEM", "view", "isOEMCEM", "startFY", "2018", "startQP", "1");
        Assert.Contains("Hub Inventory/CEM Report By Amount (Daily) in Apr(P1),2018", b.Html);
        // In the OEM-CEM view the row key joins OEM and CEM with a hyphen; index 19 is 20 April.
        Assert.Equal("700", b.row("RPT-A-C1")[19]);
        b.postBack("isCEMOEM", "view", "isCEMOEM");
        // The CEM-OEM view reverses the key order, so C1's share of RPT-B is keyed "C1-RPT-B".
        Assert.Equal("100", b.row("C1-RPT-B")[19]);
        b.postBack("isCEMLOC", "view", "isCEMLOC");
        Assert.Equal("300", b.row("L2")[19]);
        b.postBack("D", "timeline", "D");
        b.click("Query", "startDate", "2018-04-20", "endDate", "4/20/2018");
        // A one-day range yields a single column, holding L2's 300.
        Assert.Equal(new string[] { "300" }, b.row("L2"));
        b.click("Query", "startDate", "4/20/2018", "endDate", "1/1/0001");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);

        string parts = b.service("getAmountDetail", "{\"oem\":\"RPT-A\",\"datename\":\"4/20/2018\",\"isQty\":false,\"isOEM\":1}");
        // The parts detail for RPT-A on the day lists one row per part with its amount.
        Assert.Contains("<tr><td>X1</td><td align='right'>700</td></tr><tr><td>X2</td><td align='right'>300</td></tr>", parts);
        // isQty true switches both the header and the values to quantities: C1 holds 7.
        string cems = b.service("getCEMDetail", "{\"oem\":\"RPT-A\",\"datename\":\"4/20/2018\",\"isQty\":true,\"isOEM\":1}");
        Assert.Contains("<th>CEM</th><th>Qty</th>", cems);
        Assert.Contains("<tr><td>C1</td><td align='right'>7</td></tr>", cems);
        // With isOEM 6 the oem field carries CEM C1, and the table lists the OEMs under that CEM.
        string oems = b.service("getCEMDetail", "{\"oem\":\"C1\",\"datename\":\"4/20/2018\",\"isQty\":false,\"isOEM\":6}");
        Assert.Contains("<th>OEM</th><th>Amount</th>", oems);
        Assert.Contains("<tr><td>RPT-B</td><td align='right'>100</td></tr>", oems);
    }
}
