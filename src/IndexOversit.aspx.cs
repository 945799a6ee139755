/*
 * A page whose load handler does nothing; its form, script manager and menu control are declared
 * in its markup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Torlato.nTools;


public partial class IndexOversit : System.Web.UI.Page
{
   

    protected void Page_Load(object sender, EventArgs e)
    {
        

    }
}
