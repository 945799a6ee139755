/*
 * Builds a user record by finding the account in the directory, then adds the flags and site
 * access stored in the database, and writes that record back through stored procedures. The
 * constructor sets the flags that the add and update methods check: a directory match sets
 * _isLdapUser, and exactly one database row also sets _isDbUser. An account the directory cannot
 * find is passed to the terminated-user procedure and gets an empty uid. isWebAdmin and getDbUser
 * are static lookups that need no instance.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

public class nUser:IDisposable
{
	private String _uid;
	public String fullName;
	public DateTime lastLoginTime;
	public String domain;
	public String emailAddress;
	public String jobTitle;
	public String fax;
	public String tel;
	public String mobile;
	public String department;
	public String ipphone;
    public String sitesAccess;

    //admin permission
	public bool isAdmin = false;
	public bool isActive = false;

	public DateTime creationDate;
	public String createdBy;
	public DateTime lastModifyDate;
	public String lastModifiedBy;
	public String msg;

	/// <summary>
	/// Set only by the constructor; addDBUser and updateDBUser use these flags to choose between
	/// inserting and updating.
	/// </summary>
	private bool _isDbUser = false;
	private bool _isLdapUser = false;
	
	private String __conn = ConfigurationManager.ConnectionStrings["YieldTrend"].ToString();

	
	public String uid { get{return _uid; } }
	public bool isDBuser { get {return _isDbUser; } }
	public bool isLdapUser { get {return _isLdapUser; } }
	
	public nUser(String user_id, String domainName)
	{
		// An empty domain name falls back to "asia", which also names the directory path searched.
		domain = "asia";
		if (domainName != "") domain = domainName;
        LDAP ldap = new LDAP("LDAP://DC=" + domain + ",DC=ad,DC=zalvivo,DC=com");
        
        if (ldap.findUser(user_id, domain))
        {
			_isLdapUser = true;
			_uid = ldap.uid;
			using (SqlDB db=new SqlDB(__conn))
			{
			
				SqlCommand cmd=new SqlCommand("sp_HUBINV_getUser");
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@uid",_uid);
				
				DataTable dt=db.getDataTableWithCmd(ref cmd);
				cmd.Dispose();

				// No row or more than one row leaves isActive, isAdmin and sitesAccess at their
				// defaults and marks the user as absent from the database.
				if (dt.Rows.Count == 1)
				{
					DataRow dr=dt.Rows[0];
					
                    sitesAccess = (String)dr["sitesAccess"];
                    isActive = (bool)dr["isActive"];
                    isAdmin = (bool)dr["isAdmin"];
					_isDbUser = true;
				}
			}
					
            fullName = ldap.name;
            emailAddress = ldap.email;
            jobTitle = ldap.title;
            fax = ldap.fax;
            tel = ldap.tel;
            mobile = ldap.mobile;
            ipphone = ldap.ipPhone;
            department = ldap.department;
        }
        else
        {
			using (SqlDB db=new SqlDB(__conn))
			{
			
				// A user the directory cannot find is passed to this procedure with the requested
				// id and domain before uid is blanked.
				SqlCommand cmd=new SqlCommand("[sp_HUBINV_UpdateTerminatedUser]");
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@uid",user_id);
				cmd.Parameters.AddWithValue("@domain",domain);
				db.execSqlWithCmd(ref cmd);
				cmd.Dispose();
			}			
            _uid = "";
            msg = "User not found.";
        }
        ldap.Dispose();
	}
	
	public void Dispose()
	{
	
	}
	
	public static bool isWebAdmin(String uid)
	{
		// The comparison ignores case because both the id and the configured list are upper-cased,
		// and surrounding spaces are trimmed; an empty id is never an admin.
		uid = uid.ToUpper();
		String adminUsers=ConfigurationSettings.AppSettings["adminUsers"].ToString().ToUpper();
		// Admin ids in the "adminUsers" setting can be split by commas, semicolons, pipes or any
		// whitespace, and empty entries are dropped.
		String[] adminList = adminUsers.Split(new Char[]{',', ';', '|', ' ', '\t', '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
		uid = uid.Trim();
		if (uid == "") return false;
		foreach (String admin in adminList)
		{
			if (admin.Trim() == uid) return true;
		}
		return false;
	}
	
	public static DataTable getDbUser(String uid)
	{
		DataTable dt=new DataTable();
		using(SqlDB db=new SqlDB(ConfigurationManager.ConnectionStrings["YieldTrend"].ToString()))
		{
		
			SqlCommand cmd=new SqlCommand("sp_HUBINV_getUser");
			cmd.CommandType=CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@uid",uid);
			
			dt=db.getDataTableWithCmd(ref cmd);
		}
		return dt;
	}
	
	public bool addDBUser()
	{
		// A row is inserted only for a directory user that the constructor did not find in the
		// database; the method returns true whether or not a row was written.
		if (_isLdapUser && (!_isDbUser))
		{
			using(SqlDB db=new SqlDB(__conn))
			{
			
				SqlCommand cmd=new SqlCommand("sp_HUBINV_addUser");
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@uid",uid);
				cmd.Parameters.AddWithValue("@username",fullName);
				cmd.Parameters.AddWithValue("@isActive",isActive);
				cmd.Parameters.AddWithValue("@isAdmin",isAdmin);
				cmd.Parameters.AddWithValue("@domain",domain);
				cmd.Parameters.AddWithValue("@emailAddress",emailAddress);
				cmd.Parameters.AddWithValue("@department",department);
				cmd.Parameters.AddWithValue("@jobTitle",jobTitle);
				cmd.Parameters.AddWithValue("@fax",fax);
				cmd.Parameters.AddWithValue("@tel",tel);
                cmd.Parameters.AddWithValue("@sitesAccess", sitesAccess);
				cmd.Parameters.AddWithValue("@createdBy","");				
				db.execSqlWithCmd(ref cmd);
				cmd.Dispose();
			}
		}
		return true;
	}
	
	public bool updateDBUser()
	{
		// A user found in both the directory and the database has the current directory details
		// written back, with an empty lastModifiedBy.
		if (_isLdapUser && _isDbUser)
		{
			using(SqlDB db=new SqlDB(__conn))
			{
			
				SqlCommand cmd=new SqlCommand("sp_HUBINV_updateUser");
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@uid",uid);
				cmd.Parameters.AddWithValue("@username",fullName);
				cmd.Parameters.AddWithValue("@isActive",isActive);
				cmd.Parameters.AddWithValue("@isAdmin",isAdmin);
				cmd.Parameters.AddWithValue("@domain",domain);
				cmd.Parameters.AddWithValue("@emailAddress",emailAddress);
				cmd.Parameters.AddWithValue("@department",department);
				cmd.Parameters.AddWithValue("@jobTitle",jobTitle);
				cmd.Parameters.AddWithValue("@fax",fax);
				cmd.Parameters.AddWithValue("@tel",tel);
                cmd.Parameters.AddWithValue("@sitesAccess", sitesAccess);
				cmd.Parameters.AddWithValue("@lastModifiedBy","");				
				db.execSqlWithCmd(ref cmd);
				cmd.Dispose();
			}		
		}
		else if (_isDbUser)
		{
			using(SqlDB db=new SqlDB(__conn))
			{
			
				SqlCommand cmd=new SqlCommand("[sp_HUBINV_UpdateTerminatedUser]");
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@uid",uid);
				cmd.Parameters.AddWithValue("@domain",domain);
				db.execSqlWithCmd(ref cmd);
				cmd.Dispose();
			}
		}
		return true;
	}
	
	
}
