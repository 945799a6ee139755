/*
 * Checks the inventory summary page and the aging.asmx services against one fixed set of FY2014
 * rows. xUnit builds a new instance per fact, so the constructor reseeds before every test: it
 * clears the FY2014 stock, moves, backlog and 2014 booking periods, then inserts stock for 10 June
 * 2014, hub moves, a booking and a backlog row. Each expected figure traces back to those rows,
 * through the grid, the download, the part drill-downs, or the aging and over-sit tables.
 */
using Xunit;

/// <summary>
/// The summary with its drill-downs, and the aging and over-sit services, on the stock of
/// 10 June 2014 (the pages' date 6/11/2014 less a day), in FY2014 P3.
/// </summary>
public class SummaryTests
{
    public SummaryTests()
    {
        // The 999 hub-in on 30 May lies outside June (P3), so hub-in shows only the 300 of 5 June.
        // X2 is the only in_transit row. X1 fell due on 1 June, before the stock day, while X3 is
        // due on 15 June.
        Db.exec("delete from hub_stock where day between '2014-04-01' and '2015-03-31';" +
                "delete from hub_move where day between '2014-04-01' and '2015-03-31';" +
                "delete from fg_backlog where day between '2014-04-01' and '2015-03-31';" +
                "delete from vmi_booking where period between 201401 and 201412;" +
                "insert into hub_stock (day, oem, cem, cem_location, plant, part, amount, qty, received, due, in_transit) values" +
                " ('2014-06-10','SUM-A','C1','L1','P01','X1',1000,10,'2014-01-01','2014-06-01',false)," +
                " ('2014-06-10','SUM-A','C1','L1','P01','X2',200,2,'2014-06-05','2014-07-30',true)," +
                " ('2014-06-10','SUM-B','C1','L1','P02','X3',500,5,'2014-05-25','2014-06-15',false);" +
                "insert into hub_move (day, is_in, oem, plant, part, amount) values ('2014-05-30',true,'SUM-A','P01','X1',999)," +
                " ('2014-06-05',true,'SUM-A','P01','X1',300), ('2014-06-08',false,'SUM-A','P01','X1',100);" +
                "insert into vmi_booking values (201403,'SUM-A','P01',5000);" +
                "insert into fg_backlog values ('2014-06-10','SUM-A','P01','X1',800,300)");
    }

    [Fact]
    public void summaryGridInThousandsOrUsdWithItsGroupedHeaders()
    {
        Browser b = Browser.signIn("bob");
        b.get("InventorySummary.aspx");
        b.postBack("isK", "summaryDate", "6/11/2014", "isK", "on");
        Assert.Contains("Hub Inventory Summary in 11 Jun,2014", b.Html);
        // In thousands, 0.5 rounds up: 500 shows as 1, and 300 and 200 as 0.
        Assert.Equal(new string[] { "P01", "5", "0", "0", "0", "1", "0", "1", "1", "0", "0", "0", "0", "0", "0", "1" }, b.row("SUM-A"));

        b.postBack("isK", "isK", null);
        // The 800, 300 and 500 columns come from the backlog row, where 500 is 800 less 300. The
        // last column is 1,000 + 200 = 1,200.
        Assert.Equal(new string[] { "P01", "5,000", "300", "100", "200", "800", "300", "500", "1,000", "0", "0", "0", "0", "0", "200", "1,200" }, b.row("SUM-A"));
        // Total adds SUM-B's 500 to give 1,700. Its plant cell is blank.
        Assert.Equal(new string[] { "&nbsp;", "5,000", "300", "100", "200", "800", "300", "500", "1,000", "0", "0", "0", "500", "0", "200", "1,700" }, b.row("Total"));
        Assert.Contains("PTD HUB-In-Out Status", b.Html);
        Assert.Contains("onclick=\"OpenUpSlide(this,3)\"", b.Html);
        Assert.Contains("onclick=\"clickDetail(this,9)\"", b.Html);
    }

    [Fact]
    public void summaryDownloadsAsSpreadsheet()
    {
        Browser b = Browser.signIn("bob");
        b.get("InventorySummary.aspx");
        b.postBack("isK", "summaryDate", "6/11/2014", "isK", null);
        b.postBack("download");

        Assert.Equal("application/vnd.ms-excel", b.ContentType);
        Assert.Contains("<?mso-application progid=\"Excel.Sheet\"?>", b.Html);
        Assert.Contains("Name=\"Hub Summary on 11Jun2014\"", b.Html);
        Assert.Contains(">Hub Inventory Aging<", b.Html);
        Assert.Contains(">SUM-A<", b.Html);
        Assert.Contains("Type=\"Number\">5000<", b.Html);
    }

