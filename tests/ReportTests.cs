using System.Data.SqlClient;
using Xunit;

/// <summary>
/// The four reports, each on rows of a fiscal year of its own: index.aspx (FY2015), indexIn.aspx
/// (FY2016), indexOut.aspx (FY2017) and index_cem.aspx with its detail look-ups (FY2018).
/// </summary>
public class ReportTests
{
    static readonly string[] P1toP2 = { "startFY", "2015", "startQP", "1", "endFY", "2015", "endQP", "2" };

    static void Stock(string fy, string rows)
    {
        Db.Exec("delete from hub_stock where day between make_date(@fy, 4, 1) and make_date(@fy + 1, 3, 31)", new SqlParameter("@fy", int.Parse(fy)));
        Db.Exec("insert into hub_stock (day, oem, cem, cem_location, plant, part, amount, qty) values " + rows);
    }

    static void Moves(string fy, string rows)
    {
        Db.Exec("delete from hub_move where day between make_date(@fy, 4, 1) and make_date(@fy + 1, 3, 31)", new SqlParameter("@fy", int.Parse(fy)));
        Db.Exec("insert into hub_move (day, is_in, oem, plant, part, amount) values " + rows);
    }

    static Browser Inventory()
    {
        Stock("2015", "('2015-04-10','RPT-A','C1','L1','P01','X1',1000,10), ('2015-04-20','RPT-A','C1','L1','P01','X1',12600,126)," +
                      "('2015-04-20','RPT-B','C2','L2','P02','X2',400,4), ('2015-05-15','RPT-A','C1','L1','P01','X1',2000,20)");
        Browser b = Browser.SignIn("bob");
        b.PostBack("fiscal", "caltype", "fiscal");
        return b;
    }

    [Fact]
    public void InventoryByFiscalPeriodShowsTheLastPostingDayOfEach()
    {
        Browser b = Inventory();
        b.Click("Query", P1toP2);

        Assert.Contains("Hub Inventory Report By Amount (Fiscal Period) from Apr(P1),2015 to May(P2),2015", b.Html);
        Assert.Contains("<th scope=\"col\">Apr(P1)</th><th scope=\"col\">May(P2)</th>", b.Html);
        Assert.Equal(new[] { "12600", "2000" }, b.Row("RPT-A"));
        Assert.Equal(new[] { "400", "0" }, b.Row("RPT-B"));
        Assert.Equal(new[] { "13000", "2000" }, b.Row("TOTAL"));
    }

    [Fact]
    public void InventoryInThousandsQuantityAndOtherViews()
    {
        Browser b = Inventory();
        b.Click("Query", "startFY", "2015", "startQP", "1", "endFY", "2015", "endQP", "2", "K_UON", "on");
        Assert.Equal(new[] { "13", "2" }, b.Row("RPT-A"));
        Assert.Equal(new[] { "0", "0" }, b.Row("RPT-B"));

        b.PostBack("no_type", "no_type", "1", "K_UON", null);
        Assert.Equal(new[] { "126", "20" }, b.Row("RPT-A"));
        Assert.Contains("<span id=\"amount_qty\">Qty</span>", b.Html);
        Assert.Contains("value=\"0\" name=\"hubTarget\"", b.Html);

        b.PostBack("isCEM", "view", "isCEM", "no_type", "0");
        Assert.Contains("<th scope=\"col\">CEM</th>", b.Html);
        Assert.Equal(new[] { "12600", "2000" }, b.Row("C1"));
        b.PostBack("isPlant", "view", "isPlant");
        Assert.Equal(new[] { "400", "0" }, b.Row("P02"));
    }

