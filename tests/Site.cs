using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A browser on the site that start.sh runs at http://127.0.0.1/: cookies, redirects, and Web
/// Forms postbacks built from the page's own form fields.
/// </summary>
public class Browser
{
    public const string Root = "http://127.0.0.1/";
    readonly CookieContainer jar = new CookieContainer();
    public string Url, Html, ContentType;

    /// <summary>Signs on at the sign-on stand-in as uid and comes back to index.aspx.</summary>
    public static Browser signIn(string uid)
    {
        Browser b = new Browser();
        b.get("index.aspx");
        Assert.Contains("/ws/login.aspx", b.Url);
        b.send(b.Url, "uid=" + uid);
        return b;
    }

    public string get(string path) { return send(Root + path, null); }

    /// <summary>Forgets the session cookie, as a browser does when the session has ended; the sign-in ticket stays.</summary>
    public void dropSession()
    {
        foreach (Cookie c in jar.GetCookies(new Uri(Root)))
            if (c.Name == "ASP.NET_SessionId") c.Expired = true;
    }

    /// <summary>The status and Location of a request whose redirect is not followed.</summary>
    public string redirect(string path)
    {
        HttpWebRequest r = request(Root + path);
        r.AllowAutoRedirect = false;
        using (HttpWebResponse res = (HttpWebResponse)r.GetResponse())
            return (int)res.StatusCode + " " + res.Headers["Location"];
    }

    HttpWebRequest request(string url)
    {
        HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url);
        r.CookieContainer = jar;
        return r;
    }

    public string send(string url, string form)
    {
        HttpWebRequest r = request(url);
        if (form != null)
        {
            byte[] body = Encoding.UTF8.GetBytes(form);
            r.Method = "POST";
            r.ContentType = "application/x-www-form-urlencoded";
            using (Stream s = r.GetRequestStream()) s.Write(body, 0, body.Length);
        }
        HttpWebResponse res;
        try { res = (HttpWebResponse)r.GetResponse(); }
        catch (WebException e)
        {
            if (e.Response == null) throw;
            res = (HttpWebResponse)e.Response;
        }
        using (res)
        using (StreamReader sr = new StreamReader(res.GetResponseStream()))
        {
            Url = res.ResponseUri.ToString();
            ContentType = res.ContentType;
            return Html = sr.ReadToEnd();
        }
    }

    /// <summary>
    /// Posts the page's form back as the browser would after the named control (an AutoPostBack
    /// control, or a button when button is true) and the changed fields; a null value drops a field.
    /// </summary>
    public string postBack(string control, params string[] changes) { return post(control, false, changes); }
    public string click(string button, params string[] changes) { return post(button, true, changes); }

    string post(string control, bool button, string[] changes)
    {
        Dictionary<string, string> f = fields(Html);
        f["__EVENTTARGET"] = button ? "" : control;
        if (button) f[control] = control;
        for (int i = 0; i < changes.Length; i += 2)
            if (changes[i + 1] == null) f.Remove(changes[i]); else f[changes[i]] = changes[i + 1];
        string action = HttpUtility.HtmlDecode(Regex.Match(Html, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
        List<string> body = new List<string>();
        foreach (KeyValuePair<string, string> field in f) body.Add(field.Key + "=" + HttpUtility.UrlEncode(field.Value));
        return send(new Uri(new Uri(Url), action).ToString(), string.Join("&", body));
    }

    static Dictionary<string, string> fields(string html)
    {
        Dictionary<string, string> f = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(html, "<input ([^>]*)>"))
        {
            string a = m.Groups[1].Value, type = attr(a, "type"), name = attr(a, "name");
            if (type == null) type = "text";
            if (name == null || type == "submit" || type == "button") continue;
            if ((type == "radio" || type == "checkbox") && !a.Contains("checked=")) continue;
            string value = attr(a, "value");
            if (value == null) value = type == "checkbox" ? "on" : "";
            f[name] = value;
        }
        foreach (Match m in Regex.Matches(html, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            Match sel = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            if (!sel.Success) sel = Regex.Match(m.Groups[2].Value, "value=\"([^\"]*)\"");
            f[m.Groups[1].Value] = sel.Groups[1].Value;
        }
        return f;
    }

    static string attr(string attrs, string name)
    {
        Match m = Regex.Match(attrs, "\\b" + name + "=\"([^\"]*)\"");
        return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    /// <summary>Calls a method of aging.asmx as its ScriptService callers do; the HTML it returns.</summary>
    public string service(string method, string json)
    {
        HttpWebRequest r = request(Root + "aging.asmx/" + method);
        r.Method = "POST";
        r.ContentType = "application/json; charset=utf-8";
        byte[] body = Encoding.UTF8.GetBytes(json);
        using (Stream s = r.GetRequestStream()) s.Write(body, 0, body.Length);
        using (WebResponse res = r.GetResponse())
        using (StreamReader sr = new StreamReader(res.GetResponseStream()))
            return (string)((Dictionary<string, object>)new System.Web.Script.Serialization.JavaScriptSerializer()
                .DeserializeObject(sr.ReadToEnd()))["d"];
    }

    /// <summary>The cells of the grid row whose first cell is key, as the page shows them.</summary>
    public string[] row(string key)
    {
        Match m = Regex.Match(Html, "<tr[^>]*>\\s*<td[^>]*>" + Regex.Escape(key) + "</td>(.*?)</tr>", RegexOptions.Singleline);
        Assert.True(m.Success, "no row " + key);
        List<string> cells = new List<string>();
        foreach (Match c in Regex.Matches(m.Groups[1].Value, "<td[^>]*>(.*?)</td>")) cells.Add(c.Groups[1].Value);
        return cells.ToArray();
    }
}

/// <summary>SQL run on the site's database through the SQL Server stand-in, for the tests' rows.</summary>
public static class Db
{
    const string Conn = "Data Source=127.0.0.1,1433;Initial Catalog=YieldTrend;User ID=phub;Password=phub;Encrypt=false";

    public static DataTable query(string sql, params SqlParameter[] values)
    {
        using (SqlConnection c = new SqlConnection(Conn))
        using (SqlDataAdapter da = new SqlDataAdapter(sql, c))
        {
            DataTable dt = new DataTable();
            da.SelectCommand.Parameters.AddRange(values);
            da.Fill(dt);
            return dt;
        }
    }

    public static void exec(string sql, params SqlParameter[] values) { query(sql, values); }
}
