/*
 * Page class whose load handler does nothing, so the page renders its markup with no server-side
 * logic.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class indexAging : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
}
