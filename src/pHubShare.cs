// Shared namespace of the site, imported by DashboardViewXml.aspx.cs.
namespace pHubShare
{
}
