/*
 * Renders a SharePoint web part that writes a placeholder markup shell and registers the scripts
 * and stylesheet for a query facets display. It also adds a tool pane section where a license key
 * is entered. On each render, the stored key is checked against terms built from the current web
 * (its ID and site user count) and the product name and version. The outcome, the escaped key and
 * the public key are then written as attributes of a hidden parameters element. The tool part
 * writes a textarea named from its UniqueID, and ApplyChanges reads that same form field back,
 * storing the key on the web part before validating it.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SemanticSearch;

namespace SemanticSearch.QueryFacets
{
    [ToolboxItemAttribute(false)]
    public class QueryFacets : WebPart
    {
        /// <summary>
        /// Holds the result of the latest check. Render sets evaluation, ok or nok, while
        /// ApplyChanges sets evaluation, paid or invalid, and Render emits the value as the
        /// Licensetype attribute.
        /// </summary>
        public string licenseType = "";

        public const string PRODUCTNAME = "Semantic Search Webparts";
        public const string VERSIONNAME = "2.1.4";
        public const string BUILDNUMBER = "1";
        /// <summary>
        /// Passed to ValidateLicense as the verification key, and also emitted, percent-encoded, in
        /// the Publickey attribute of the page markup.
        /// </summary>
        public const string PUBLICKEY = "<DSAKeyValue><P>/daG3EsvJ1FM8iriulmqXa7fTfotPmb09fsTCtlz7HIJ2hLAKeZ2E6JioMU6XKE9kYnrWpWjv7uVd+LEUtEj0M2F2hy2BxemBMaZJKgWTeWHAOXxwwqSS0yzMacQNIz+lNPq07KsWgDLEpbFvegLnZGXe8IFoXdFLUtPpoFq1Qs=</P><Q>jUJ2CPvE2wkwfM7CXtSXrniRdq0=</Q><G>SrVbYiXJ8kBg8WM8v/qd5ULwsvSeW0CJbsTMZHtnASX5isGTzscbcKQDspao8RpwVGHpuoogeDQJ+dpyjfkfy403QRkcoB6/kitDxywT52owrCmr2bp4QbIfr+EfB+zBjeqYCVhY8wxwiLPeGB9JPvu4FxQ0kBBwr1C7Um0XV5E=</G><Y>+7aCxXdzyCDm3BkGOtzeGdhJuXzT++jKAzEfI5k2Eo41ChCtl9c/vm7GchFkJaZkc8oaFmlEypNTaPqb11zzkwBr1CFOVy+h/+HrjWl+nY0B7aYn2gbYpXRiX/DRw+VfI3v6V84CKFV3Mi8KVhI2QwXHuPXe09/Scsj3LK9pgV4=</Y><Seed>rhA2dJfNRdykoUa05grhR4ZhGKw=</Seed><PgenCounter>AhY=</PgenCounter></DSAKeyValue>";
        public const string DEFAULT_TERMSTORE = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Shared property that the constructor sets to DEFAULT_TERMSTORE; Browsable(false) keeps
        /// it out of the standard property grid.
        /// </summary>
        [Browsable(false)]
        [Category("Miscellaneous")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Termstore")]
        [Description("Termstore")]
        public string TermStore { get; set; }

        private string _licensekey;
        /// <summary>
        /// Shared and hidden from the standard grid, so it is edited only through
        /// QueryFacetsToolPart; an empty value means evaluation mode in both Render and
        /// ApplyChanges.
        /// </summary>
        [Category("Miscellaneous"),
        WebPartStorage(Storage.Shared),
        FriendlyName("Licensekey"),
        Browsable(false),
        Description("License Key")]
        public string Licensekey { get; set; }

        public QueryFacets()
        {
            this.Licensekey = "";
            this.TermStore = QueryFacets.DEFAULT_TERMSTORE;

            // Script and stylesheet registration runs in PreRender because it has to happen before
            // the page writes its output during Render.
            this.PreRender += new System.EventHandler(WebPart_ClientScript_PreRender);
        }

        /// <summary>
        /// Returns nothing on success and signals failure only by throwing. Render maps any
        /// exception to nok, and ApplyChanges splits exceptions into SecurityException and
        /// everything else.
        /// </summary>
        public void checkLicense(string user_key)
        {
            string siteGUID = SPContext.Current.Web.ID.ToString();
            int numberOfUsers = 0;
            SPWeb currentWeb = SPContext.Current.Web;
            numberOfUsers = currentWeb.SiteUsers.Count;

            // The current web's ID goes into SiteCollectionGUID and the count of all site users
            // into UserNumber, so adding users changes the terms that the key is validated
            // against.
            SemanticSearch.TreeRefiner.LicenseAuthorization.LicenseTerms terms = new SemanticSearch.TreeRefiner.LicenseAuthorization.LicenseTerms();
            terms.ProductName = PRODUCTNAME;
            terms.ProductVersion = VERSIONNAME;
            terms.SiteCollectionGUID = siteGUID;
            terms.UserNumber = numberOfUsers;
           

            SemanticSearch.TreeRefiner.License license = SemanticSearch.TreeRefiner.License.Load(user_key);
            SemanticSearch.TreeRefiner.LicenseAuthorization.ValidateLicense(license, PUBLICKEY, terms);
        }

        /// <summary>
        /// Reports the same web ID, user count, name and version that checkLicense validates, so a
        /// license request matches what is later checked, e.g. a list item reading your number of
        /// users: 12.
        /// </summary>
        public string getLicenseTermsForSharePointSite()
        {
            string siteGUID = SPContext.Current.Web.ID.ToString();
            int numberOfUsers = 0;
            SPWeb currentWeb = SPContext.Current.Web;
            numberOfUsers = currentWeb.SiteUsers.Count;
            string s = "<ul><li>your site GUID: " + siteGUID.ToString() + "</li><li>your number of users: " + numberOfUsers 
                + "</li><li>product name: " + QueryFacets.PRODUCTNAME + "</li><li>product version: "
                + QueryFacets.VERSIONNAME + "</li></ul>";
            return s;
        }

        protected override void CreateChildControls()
        {
        }


        protected override void Render(HtmlTextWriter output)
        {
            LiteralControl content = new LiteralControl();
            this.Controls.AddAt(0, content);

            // Validation runs on every render, so a stored key can move from ok to nok when the
            // user count changes, without anyone editing the web part.
            if (Licensekey == "")
            {
                this.licenseType = "evaluation";
            }
            else
            {
                    try
                    {
                        checkLicense(Licensekey); // this actually has to happen not only on rendering. The "hack" for evaluation license relies on a page reload though
                        this.licenseType = "ok";
                    }
                    catch (Exception)
                    {
                        this.licenseType = "nok";
                    }
            }

            string webpartId = this.ID;
            string renderValue = "";
            renderValue += string.Format(@"<div id=""queryfacets-container"" >");

            // The key and public key are percent-encoded so a quote or space cannot end the
            // attribute early, e.g. a quote becomes %22. Productversionbuild comes out as Semantic
            // Search Webparts 2.1.4B1.
            string configuration = string.Format(@"
                    WebpartID = ""{0}""
                    Licensekey = ""{1}""
                    Publickey = ""{2}"" 
                    Licensetype = ""{3}""
                    Productversionbuild = ""{4}"" ", webpartId, Uri.EscapeDataString(Licensekey), Uri.EscapeDataString(PUBLICKEY), this.licenseType, PRODUCTNAME + " " + VERSIONNAME + "B" + BUILDNUMBER);

            renderValue += string.Format(@"<div class=""queryfacets-parameters"" style=""display:none;"" {0}></div>", configuration);

            // Every panel inside the content wrapper starts with display:none except the throbber
            // at display:block, so only the loading image is visible at first.
            renderValue += string.Format(@"<div class=""queryfacets-content"">");
            renderValue += string.Format(@"<div class=""queryfacets-license"" style=""display:none;""><span class=""message""></span></div>"); // for license messages
            renderValue += string.Format(@"<div class=""queryfacets-error"" style=""display:none;""><span class=""header"">Error</span><span class=""message""></span></div>"); // default error message
            renderValue += string.Format(@"<div class=""queryfacets-norefiners"" style=""display:none;""><span class=""queryfacets-norefiners-label"">{0}</span></div>", "We don't have any refiners to show you."); // default no refiners message
            renderValue += string.Format(@"<div class=""queryfacets-throbber"" style=""display:block;""><img src=""/_layouts/15/SemanticSearch/Images/ajax-loader.gif""/></div>"); // default throbber during initialization

            renderValue += string.Format(@"<div class=""queryfacets-refiners-container"" style=""display:none;"">");
            // placeholder for refiner containers
            renderValue += string.Format(@"</div>");
            renderValue += string.Format(@"</div>");
            renderValue += string.Format(@"</div>");
            content.Text = renderValue;
            output.Write(renderValue);
        }

        private void WebPart_ClientScript_PreRender(object sender, EventArgs e)
        {
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("queryfacets_webpart"))
            {

                SemsLanguage.addLanguageConstants(this.Page);

                // The jQuery include is registered first, and the plugin and web part includes
                // follow between the setJQuery and unsetjQuery calls that share the key
                // jquery_queryfacets; keep this order when adding scripts.
                this.Page.ClientScript.RegisterClientScriptInclude("jquery211", "/_layouts/15/SemanticSearch/Scripts/jquery-2.1.1.min.js");

                ScriptTools.noConflict(this.Page);
                ScriptTools.setJQuery(this.Page, "jquery_queryfacets");

                this.Page.ClientScript.RegisterClientScriptInclude("jquery211.url", "/_layouts/15/SemanticSearch/Scripts/jquery.url-2.2.1.js");
                this.Page.ClientScript.RegisterClientScriptInclude("jquery211.json", "/_layouts/15/SemanticSearch/Scripts/jquery.json-2.4.min.js");
                this.Page.ClientScript.RegisterClientScriptInclude("termstorage", "/_layouts/15/SemanticSearch/Scripts/helper/termstore.js");
                this.Page.ClientScript.RegisterClientScriptInclude("browserstore", "/_layouts/15/SemanticSearch/Scripts/helper/browserstore.js");
                this.Page.ClientScript.RegisterClientScriptInclude("license_onpremise", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/license_onpremise.js");
                this.Page.ClientScript.RegisterClientScriptInclude("search", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/search.js");
                this.Page.ClientScript.RegisterClientScriptInclude("queryfacets_webpart", "/_layouts/15/SemanticSearch/Scripts/queryfacets/queryfacets_webpart.js");

                ScriptTools.unsetjQuery(this.Page, "jquery_queryfacets");
                
                // The stylesheet is registered with an absolute URL built from the current site
                // collection's URL.
                string siteUrl = SPContext.Current.Site.Url;
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Css/queryfacets_webpart.css");
            }
        }

        /// <summary>
        /// Keeps every base tool part and appends one QueryFacetsToolPart at the end, e.g. two base
        /// parts give an array of three with the custom part at index 2.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts = base.GetToolParts();
            ToolPart[] appendedParts = new ToolPart[toolparts.Length + 1];

            for (int i = 0; i < toolparts.Length; i++)
            {
                appendedParts[i] = toolparts[i];
            }

            appendedParts[toolparts.Length] = new QueryFacetsToolPart();

            return appendedParts;
        }
    }

    /// <summary>
    /// Tool pane section that edits only the license key of the selected QueryFacets web part.
    /// </summary>
    public class QueryFacetsToolPart : ToolPart
    {
        private string _termStore;
        private string _licensekey;

        /// <summary>
        /// The field names are derived from UniqueID at Init, so the textarea name written at
        /// render and the form key read in ApplyChanges match on postback.
        /// </summary>
        private void QueryFacetsToolPart_Init(object sender, EventArgs e)
        {
            this._termStore = this.UniqueID + "_termStore";
            this._licensekey = this.UniqueID + "_licensekey";
        }

        public QueryFacetsToolPart()
        {
            this.Title = "QueryFacets Webpart settings";

            this.Init += new System.EventHandler(QueryFacetsToolPart_Init);
        }

        public override void ApplyChanges()
        {
            // The cast is unchecked, so this tool part works only when the selected web part is a
            // QueryFacets.
            QueryFacets app = (QueryFacets)this.ParentToolPane.SelectedWebPart;

            // A missing form field counts as an empty key. The key is stored before validation, so
            // a rejected key still stays on the web part.
            app.Licensekey = (this.Page.Request.Form[this._licensekey] == null) ? "" : this.Page.Request.Form[this._licensekey];

            if (app.Licensekey == ""){
                app.licenseType = "evaluation";
                return;
            }

            try
            {
                app.checkLicense(app.Licensekey);
                app.licenseType = "paid";
            }
            catch (Exception ex)                
            {
                string err = "";

                // License issue
                if (ex is System.Security.SecurityException)
                {
                    err = "Your license key is invalid. Please contact info@licensing.example"
                        + " to verify your license key. Original Error: " + ex.Message;
                }
                // Structure or syntax issue
                else
                {
                    err = "You have entered a license key that contains (syntactical) errors. Please enter the complete key again.";
                }
                app.licenseType = "invalid";               
                // The licenseType is set to invalid first, then the message is raised as a
                // WebPartPageUserException.
                throw new WebPartPageUserException(err);   
            }
        }

        /// <summary>
        /// Nothing to read back here, because RenderToolPart fills the textarea from app.Licensekey
        /// on every render.
        /// </summary>
        public override void SyncChanges()
        {
        }

        public override void CancelChanges()
        {
        }

        protected override void RenderToolPart(System.Web.UI.HtmlTextWriter output)
        {
            QueryFacets app = (QueryFacets)this.ParentToolPane.SelectedWebPart;
            // The label is looked up in the SemanticSearchJSResources file in the current web's
            // language.
            string licensetext = SPUtility.GetLocalizedString("$Resources:sems_webpart_license_text", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            output.Write("<div class='queryfacets_configuration'>");

            output.Write("<span class='label'>" + licensetext + " </span><br />");
            // The name must stay equal to the form key read in ApplyChanges; the key is
            // HTML-encoded so any markup in it shows as text.
            output.Write("<textarea cols='30' rows='4' name='" + this._licensekey + "'"
                         + "  id='grasp_treerefiner_licensekey' style='width: 100%'>" + SPEncode.HtmlEncode(app.Licensekey) + "</textarea>");

            output.Write("</div>");
            output.Write("<div class='queryfacets_configuration'>");
            output.Write("<span>Information for your license request:<br>");
            // Written without encoding because it is the HTML list built by
            // getLicenseTermsForSharePointSite.
            output.Write(app.getLicenseTermsForSharePointSite());
            output.Write("</span>");
            output.Write("</div>");
        }
    }
}
