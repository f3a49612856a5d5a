// Stand-in for SharePoint's pages: the web part page with its tool pane (/default.aspx, ?edit=ID),
// the Web Part Gallery (/_catalogs/wp/Forms/AllItems.aspx) and the site features
// (/_layouts/15/ManageFeatures.aspx).
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace SharePointStandIn
{
    public class SitePage : Page
    {
        private HtmlForm form;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.Controls.Add(new LiteralControl("<!DOCTYPE html>\n<html>"));
            this.Controls.Add(new HtmlHead());
            this.Controls.Add(new LiteralControl("<body>"));
            this.form = new HtmlForm();
            this.form.ID = "aspnetForm";
            this.Controls.Add(this.form);
            this.Controls.Add(new LiteralControl("</body></html>"));
            this.addHtml("<p><a href=\"/default.aspx\">Home</a> | <a href=\"/_catalogs/wp/Forms/AllItems.aspx\">Web Part Gallery</a> | <a href=\"/_layouts/15/ManageFeatures.aspx\">Site Features</a></p>");

            switch (this.Request.Path)
            {
                case "/":
                case "/default.aspx":
                    this.Title = "Home";
                    this.showWebParts(this.Request.QueryString["edit"]);
                    break;
                case "/_catalogs/wp/Forms/AllItems.aspx":
                    this.Title = "Web Part Gallery";
                    this.showGallery();
                    break;
                case "/_layouts/15/ManageFeatures.aspx":
                    this.Title = "Site Features";
                    this.showFeatures(this.Request.Form["FeatureAction"]);
                    break;
                default:
                    this.Response.StatusCode = 404;
                    this.Title = "Not found";
                    this.addHtml("<h1>" + HttpUtility.HtmlEncode(this.Request.Path) + " is not part of this site.</h1>");
                    break;
            }
        }

        private void addHtml(string html)
        {
            this.form.Controls.Add(new LiteralControl(html));
        }

        private void showWebParts(string editedId)
        {
            WebPart edited = null;
            foreach (WebPart webPart in Farm.Current.CreateWebParts())
            {
                this.addHtml("<div class=\"ms-webpartzone-cell\"><h2>" + HttpUtility.HtmlEncode(webPart.Title) + " <a href=\"/default.aspx?edit=" + HttpUtility.UrlEncode(webPart.ID) + "\">Edit</a></h2>");
                this.form.Controls.Add(webPart);
                this.addHtml("</div>");
                if (webPart.ID == editedId)
                {
                    edited = webPart;
                }
            }
            if (edited != null)
            {
                this.showToolPane(edited, this.Request.Form["ToolPaneAction"]);
            }
        }

        // The tool pane: Apply and OK apply the tool parts' changes and save the web part, Cancel
        // drops them; OK and Cancel close the pane. The tool parts' lists post back through __doPostBack.
        private void showToolPane(WebPart webPart, string action)
        {
            this.ClientScript.GetPostBackEventReference(this, "");
            this.addHtml("<div class=\"ms-ToolPaneOuter\"><h2>" + HttpUtility.HtmlEncode(webPart.Title) + "</h2>");
            LiteralControl message = new LiteralControl();
            this.form.Controls.Add(message);
            ToolPane toolPane = new ToolPane();
            toolPane.SelectedWebPart = webPart;
            this.form.Controls.Add(toolPane);
            ToolPart[] parts = webPart.GetToolParts();
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].ID = "ToolPart" + i;
                toolPane.Controls.Add(parts[i]);
            }
            this.addHtml("<p><input type=\"submit\" name=\"ToolPaneAction\" value=\"OK\" /> <input type=\"submit\" name=\"ToolPaneAction\" value=\"Cancel\" /> <input type=\"submit\" name=\"ToolPaneAction\" value=\"Apply\" /></p></div>");

            if (action == "Cancel")
            {
                foreach (ToolPart part in parts)
                {
                    part.CancelChanges();
                }
                this.Response.Redirect("/default.aspx");
            }
            else if (action == "Apply" || action == "OK")
            {
                try
                {
                    foreach (ToolPart part in parts)
                    {
                        part.ApplyChanges();
                        part.SyncChanges();
                    }
                }
                catch (WebPartPageUserException ex)
                {
                    message.Text = "<div class=\"ms-ToolPaneError\">" + HttpUtility.HtmlEncode(ex.Message) + "</div>";
                    return;
                }
                Farm.Current.Save(webPart);
                if (action == "OK")
                {
                    this.Response.Redirect("/default.aspx");
                }
            }
        }

        private void showGallery()
        {
            string html = "<h1>Web Part Gallery</h1><table class=\"ms-listviewtable\"><tr><th>Name</th></tr>";
            foreach (SPListItem item in Farm.Current.Site.RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog).Items)
            {
                html += "<tr><td>" + HttpUtility.HtmlEncode(item.Name) + "</td></tr>";
            }
            this.addHtml(html + "</table>");
        }

        // Deactivate and Uninstall call the feature's receiver with the site as the feature's parent.
        private void showFeatures(string action)
        {
            Farm farm = Farm.Current;
            // Only Deactivate and Uninstall are handled, while SharePoint's Site Features page
            // also offers Activate; once the feature has left the Active state here, it stays out
            // of it while the host runs.
            if (action == "Deactivate" || action == "Uninstall")
            {
                Type receiverType = Type.GetType((string)farm.Feature.Attribute("ReceiverClass") + ", " + (string)farm.Feature.Attribute("ReceiverAssembly"), true);
                SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(receiverType);
                SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = farm.Site } };
                if (action == "Deactivate")
                {
                    receiver.FeatureDeactivating(properties);
                    farm.FeatureState = "Inactive";
                }
                else
                {
                    receiver.FeatureUninstalling(properties);
                    farm.FeatureState = "Uninstalled";
                }
            }
            string html = "<h1>Site Features</h1><table><tr><td>" + HttpUtility.HtmlEncode((string)farm.Feature.Attribute("Title")) + "</td><td class=\"ms-featurestatus\">" + farm.FeatureState + "</td><td>";
            if (farm.FeatureState == "Active")
            {
                html += "<input type=\"submit\" name=\"FeatureAction\" value=\"Deactivate\" /> ";
            }
            // SharePoint's Site Features page has no Uninstall button, but here one is offered,
            // and it calls FeatureUninstalling directly, even while the feature is still Active.
            if (farm.FeatureState != "Uninstalled")
            {
                html += "<input type=\"submit\" name=\"FeatureAction\" value=\"Uninstall\" />";
            }
            this.addHtml(html + "</td></tr></table>");
        }
    }
}
