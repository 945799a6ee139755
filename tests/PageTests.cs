/*
 * Signs in as test users through Browser, seeds rows with Db.exec, and checks the XML or HTML each
 * page sends back. The database is shared across runs, so each test first deletes the rows it owns
 * (the DASH- OEMs, the log day of 2001-01-02) and then inserts them again.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>The chart XML, the test pages, the usage log and the menu.</summary>
public class PageTests
{
    [Fact]
    public void dashboardXmlChartsTheCurrentPeriodOfInventoryHubInAndHubOut()
    {
        Db.exec("delete from hub_stock where oem like 'DASH-%'; delete from hub_move where oem like 'DASH-%';" +
                "insert into hub_stock (day, oem, plant, part, amount) values (current_date, 'DASH-A', 'P01', 'X1', 6000000);" +
                "insert into hub_move (day, is_in, oem, plant, part, amount) values (current_date, true, 'DASH-A', 'P01', 'X1', 40)," +
                " (current_date, false, 'DASH-B', 'P07', 'X1', 30), (current_date, false, 'DASH-C', 'P08', 'X1', 20)");
        Browser b = Browser.signIn("bob");
        // The category label the chart uses: the day without a leading zero, then the short month
        // and the year.
        string today = DateTime.Today.Day + " " + DateTime.Today.ToString("MMM yyyy");

        b.get("DashboardViewXml.aspx");
        Assert.StartsWith("text/xml", b.ContentType);
        Assert.Contains("<category label=\"" + today + "\" />", b.Html);
        Assert.Contains("<dataset seriesName=\"Hub Target\"", b.Html);
        Assert.Contains("<dataset seriesName=\"DASH-A\">", b.Html);
        Assert.Contains("<set value=\"6000000\" />", b.Html);

        b.get("DashboardViewXml.aspx?hub=in");
        Assert.Contains("<dataset seriesName=\"DASH-A\">", b.Html);
        // The hub and plant values differ in case from the stored "P07", yet DASH-B is expected,
        // so they must match regardless of case. DASH-C is a hub-out row of plant P08 and must be
        // filtered out.
        b.get("DashboardViewXml.aspx?hub=OUT&plant=p07");
        Assert.Contains("<dataset seriesName=\"DASH-B\">", b.Html);
        Assert.DoesNotContain("DASH-C", b.Html);

        b.get("test.aspx");
        Assert.Contains("<th scope=\"col\">" + DateTime.Today.ToString("d MMM,yyyy") + "</th>", b.Html);
        // The test takes the day's cell at index Day - 1, so the row's cells are read as one per
        // day of the month, starting at day 1.
        Assert.Equal("6000000", b.row("DASH-A")[DateTime.Today.Day - 1]);
    }

    [Fact]
    public void mailTestPageSendsItsMessage()
    {
        Browser b = Browser.signIn("bob");
        b.get("indexInGrid.aspx");
        Assert.Contains("<span id=\"tmp\">Send</span>", b.Html);
        string log = "";
        // Polls the SMTP log up to 20 times, 100 ms apart (about two seconds), because the message
        // may arrive after the page has returned.
        for (int i = 0; i < 20 && !log.Contains("Subject: hi"); i++, Thread.Sleep(100))
            log = File.ReadAllText("/tmp/phub/smtpd.log");
        Assert.Contains("From: report.sender@corp.example", log);
        Assert.Contains("Subject: hi", log);
    }

    [Fact]
    public void adminSeesTheLogByDayAndUserOthersGoToTheStartPage()
    {
        Db.exec("delete from hubinv_log where \"logTime\"::date = '2001-01-02';" +
                "insert into hubinv_log (\"logTime\", uid, action) select '2001-01-02 10:00', 'pager', 'viewReport' from generate_series(1, 25);" +
                "insert into hubinv_log (\"logTime\", uid, action) values ('2001-01-02 11:00', 'other', 'Login')");
        Assert.Equal("302 /default.aspx", Browser.signIn("bob").redirect("logView.aspx"));

        Browser b = Browser.signIn("alice");
        b.get("logView.aspx");
        Assert.Contains(DateTime.Today.ToString("d MMM,yyyy") + " &nbsp;[", b.Html);
        Assert.Contains("Alice Chen", b.Html);

        b.click("SearchLog", "startDateTextBox", "1/2/2001", "endDateTextBox", "1/2/2001");
        // The seeded day holds 25 pager rows plus 1 other row, giving 26. The grid shows 20 on its
        // first page and the remaining 6 on page 2.
        Assert.Contains("2 Jan,2001 &nbsp;[26]", b.Html);
        Assert.Equal(20, b.Html.Split(new string[] { "<td>pager</td>", "<td>other</td>" }, StringSplitOptions.None).Length - 1);
        b.postBack("GridView1", "__EVENTARGUMENT", "Page$2");
        Assert.Equal(6, b.Html.Split(new string[] { "<td>pager</td>", "<td>other</td>" }, StringSplitOptions.None).Length - 1);
        // Takes the postback argument of the tree node labelled "other", so posting it back
        // filters the grid to that user's single row.
        string node = Regex.Match(b.Html, "__doPostBack\\(&#39;TreeView1&#39;,&#39;([^&]*)&#39;\\)\">other<").Groups[1].Value;
        b.postBack("TreeView1", "__EVENTARGUMENT", node);
        Assert.Equal(1, b.Html.Split(new string[] { "<td>other</td>" }, StringSplitOptions.None).Length - 1);
        Assert.DoesNotContain("<td>pager</td>", b.Html);

        b.click("SearchLog", "startDateTextBox", "1/1/2001", "endDateTextBox", "1/1/2001");
        Assert.Contains("No record found.", b.Html);
        // An empty end date is rejected as invalid rather than treated as an open range.
        b.click("SearchLog", "startDateTextBox", "1/1/2001", "endDateTextBox", "");
        Assert.Contains("Invalid date.", b.Html);

        // A sign-in ticket whose session has ended goes to the start page too.
        b.dropSession();
        Assert.Equal("302 /default.aspx", b.redirect("logView.aspx"));
    }

    [Fact]
    public void underConstructionPageShowsTheMenu()
    {
        Browser b = Browser.signIn("bob");
        b.get("underConstruction.aspx");
        Assert.Contains("under construction", b.Html);
        foreach (string page in new string[] { "index", "indexIn", "indexOut", "index_cem", "InventorySummary", "indexAging", "IndexOversit", "logView", "logout" })
            Assert.Contains("href=\"" + page + ".aspx\"", b.Html);
    }
}
