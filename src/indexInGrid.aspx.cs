/*
 * On the first load only, sends one fixed test message through an SMTP server on port 25, with the
 * same address as sender and recipient. The tmp label then shows "Send" or the error.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;


public partial class test2 : System.Web.UI.Page
{
    


    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            System.Net.Mail.SmtpClient SMail = new System.Net.Mail.SmtpClient("mail.corp.example", 25);
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            msg.From = new System.Net.Mail.MailAddress("report.sender@corp.example");
            msg.To.Add("report.sender@corp.example");
            msg.Subject = "hi";
            msg.Body = "bye";
            try
            {
                SMail.Send(msg);
                tmp.Text = "Send";

            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is put on the page.
                tmp.Text = "Error :" + ex.ToString();
            }
            finally
            {
                // The message and the client are disposed whether or not sending succeeded.
                msg.Dispose();
                SMail.Dispose();
            }
     
        }
    }
}