    [Fact]
    public void summaryDrillDownsListTheParts()
    {
        Browser b = Browser.signIn("bob");
        string hubIn = b.service("getHubInOutPartsAmt", "{\"datename\":\"6/11/2014\",\"oem\":\"SUM-A\",\"plant\":\"P01\",\"isHubIn\":true}");
        Assert.Contains("Hub In detail(6/11/2014)", hubIn);
        // With oem and plant set, the hub-in detail lists X1's 300 from 5 June. The next call,
        // with empty oem and plant, finds the 100 moved out.
        Assert.Contains("<td>X1</td><td align='right'>300.00</td>", hubIn);
        Assert.Contains("<td>X1</td><td align='right'>100.00</td>",
            b.service("getHubInOutPartsAmt", "{\"datename\":\"6/11/2014\",\"oem\":\"\",\"plant\":\"\",\"isHubIn\":false}"));
        Assert.Contains("<td>X1</td><td align='right'>800.00</td><td align='right'>300.00</td><td align='right'>500.00</td>",
            b.service("getFgPartsAmt", "{\"datename\":\"6/11/2014\",\"oem\":\"SUM-A\",\"plant\":\"P01\"}"));
        Assert.Contains("<td>X2</td><td align='right'>200.00</td>",
            b.service("getAgingPartsAmt", "{\"datename\":\"6/11/2014\",\"oem\":\"SUM-A\",\"plant\":\"P01\",\"startOV\":-1,\"endOV\":-1}"));
    }

    [Fact]
    public void agingByOemOrPlantWithItsGrandTotalAndDetail()
    {
        Browser b = Browser.signIn("bob");
        string usd = b.service("getAging", "{\"datename\":\"6/11/2014\",\"siteonly\":false,\"isK\":false}");
        // SUM-A's 1000 (X1) and 200 (X2) land in separate columns, and the last column sums them.
        // The grand total adds SUM-B's 500.
        Assert.Contains("<tr><td>SUM-A</td><td></td><td>1000</td><td>0</td><td>0</td><td>0</td><td>0</td><td>0</td><td>200</td><td>1200</td></tr>", usd);
        Assert.Contains("<tr><td>Grand Total</td><td></td><td>1000</td><td>0</td><td>0</td><td>0</td><td>500</td><td>0</td><td>200</td><td>1700</td></tr>", usd);

        string k = b.service("getAging", "{\"datename\":\"6/11/2014\",\"siteonly\":true,\"isK\":true}");
        Assert.Contains("<div>in K/USD</div>", k);
        // siteonly groups by plant in the second cell, and isK shows P02's 500 as 1.
        Assert.Contains("<tr><td></td><td>P02</td><td>0</td><td>0</td><td>0</td><td>0</td><td>1</td><td>0</td><td>0</td><td>1</td></tr>", k);
        Assert.Contains("<tr><td></td><td>Grand Total</td>", k);

        Assert.Contains("<td>SUM-A</td><td>P01</td><td>X1</td><td align='right'>1,000.00</td>",
            b.service("getAgingPartsAmt", "{\"datename\":\"6/11/2014\",\"oem\":\"SUM-A\",\"plant\":\"\",\"startOV\":84,\"endOV\":99999}"));
        // A date that doesn't parse returns a message rather than a table.
        Assert.Contains("No Aging record  on no date", b.service("getAging", "{\"datename\":\"no date\",\"siteonly\":false,\"isK\":false}"));
    }

    [Fact]
    public void oversitByDaysToDueWithItsOverdueTotalAndDetail()
    {
        Browser b = Browser.signIn("bob");
        string html = b.service("getOversit", "{\"datename\":\"6/11/2014\",\"num\":1,\"siteOnly\":false}");
        // Only X1 is past due on the stock day, so the overdue total is its 1,000. SUM-B's 500
        // falls outside the overdue columns.
        Assert.Contains("Total over due is USD 1,000", html);
        Assert.Contains("<tr><td>SUM-A</td><td></td><td class='otC'>0</td><td class='otC'>0</td><td class='otC'>1000</td><td>0</td><td>0</td><td>0</td><td>0</td><td>200</td><td>1200</td></tr>", html);
        Assert.Contains("<tr><td>SUM-B</td><td></td><td class='otC'>0</td><td class='otC'>0</td><td class='otC'>0</td><td>500</td>", html);

        string parts = b.service("getOversitPartsAmt", "{\"datename\":\"6/11/2014\",\"oem\":\"SUM-A\",\"plant\":\"\",\"startOV\":-14,\"endOV\":-1,\"title\":\"Over Due 0-2 weeks\"}");
        Assert.Contains("Over Due 0-2 weeks", parts);
        Assert.Contains("<td>SUM-A</td><td>P01</td><td>X1</td><td align='right'>1,000.00</td>", parts);
        // X2 is due on 30 July, so it falls outside the overdue window.
        Assert.DoesNotContain("X2", parts);
    }
}
