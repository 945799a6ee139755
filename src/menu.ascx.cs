/// <summary>
/// The site menu: links to each page, from its markup alone.
/// </summary>
public partial class menu : System.Web.UI.UserControl
{
}
