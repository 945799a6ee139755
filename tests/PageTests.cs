using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>The chart XML, the test pages, the usage log and the menu.</summary>
public class PageTests
{
    [Fact]
    public void DashboardXmlChartsTheCurrentPeriodOfInventoryHubInAndHubOut()
    {
        Db.Exec("delete from hub_stock where oem like 'DASH-%'; delete from hub_move where oem like 'DASH-%';" +
                "insert into hub_stock (day, oem, plant, part, amount) values (current_date, 'DASH-A', 'P01', 'X1', 6000000);" +
                "insert into hub_move (day, is_in, oem, plant, part, amount) values (current_date, true, 'DASH-A', 'P01', 'X1', 40)," +
                " (current_date, false, 'DASH-B', 'P07', 'X1', 30), (current_date, false, 'DASH-C', 'P08', 'X1', 20)");
        Browser b = Browser.SignIn("bob");
        string today = DateTime.Today.Day + " " + DateTime.Today.ToString("MMM yyyy");

        b.Get("DashboardViewXml.aspx");
        Assert.StartsWith("text/xml", b.ContentType);
        Assert.Contains("<category label=\"" + today + "\" />", b.Html);
        Assert.Contains("<dataset seriesName=\"Hub Target\"", b.Html);
        Assert.Contains("<dataset seriesName=\"DASH-A\">", b.Html);
        Assert.Contains("<set value=\"6000000\" />", b.Html);

        b.Get("DashboardViewXml.aspx?hub=in");
        Assert.Contains("<dataset seriesName=\"DASH-A\">", b.Html);
        b.Get("DashboardViewXml.aspx?hub=OUT&plant=p07");
        Assert.Contains("<dataset seriesName=\"DASH-B\">", b.Html);
        Assert.DoesNotContain("DASH-C", b.Html);

        b.Get("test.aspx");
        Assert.Contains("<th scope=\"col\">" + DateTime.Today.ToString("d MMM,yyyy") + "</th>", b.Html);
        Assert.Equal("6000000", b.Row("DASH-A")[DateTime.Today.Day - 1]);
    }

    [Fact]
    public void MailTestPageSendsItsMessage()
    {
        Browser b = Browser.SignIn("bob");
        b.Get("indexInGrid.aspx");
        Assert.Contains("<span id=\"tmp\">Send</span>", b.Html);
        string log = "";
        for (int i = 0; i < 20 && !log.Contains("Subject: hi"); i++, Thread.Sleep(100))
            log = File.ReadAllText("/tmp/phub/smtpd.log");
        Assert.Contains("From: report.sender@corp.example", log);
        Assert.Contains("Subject: hi", log);
    }

    [Fact]
    public void AdminSeesTheLogByDayAndUserOthersGoToTheStartPage()
    {
        Db.Exec("delete from hubinv_log where \"logTime\"::date = '2001-01-02';" +
                "insert into hubinv_log (\"logTime\", uid, action) select '2001-01-02 10:00', 'pager', 'viewReport' from generate_series(1, 25);" +
                "insert into hubinv_log (\"logTime\", uid, action) values ('2001-01-02 11:00', 'other', 'Login')");
        Assert.Equal("302 /default.aspx", Browser.SignIn("bob").Redirect("logView.aspx"));

        Browser b = Browser.SignIn("alice");
        b.Get("logView.aspx");
        Assert.Contains(DateTime.Today.ToString("d MMM,yyyy") + " &nbsp;[", b.Html);
        Assert.Contains("Alice Chen", b.Html);

        b.Click("SearchLog", "startDateTextBox", "1/2/2001", "endDateTextBox", "1/2/2001");
        Assert.Contains("2 Jan,2001 &nbsp;[26]", b.Html);
        Assert.Equal(20, b.Html.Split(new[] { "<td>pager</td>", "<td>other</td>" }, StringSplitOptions.None).Length - 1);
        b.PostBack("GridView1", "__EVENTARGUMENT", "Page$2");
        Assert.Equal(6, b.Html.Split(new[] { "<td>pager</td>", "<td>other</td>" }, StringSplitOptions.None).Length - 1);
        string node = Regex.Match(b.Html, "__doPostBack\\(&#39;TreeView1&#39;,&#39;([^&]*)&#39;\\)\">other<").Groups[1].Value;
        b.PostBack("TreeView1", "__EVENTARGUMENT", node);
        Assert.Equal(1, b.Html.Split(new[] { "<td>other</td>" }, StringSplitOptions.None).Length - 1);
        Assert.DoesNotContain("<td>pager</td>", b.Html);

        b.Click("SearchLog", "startDateTextBox", "1/1/2001", "endDateTextBox", "1/1/2001");
        Assert.Contains("No record found.", b.Html);
        b.Click("SearchLog", "startDateTextBox", "1/1/2001", "endDateTextBox", "");
        Assert.Contains("Invalid date.", b.Html);

        // A sign-in ticket whose session has ended goes to the start page too.
        b.DropSession();
        Assert.Equal("302 /default.aspx", b.Redirect("logView.aspx"));
    }

    [Fact]
    public void UnderConstructionPageShowsTheMenu()
    {
        Browser b = Browser.SignIn("bob");
        b.Get("underConstruction.aspx");
        Assert.Contains("under construction", b.Html);
        foreach (string page in new[] { "index", "indexIn", "indexOut", "index_cem", "InventorySummary", "indexAging", "IndexOversit", "logView", "logout" })
            Assert.Contains("href=\"" + page + ".aspx\"", b.Html);
    }
}
