/*
 * Backs a placeholder page; its load handler is empty, so the markup's controls render unchanged.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class underConstruction : System.Web.UI.Page {
    protected void Page_Load(object sender, EventArgs e) {
    } 
}
