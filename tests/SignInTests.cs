/*
 * Checks sign-in and sign-out against the hubinv_user and hubinv_log tables. It covers the
 * start-page redirect, user rows created or refreshed from directory details, refusal of uids the
 * directory lacks, and logging of each view. Stored rows are read back through sp_hubinv_getuser.
 */
using System.Data;
using System.Data.SqlClient;
using Xunit;

/// <summary>Start page, sign-in through the sign-on stand-in and the directory, sign-out, log.</summary>
public class SignInTests
{
    static DataTable user(string uid) { return Db.query("select * from sp_hubinv_getuser(@uid)", new SqlParameter("@uid", uid)); }

    [Fact]
    public void startPageSendsASignedInUserToTheReport()
    {
        Browser b = Browser.signIn("bob");
        // redirect doesn't follow the response, so it returns the status and Location for
        // default.aspx.
        Assert.Equal("302 /index.aspx", b.redirect("default.aspx"));
    }

    [Fact]
    public void directoryUserGetsARowAndEveryViewIsLoggedUnderTheUid()
    {
        // Clearing the uid's user and log rows makes this a first sign-in, so its log starts with
        // Login.
        Db.exec("delete from hubinv_user where uid = 'bob'; delete from hubinv_log where uid = 'bob'");
        Browser b = Browser.signIn("bob");

        Assert.EndsWith("/index.aspx", b.Url);
        Assert.Contains("Hub Inventory Report By Amount", b.Html);
        DataRow row = user("bob").Rows[0];
        Assert.Equal("Bob Lin", row["userName"]);
        Assert.Equal("bob@corp.example", row["emailAddress"]);
        Assert.Equal("Purchasing", row["department"]);
        Assert.Equal(false, row["isAdmin"]);
        // Ordering by id puts Login before the viewReport row written when index.aspx renders.
        DataTable log = Db.query("select action, description from hubinv_log where uid = 'bob' order by id");
        Assert.Equal("Login", log.Rows[0]["action"]);
        Assert.Equal("viewReport", log.Rows[1]["action"]);
        Assert.StartsWith("Hub Inventory Report By Amount", (string)log.Rows[1]["description"]);
    }

    [Fact]
    public void signingInAgainRefreshesTheRowFromTheDirectory()
    {
        // A stale name and isAdmin true are seeded to see which fields the next sign-in
        // overwrites.
        Db.exec("delete from hubinv_user where uid = 'bob'; insert into hubinv_user (uid, \"userName\", \"isAdmin\") values ('bob', 'Old Name', true)");
        Browser.signIn("bob");

        DataRow row = user("bob").Rows[0];
        Assert.Equal("Bob Lin", row["userName"]);
        // The name is refreshed from the directory, but isAdmin keeps the stored true.
        Assert.Equal(true, row["isAdmin"]);
        Assert.NotEqual(System.DBNull.Value, row["lastModifyDate"]);
    }

    [Fact]
    public void userTheDirectoryLacksIsRefusedAndMarkedTerminated()
    {
        // An active row for a uid the directory doesn't know.
        Db.exec("delete from hubinv_user where uid = 'ghost'; insert into hubinv_user (uid, \"isActive\") values ('ghost', true)");
        Browser b = Browser.signIn("ghost");

        Assert.Contains("User not found.", b.Html);
        Assert.Equal(false, user("ghost").Rows[0]["isActive"]);
        Assert.NotEqual(System.DBNull.Value, user("ghost").Rows[0]["terminatedDate"]);
        // The refused sign-in leaves no signed-in session, so the report sends the browser back to
        // login.
        b.get("index.aspx");
        Assert.Contains("/ws/login.aspx", b.Url);
    }

    [Fact]
    public void signOutLogsAndEndsAtTheSignOnLogoutPage()
    {
        Browser b = Browser.signIn("alice");
        b.get("logout.aspx");

        Assert.EndsWith("/ws/logout.aspx", b.Url);
        Assert.Contains("You have signed out.", b.Html);
        // The newest log row for the uid is the Logout written by logout.aspx.
        Assert.Equal("Logout", Db.query("select action from hubinv_log where uid = 'alice' order by id desc limit 1").Rows[0][0]);
        b.get("index.aspx");
        Assert.Contains("/ws/login.aspx", b.Url);
    }
}