    [Fact]
    public void InventoryDailyShowsEachDayAndTheLastPostingDay()
    {
        Browser b = Inventory();
        b.PostBack("calender", "caltype", "calender");
        b.Click("Query", "startFY", "2015", "startQP", "1");

        Assert.Contains("<th scope=\"col\">20 Apr,2015</th>", b.Html);
        Assert.Equal("12600", b.Row("RPT-A")[19]);
        Assert.Contains("'date':'20150420','amt':13000", b.Html);

        b.PostBack("D", "timeline", "D");
        b.Click("Query", "startDate", "2015-04-19", "endDate", "4/21/2015");
        Assert.Equal(new[] { "0", "12600", "0" }, b.Row("RPT-A"));

        // A date the database can't read comes back as a SqlException shown on the page, whether
        // the report or the last posting day fails.
        b.Click("Query", "startDate", "4/19/2015", "endDate", "1/1/0001");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);
        b.Click("Query", "startDate", "1/1/0001", "endDate", "4/21/2015");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);
    }

    [Fact]
    public void InventoryDownloadsAsExcel()
    {
        Browser b = Inventory();
        b.Click("Download", P1toP2);

        Assert.Equal("application/vnd.ms-excel", b.ContentType);
        Assert.Contains("Hub Inventory Reports", b.Html);
        Assert.Contains("<td>RPT-A</td><td>12600</td><td>2000</td>", b.Html);
        Assert.DoesNotContain("<form", b.Html);
    }

    [Fact]
    public void HubInShowsLastPostingDayOrAccumulatedAmounts()
    {
        Moves("2016", "('2016-04-05',true,'RPT-A','P01','X1',100), ('2016-04-25',true,'RPT-A','P01','X1',50)," +
                      "('2016-04-25',true,'RPT-B','P02','X2',30), ('2016-05-10',true,'RPT-A','P01','X1',70)");
        Browser b = Browser.SignIn("bob");
        b.Get("indexIn.aspx");
        b.Click("Query", "startFY", "2016", "startQP", "1", "endFY", "2016", "endQP", "2");
        Assert.Contains("Hub In Report (Fiscal Period) from Apr(P1),2016 to May(P2),2016", b.Html);
        Assert.Equal(new[] { "50", "70" }, b.Row("RPT-A"));

        b.PostBack("AmountType", "AmountType", "1");
        Assert.Equal(new[] { "150", "70" }, b.Row("RPT-A"));
        b.PostBack("isPlant", "view", "isPlant");
        Assert.Equal(new[] { "30", "0" }, b.Row("P02"));

        b.PostBack("calender_panel", "caltype", "calender_panel");
        b.PostBack("D", "timeline", "D");
        b.Click("Query", "startDate", "4/25/2016", "endDate", "1/1/0001");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);
    }

    [Fact]
    public void HubOutByFiscalYearUsesItsOwnProcedure()
    {
        Moves("2017", "('2017-05-01',false,'RPT-A','P01','X1',300), ('2018-02-01',false,'RPT-A','P01','X1',200)," +
                      "('2018-02-01',false,'RPT-B','P02','X2',20)");
        Browser b = Browser.SignIn("bob");
        b.Get("indexOut.aspx");
        b.PostBack("FY", "timeline", "FY");
        b.Click("Query", "startFY", "2017", "endFY", "2017", "AmountType", "1");
        Assert.Contains("Hub Out Report (Fiscal year) from 2017 to 2017", b.Html);
        Assert.Equal(new[] { "500" }, b.Row("RPT-A"));

        b.PostBack("AmountType", "AmountType", "0");
        Assert.Equal(new[] { "200" }, b.Row("RPT-A"));
        Assert.Equal(new[] { "20" }, b.Row("RPT-B"));
    }

    [Fact]
    public void CemReportViewsAndTheirDetails()
    {
        Stock("2018", "('2018-04-20','RPT-A','C1','L1','P01','X1',700,7), ('2018-04-20','RPT-A','C2','L2','P01','X2',300,3)," +
                      "('2018-04-20','RPT-B','C1','L3','P02','X3',100,1)");
        Browser b = Browser.SignIn("bob");
        b.Get("index_cem.aspx");
        b.PostBack("isOEMCEM", "view", "isOEMCEM", "startFY", "2018", "startQP", "1");
        Assert.Contains("Hub Inventory/CEM Report By Amount (Daily) in Apr(P1),2018", b.Html);
        Assert.Equal("700", b.Row("RPT-A-C1")[19]);
        b.PostBack("isCEMOEM", "view", "isCEMOEM");
        Assert.Equal("100", b.Row("C1-RPT-B")[19]);
        b.PostBack("isCEMLOC", "view", "isCEMLOC");
        Assert.Equal("300", b.Row("L2")[19]);
        b.PostBack("D", "timeline", "D");
        b.Click("Query", "startDate", "2018-04-20", "endDate", "4/20/2018");
        Assert.Equal(new[] { "300" }, b.Row("L2"));
        b.Click("Query", "startDate", "4/20/2018", "endDate", "1/1/0001");
        Assert.Contains("System.Data.SqlClient.SqlException", b.Html);

        string parts = b.Service("getAmountDetail", "{\"oem\":\"RPT-A\",\"datename\":\"4/20/2018\",\"isQty\":false,\"isOEM\":1}");
        Assert.Contains("<tr><td>X1</td><td align='right'>700</td></tr><tr><td>X2</td><td align='right'>300</td></tr>", parts);
        string cems = b.Service("getCEMDetail", "{\"oem\":\"RPT-A\",\"datename\":\"4/20/2018\",\"isQty\":true,\"isOEM\":1}");
        Assert.Contains("<th>CEM</th><th>Qty</th>", cems);
        Assert.Contains("<tr><td>C1</td><td align='right'>7</td></tr>", cems);
        string oems = b.Service("getCEMDetail", "{\"oem\":\"C1\",\"datename\":\"4/20/2018\",\"isQty\":false,\"isOEM\":6}");
        Assert.Contains("<th>OEM</th><th>Amount</th>", oems);
        Assert.Contains("<tr><td>RPT-B</td><td align='right'>100</td></tr>", oems);
    }
}
