using System.Data;
using System.Data.SqlClient;
using Xunit;

/// <summary>Start page, sign-in through the sign-on stand-in and the directory, sign-out, log.</summary>
public class SignInTests
{
    static DataTable User(string uid) { return Db.Query("select * from sp_hubinv_getuser(@uid)", new SqlParameter("@uid", uid)); }

    [Fact]
    public void StartPageSendsASignedInUserToTheReport()
    {
        Browser b = Browser.SignIn("bob");
        Assert.Equal("302 /index.aspx", b.Redirect("default.aspx"));
    }

    [Fact]
    public void DirectoryUserGetsARowAndEveryViewIsLoggedUnderTheUid()
    {
        Db.Exec("delete from hubinv_user where uid = 'bob'; delete from hubinv_log where uid = 'bob'");
        Browser b = Browser.SignIn("bob");

        Assert.EndsWith("/index.aspx", b.Url);
        Assert.Contains("Hub Inventory Report By Amount", b.Html);
        DataRow row = User("bob").Rows[0];
        Assert.Equal("Bob Lin", row["userName"]);
        Assert.Equal("bob@corp.example", row["emailAddress"]);
        Assert.Equal("Purchasing", row["department"]);
        Assert.Equal(false, row["isAdmin"]);
        DataTable log = Db.Query("select action, description from hubinv_log where uid = 'bob' order by id");
        Assert.Equal("Login", log.Rows[0]["action"]);
        Assert.Equal("viewReport", log.Rows[1]["action"]);
        Assert.StartsWith("Hub Inventory Report By Amount", (string)log.Rows[1]["description"]);
    }

    [Fact]
    public void SigningInAgainRefreshesTheRowFromTheDirectory()
    {
        Db.Exec("delete from hubinv_user where uid = 'bob'; insert into hubinv_user (uid, \"userName\", \"isAdmin\") values ('bob', 'Old Name', true)");
        Browser.SignIn("bob");

        DataRow row = User("bob").Rows[0];
        Assert.Equal("Bob Lin", row["userName"]);
        Assert.Equal(true, row["isAdmin"]);
        Assert.NotEqual(System.DBNull.Value, row["lastModifyDate"]);
    }

    [Fact]
    public void UserTheDirectoryLacksIsRefusedAndMarkedTerminated()
    {
        Db.Exec("delete from hubinv_user where uid = 'ghost'; insert into hubinv_user (uid, \"isActive\") values ('ghost', true)");
        Browser b = Browser.SignIn("ghost");

        Assert.Contains("User not found.", b.Html);
        Assert.Equal(false, User("ghost").Rows[0]["isActive"]);
        Assert.NotEqual(System.DBNull.Value, User("ghost").Rows[0]["terminatedDate"]);
        b.Get("index.aspx");
        Assert.Contains("/ws/login.aspx", b.Url);
    }

    [Fact]
    public void SignOutLogsAndEndsAtTheSignOnLogoutPage()
    {
        Browser b = Browser.SignIn("alice");
        b.Get("logout.aspx");

        Assert.EndsWith("/ws/logout.aspx", b.Url);
        Assert.Contains("You have signed out.", b.Html);
        Assert.Equal("Logout", Db.Query("select action from hubinv_log where uid = 'alice' order by id desc limit 1").Rows[0][0]);
        b.Get("index.aspx");
        Assert.Contains("/ws/login.aspx", b.Url);
    }
}
