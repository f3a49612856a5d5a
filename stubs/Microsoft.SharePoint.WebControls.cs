// Stand-in for SharePoint 2013 (Microsoft.SharePoint.WebControls), which these machines lack: only
// the members that the web parts call.
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Microsoft.SharePoint.WebControls
{
    public class CssRegistration
    {
        // Links a style sheet once in the head of the page that is being served.
        public static void Register(string name)
        {
            Page page = (Page)HttpContext.Current.Handler;
            foreach (Control control in page.Header.Controls)
            {
                if (control is HtmlLink && ((HtmlLink)control).Href == name)
                {
                    return;
                }
            }
            HtmlLink link = new HtmlLink();
            link.Href = name;
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            page.Header.Controls.Add(link);
        }
    }
}
