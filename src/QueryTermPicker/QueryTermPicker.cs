/*
 * Renders a SharePoint web part that writes the HTML shell of a term picker tree and leaves
 * filling it to client scripts. The constructor sets each stored setting to a default and hooks
 * PreRender. In PreRender, the jQuery, fancytree and helper scripts and the style sheets are
 * registered behind a check of the page's script blocks. At render time any license key is checked
 * through checkLicense, and the outcome picks the casing of two placeholder templates. The
 * settings, those templates and the escaped keys are written as attributes of a hidden div in
 * front of the empty tree markup, and GetToolParts appends a custom tool part.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.Server.Search.WebControls;
using System.Xml.XPath;
using SemanticSearch;
using SemanticSearch.TreeRefiner;
using System.Web;
using Microsoft.SharePoint.Taxonomy;

namespace SemanticSearchWebparts.QueryTermPicker
{
    /// <summary>
    /// ToolboxItem(false) keeps this web part out of the designer toolbox.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class QueryTermPicker : DisplayScriptWebPart
    {
        /// <summary>
        /// Both template fields are set again on each RenderWebPart call from the license outcome
        /// and written into the QueryText and NodeTitleTemplate attributes; before the first render
        /// they hold null.
        /// </summary>
        public string QueryText4HTML;
        public string NodeTitleTemplate4HTML;

        /// <summary>
        /// The product name and version feed both the license terms in checkLicense and the
        /// Productversionbuild attribute, which joins them as name, a space, the version, "B" and
        /// BUILDNUMBER.
        /// </summary>
        public const string PRODUCTNAME = "Semantic Search Webparts";
        public const string VERSIONNAME = "2.1.4";
        public const string BUILDNUMBER = "1";
        /// <summary>
        /// Verification key in XML form, passed to LicenseAuthorization.ValidateLicense and also
        /// sent, percent-escaped, as the Publickey attribute.
        /// </summary>
        public const string PUBLICKEY = "<DSAKeyValue><P>/daG3EsvJ1FM8iriulmqXa7fTfotPmb09fsTCtlz7HIJ2hLAKeZ2E6JioMU6XKE9kYnrWpWjv7uVd+LEUtEj0M2F2hy2BxemBMaZJKgWTeWHAOXxwwqSS0yzMacQNIz+lNPq07KsWgDLEpbFvegLnZGXe8IFoXdFLUtPpoFq1Qs=</P><Q>jUJ2CPvE2wkwfM7CXtSXrniRdq0=</Q><G>SrVbYiXJ8kBg8WM8v/qd5ULwsvSeW0CJbsTMZHtnASX5isGTzscbcKQDspao8RpwVGHpuoogeDQJ+dpyjfkfy403QRkcoB6/kitDxywT52owrCmr2bp4QbIfr+EfB+zBjeqYCVhY8wxwiLPeGB9JPvu4FxQ0kBBwr1C7Um0XV5E=</G><Y>+7aCxXdzyCDm3BkGOtzeGdhJuXzT++jKAzEfI5k2Eo41ChCtl9c/vm7GchFkJaZkc8oaFmlEypNTaPqb11zzkwBr1CFOVy+h/+HrjWl+nY0B7aYn2gbYpXRiX/DRw+VfI3v6V84CKFV3Mi8KVhI2QwXHuPXe09/Scsj3LK9pgV4=</Y><Seed>rhA2dJfNRdykoUa05grhR4ZhGKw=</Seed><PgenCounter>AhY=</PgenCounter></DSAKeyValue>";

        /// <summary>
        /// setDefaultValues copies these defaults into the properties; DEFAULT_TREENAME becomes the
        /// heading text of the single tree container.
        /// </summary>
        public const string DEFAULT_TREENAME = "Select a term";
        public const int DEFAULT_MAX_HEIGHT = 500;
        public const int DEFAULT_MAX_WIDTH = 500;
        public const string DEFAULT_TREEID = "treerefiner-id-";
        public const string DEFAULT_TERMSTORE = "00000000-0000-0000-0000-000000000000";
        public const string DEFAULT_TERMGROUP = "00000000-0000-0000-0000-000000000000";
        public const string DEFAULT_TERMSET = "";
        public const bool DEFAULT_EXPANDTREE = true;
        public const bool DEFAULT_STATICTREE = false;
        public const bool DEFAULT_SHOWFILTER = true;
        public const string DEFAULT_STORAGEOPTION = "1";
        public const bool DEFAULT_TROUBLESHOOTING = true;
        /// <summary>
        /// The choices for MaxNumberRefinementValues are kept as strings so that "all" can sit
        /// beside the counts; setDefaultValues takes index 0, "all".
        /// </summary>
        public static readonly string[] MaxNumberRefinementValuesArray = {
            "all",
            "20",
            "15",
            "10",
            "5"
        };
        public const int DEFAULT_MAXNUMBEROFREFINEMENTVALUES = 10;
        public const bool DEFAULT_HEIGHTISFIXED = true;
        public const int DEFAULT_FIXEDHEIGHT = 200;
        public const bool DEFAULT_WIDTHISFIXED = true;
        public const int DEFAULT_FIXEDWIDTH = 200;
        public const bool DEFAULT_TRIMDUPLICATES = true;
        public const bool DEFAULT_ENABLEQUERYRULES = true;
        public const bool DEFAULT_EXPANDONMOUSEOVER = true;
        public const int DEFAULT_MAXLEVELEXPAND = 2;


        private string _licensekey;

        /// <summary>
        /// Like the properties below, this one is hidden from the default property grid by
        /// Browsable(false) and stored once for all users by WebPartStorage(Storage.Shared); most
        /// of these values reach the browser only through the parameter attributes built in
        /// RenderWebPart.
        /// </summary>
        [Browsable(false), Category("Miscellaneous"), Description("Expand Tree"), FriendlyNameAttribute("ExpandTree"), WebPartStorage(Storage.Shared)]
        public bool ExpandTree
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Static Tree"), FriendlyNameAttribute("StaticTree"), WebPartStorage(Storage.Shared)]
        public bool StaticTree
        {
            get;
            set;
        }

        /// <summary>
        /// StorageOption is a string that defaults to "1" and is passed on unchanged as the
        /// StorageOption attribute.
        /// </summary>
        [Browsable(false), Category("Miscellaneous"), Description("Storage Option"), FriendlyNameAttribute("StorageOption"), WebPartStorage(Storage.Shared)]

        public string StorageOption
        {
            get;
            set;
        }

        /// <summary>
        /// Holds one of the strings from MaxNumberRefinementValuesArray and is written unchanged
        /// into the attribute of the same name.
        /// </summary>
        [Browsable(false), Category("Miscellaneous"), Description("Max Number Refinement Values"), FriendlyNameAttribute("maxNumberRefinementValues"), WebPartStorage(Storage.Shared)]
        public string MaxNumberRefinementValues
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("multiselect"), FriendlyNameAttribute("multiselect"), WebPartStorage(Storage.Shared)]
        public bool Multiselect
        {
            get;
            set;
        }

        /// <summary>
        /// The property name is lowercase, but it is written out as the ShowFilter attribute.
        /// </summary>
        [Browsable(false), Category("Miscellaneous"), Description("Filter"), FriendlyNameAttribute("Filter"), WebPartStorage(Storage.Shared)]

        public bool showFilter
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Max Level Expand"), FriendlyNameAttribute("MaxLevelExpand"), WebPartStorage(Storage.Shared)]
        public int MaxLevelExpand
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("TroubleshootingInfo"), FriendlyNameAttribute("TroubleshootingInfo"), WebPartStorage(Storage.Shared)]
        public bool TroubleshootingInfo
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Tree Name"), FriendlyNameAttribute("TreeName"), WebPartStorage(Storage.Shared)]
        public string TreeName
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Fixed height"), FriendlyNameAttribute("FixedHeight"), WebPartStorage(Storage.Shared)]
        public int FixedHeight
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Fixed width"), FriendlyNameAttribute("FixedWidth"), WebPartStorage(Storage.Shared)]
        public int FixedWidth
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Fixed height"), FriendlyNameAttribute("HeightIsFixed"), WebPartStorage(Storage.Shared)]
        public bool HeightIsFixed
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Fixed width"), FriendlyNameAttribute("WidthIsFixed"), WebPartStorage(Storage.Shared)]
        public bool WidthIsFixed
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Maximum width"), FriendlyNameAttribute("MaximumWidth"), WebPartStorage(Storage.Shared)]
        public int MaximumWidth
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Maximum height"), FriendlyNameAttribute("MaximumHeight"), WebPartStorage(Storage.Shared)]
        public int MaximumHeight
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Expand on mouse over"), FriendlyNameAttribute("Expand on mouse over"), WebPartStorage(Storage.Shared)]
        public bool ExpandOnMouseOver
        {
            get;
            set;
        }

        /// <summary>
        /// TermStore and TermGroup default to GUID-formatted strings and TermSet to an empty
        /// string; all three are written unchanged into attributes.
        /// </summary>
        [Browsable(false), Category("Miscellaneous"), Description("Termstore"), FriendlyNameAttribute("Termstore"), WebPartStorage(Storage.Shared)]
        public string TermStore
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Group name"), FriendlyNameAttribute("GroupName"), WebPartStorage(Storage.Shared)]
        public string TermGroup
        {
            get;
            set;
        }

        [Browsable(false), Category("Miscellaneous"), Description("Termset"), FriendlyNameAttribute("Termset"), WebPartStorage(Storage.Shared)]
        public string TermSet
        {
            get;
            set;
        }

        /// <summary>
        /// If this is the empty string, RenderWebPart skips checkLicense altogether; any other
        /// value is validated on each render and also sent to the browser percent-escaped.
        /// </summary>
        [Browsable(false), Category("Miscellaneous"), Description("License Key"), FriendlyNameAttribute("Licensekey"), WebPartStorage(Storage.Shared)]
        public string Licensekey
        {
            get;
            set;
        }



        /*********************************************************************************************************************/
        /*********************************************************************************************************************/

        public QueryTermPicker()
        {
            // Defaults are assigned first, so a value the framework later applies from storage
            // replaces them, and a setting that was never saved keeps its default.
            setDefaultValues();
            // Registration is done in PreRender, ahead of rendering, because script includes
            // registered with ClientScriptManager during render come too late to be emitted.
            this.PreRender += new EventHandler(WebPart_ClientScript_PreRender);
        }

        /// <summary>
        /// Builds license terms from the current web's ID, its site user count and the product
        /// constants, loads a License from the user key, and passes both to ValidateLicense
        /// together with PUBLICKEY. It returns nothing, and RenderWebPart treats any exception
        /// raised here as a failed license.
        /// </summary>
        public void checkLicense(string user_key)
        {
            // The ID comes from the current web; getLicenseTermsForSharePointSite reads the same
            // value, so the terms it shows match the ones checked here.
            string siteCollectionGUID = SPContext.Current.Web.ID.ToString();
            int intUserCount = 0;
            SPWeb web = SPContext.Current.Web;
            // The count is read at call time, so the terms passed to validation change as users
            // are added to the site.
            intUserCount = web.SiteUsers.Count;
            LicenseAuthorization.LicenseTerms tmp_LicensTerms = new LicenseAuthorization.LicenseTerms();
            tmp_LicensTerms.ProductName = PRODUCTNAME;
            tmp_LicensTerms.ProductVersion = VERSIONNAME;
            tmp_LicensTerms.SiteCollectionGUID = siteCollectionGUID;
            tmp_LicensTerms.UserNumber = intUserCount;
            SemanticSearch.TreeRefiner.License tmp_License = SemanticSearch.TreeRefiner.License.Load(user_key);
            LicenseAuthorization.ValidateLicense(tmp_License, PUBLICKEY, tmp_LicensTerms);
        }
        /// <summary>
        /// Returns an HTML list of the same web ID, user count, product name and version that
        /// checkLicense puts into the license terms; the values are concatenated as they are.
        /// </summary>
        public string getLicenseTermsForSharePointSite()
        {
            string siteCollectionGUID = SPContext.Current.Web.ID.ToString();
            int intUserCount = 0;

            SPWeb web = SPContext.Current.Web;
            intUserCount = web.SiteUsers.Count;
            return "<ul><li>your site GUID: " + siteCollectionGUID + "</li><li>your number of users: " + intUserCount + "</li><li>product name: " + PRODUCTNAME + "</li><li>product version: " + VERSIONNAME + "</li></ul>";
        }


        /// <summary>
        /// The override is left empty and does not call the base, so no child controls are built
        /// here; all markup comes from RenderWebPart.
        /// </summary>
        protected override void CreateChildControls()
        {
        }

        /// <summary>
        /// Called only from the constructor, this assigns all twenty stored properties. Licensekey
        /// starts empty, which keeps rendering on the unlicensed branch until a key is saved.
        /// </summary>
        private void setDefaultValues()
        {
            ExpandTree = DEFAULT_EXPANDTREE;
            StaticTree = DEFAULT_STATICTREE;
            TroubleshootingInfo = DEFAULT_TROUBLESHOOTING;
            StorageOption = DEFAULT_STORAGEOPTION;
            TreeName = DEFAULT_TREENAME;
            showFilter = DEFAULT_SHOWFILTER;
            FixedHeight = DEFAULT_FIXEDHEIGHT;
            FixedWidth = DEFAULT_FIXEDWIDTH;
            HeightIsFixed = DEFAULT_HEIGHTISFIXED;
            WidthIsFixed = DEFAULT_WIDTHISFIXED;
            MaximumWidth = DEFAULT_MAX_WIDTH;
            MaximumHeight = DEFAULT_MAX_HEIGHT;
            Licensekey = "";
            MaxLevelExpand = DEFAULT_MAXLEVELEXPAND;
            ExpandOnMouseOver = DEFAULT_EXPANDONMOUSEOVER;
            TermStore = DEFAULT_TERMSTORE;
            TermGroup = DEFAULT_TERMGROUP;
            TermSet = DEFAULT_TERMSET;
            Multiselect = false;
            MaxNumberRefinementValues = MaxNumberRefinementValuesArray[0];
        }



        /// <summary>
        /// Registers, in order, the language constants, the script includes and the style sheets
        /// that the markup from RenderWebPart is styled by.
        /// </summary>
        private void WebPart_ClientScript_PreRender(Object sender, EventArgs e)
        {


            // Everything below runs only when IsClientScriptBlockRegistered finds no block under
            // the querytermpicker_controller key, which is also the key of one of the includes
            // registered below.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("querytermpicker_controller"))
            {
                // The language constants are added before any of the script includes.
                SemsLanguage.addLanguageConstants(this.Page);

                // scripts we need
                this.Page.ClientScript.RegisterClientScriptInclude("jquery211", "/_layouts/15/SemanticSearch/Scripts/jquery-2.1.1.min.js");
                // noConflict and setJQuery follow the jQuery include directly, and unsetjQuery
                // follows the last include. Because ClientScriptManager emits includes in
                // registration order, moving an include out of that span, or ahead of jQuery,
                // changes what is loaded around it.
                ScriptTools.noConflict(this.Page);
                ScriptTools.setJQuery(this.Page, "jquery_querytermpicker");

                // The url, json, UI and fancytree plugins come after jQuery because each attaches
                // itself to the jQuery object, which must already be loaded.
                this.Page.ClientScript.RegisterClientScriptInclude("jquery211.url", "/_layouts/15/SemanticSearch/Scripts/jquery.url-2.2.1.js");
                this.Page.ClientScript.RegisterClientScriptInclude("jquery211.json", "/_layouts/15/SemanticSearch/Scripts/jquery.json-2.4.min.js");
                this.Page.ClientScript.RegisterClientScriptInclude("jqueryui1121", "/_layouts/15/SemanticSearch/Scripts/jquery-ui-1.12.1.js");
                this.Page.ClientScript.RegisterClientScriptInclude("fancy223core", "/_layouts/15/SemanticSearch/Scripts/fancytree/dist/jquery.fancytree-all.js");
                // The license, term store, browser store and search scripts are registered before
                // the term picker scripts that follow them.
                this.Page.ClientScript.RegisterClientScriptInclude("license_onpremise", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/license_onpremise.js");
                this.Page.ClientScript.RegisterClientScriptInclude("termstorage", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/termstore.js");
                this.Page.ClientScript.RegisterClientScriptInclude("browserstore", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/browserstore.js");
                this.Page.ClientScript.RegisterClientScriptInclude("search", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/search.js");


                // termpickerwebpart is registered ahead of querytermpicker_controller, whose key
                // is the one the guard above tests.
                this.Page.ClientScript.RegisterClientScriptInclude("termpickerwebpart", "/_layouts/15/SemanticSearch/Scripts/query_term_picker/termpickerwebpart.js");
                this.Page.ClientScript.RegisterClientScriptInclude("querytermpicker_controller", "/_layouts/15/SemanticSearch/Scripts/query_term_picker/querytermpicker_controller.js");

                this.Page.ClientScript.RegisterClientScriptInclude("collapsible_element", "/_layouts/15/SemanticSearch/Scripts/helper/collapsible_element.js");

                ScriptTools.unsetjQuery(this.Page, "jquery_querytermpicker");


                // Style sheets are registered with the site collection URL as a prefix, while the
                // scripts use server-relative paths; one of the registered files is the fancytree
                // .less source.
                string currsite = SPContext.Current.Site.Url;
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Css/jquery.qtip.min.css");
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Scripts/fancytree/dist/skin-common.less");
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Scripts/fancytree/dist/skin-win8/ui.fancytree.css");
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Css/jquery-ui-1.12.1.css");
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Css/jquery-ui-1.12.1.structure.css");
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Css/jquery-ui-1.12.1.theme.css");
                CssRegistration.Register(currsite + "/_layouts/15/SemanticSearch/Css/treerefiner_restapi.css");
            }
        }

        /// <summary>
        /// Copies the base tool parts into an array one slot longer and puts a new
        /// QueryTermPickerToolPart in the last slot; for example, two base parts give an array of
        /// three with the custom part at index 2.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts = base.GetToolParts();
            ToolPart[] customparts = new ToolPart[toolparts.Length + 1];

            for (int i = 0; i < toolparts.Length; i++)
            {
                customparts[i] = toolparts[i];
            }

            //Add a ToolPart to set the display properties of the webpart
            customparts[toolparts.Length] = new QueryTermPickerToolPart();
            return customparts;
        }

        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // The finished string goes to two places: the Text of this LiteralControl, which is
            // inserted at position 0 of Controls, and a direct write to output.
            LiteralControl lc = new LiteralControl();
            this.Controls.AddAt(0, lc);

            // There are three outcomes: an empty key gives the lowercase placeholders, a key that
            // passes checkLicense gives the capitalized ones, and a key that throws gives the
            // lowercase ones. Only the exact empty string takes the first branch.
            if (Licensekey == "")
            {
                QueryText4HTML = "{searchboxquery}";
                NodeTitleTemplate4HTML = "{label}";
            }
            else
            {
                try
                {
                    checkLicense(Licensekey);
                    // The capitalized forms are set only when checkLicense returns without
                    // throwing.
                    NodeTitleTemplate4HTML = "{Label}";
                    QueryText4HTML = "{Searchboxquery}";
                }
                catch (Exception)
                {
                    // An exception of any type ends here, with the same values as an empty key,
                    // and the exception itself is discarded.
                    QueryText4HTML = "{searchboxquery}";
                    NodeTitleTemplate4HTML = "{label}";
                }
            }

            // this.ID produces the outer container's id (termpicker-container-for- followed by the
            // ID) and is also written as the WebpartID attribute.
            string userWebPartID = this.ID;

            string html = "";
            html += string.Format("<div class=\"termpicker-container\" id=\"termpicker-container-for-{0}\">", userWebPartID);


            // Each setting becomes a name="value" attribute, with booleans formatted as True or
            // False and integers in decimal; with defaults, for example, ExpandTree="True",
            // FixedHeight="200" and MaxNumberRefinementValues="all". Index 2, TreeIdPrefix, is
            // always empty. The license key and PUBLICKEY are percent-escaped, so the quotes and
            // angle brackets of the XML key cannot end the attribute.
            string parameters = string.Format(@"
                    ExpandTree = ""{0}""
                    NodeTitleTemplate = ""{1}""
                    TreeIdPrefix = ""{2}""
                    FixedHeight = ""{3}""
                    FixedWidth = ""{4}""
                    HeightIsFixed = ""{5}""
                    WidthIsFixed = ""{6}""
                    MaximumWidth = ""{7}""
                    MaximumHeight = ""{8}""
                    TermStore = ""{9}""
                    TermGroup = ""{10}""
                    TermSet = ""{11}""
                    WebpartID = ""{12}""
                    StorageOption = ""{13}"" 
                    ExpandOnMouseOver = ""{14}""
                    MaxLevelExpand = ""{15}""
                    TroubleshootingInfo = ""{16}""
                    Licensekey = ""{17}""
                    Publickey = ""{18}"" 
                    Productversionbuild = ""{19}"" 
                    ShowFilter = ""{20}""
                    Multiselect = ""{21}""
                    MaxNumberRefinementValues = ""{22}"" 
                    QueryText = ""{23}"" ",
                ExpandTree,
                NodeTitleTemplate4HTML,
                "",
                FixedHeight,
                FixedWidth,
                HeightIsFixed,
                WidthIsFixed,
                MaximumWidth,
                MaximumHeight,
                TermStore,
                TermGroup,
                TermSet,
                this.ID,
                StorageOption,
                ExpandOnMouseOver,
                MaxLevelExpand,
                TroubleshootingInfo,
                Uri.EscapeDataString(Licensekey),
                Uri.EscapeDataString(PUBLICKEY),
                PRODUCTNAME + " " + VERSIONNAME + "B" + BUILDNUMBER,
                showFilter,
                Multiselect,
                MaxNumberRefinementValues,
                QueryText4HTML
                );

            // The parameters div is hidden and carries the settings only in its attributes.
            html += string.Format("<div class=\"termpicker-parameters\" style=\"display:none;\" {0}></div>", parameters);
            // The no-terms message starts hidden.
            html += string.Format("<div class=\"termpicker-noterms\" style=\"display:none;\"><span class=\"termpicker-noterms-label\">We don't have any terms to show you.</span></div>");

            // In the content area, the license and error messages start hidden and the page-level
            // throbber is shown, while the trees container below stays hidden.
            html += string.Format("<div class=\"termpicker-content\">");
            html += string.Format("<div class=\"termpicker-license\" style=\"display:none;\"><span class=\"message\"></span></div>");
            html += string.Format("<div class=\"termpicker-error\" style=\"display:none;\"><span class=\"header\">Error</span><span class=\"message\"></span></div>");

            html += string.Format("<div class=\"termpicker-throbber\" style=\"display:block;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/></div>");

            html += string.Format("<div class=\"termpicker-trees-container\" style=\"display:none;\">");


            // treeid is empty, so the tree container id ends in termpicker-tree-container-for-
            // with nothing after it, and refinername is empty as well.
            string treeid = "";

            // TreeName is written as the label text of the tree heading.
            string displayname = TreeName;

            html += string.Format("<div class=\"termpicker-tree-container\" id=\"termpicker-tree-container-for-{0}\" style=\"display:block;\">", treeid);
            // The heading link reuses the ms-ref-refiner classes, and both its up and down arrows
            // start hidden.
            html += string.Format("<div class=\"termpicker-tree-container-displayname ms-ref-refiner\" refinername=\"{0}\"><a href=\"javascript:;\" class=\"termpicker-tree-container-displayname-link ms-ref-refinername\"><div class=\"termpicker-tree-container-displayname-link-label ms-displayInlineBlock\">{1}</div><div class=\"ms-ref-uparrow\" style=\"display:none;\"></div><div class=\"ms-ref-downarrow\" style=\"display:none;\"></div></a></div>", treeid, displayname);
            // The collapsible part starts hidden; inside it the tree throbber is shown while the
            // tree content stays hidden.
            html += string.Format("<div class=\"termpicker-tree-container-collapsible\" style=\"display:none;\">");
            html += string.Format("<div class=\"termpicker-tree-container-throbber\" style=\"display:block;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/></div>");
            html += string.Format("<div class=\"termpicker-tree-container-content\" style=\"display:none;\">");

            // The filter row holds a text input named treesearch, a Submit button, and a match
            // count and throbber that both start hidden.
            html += string.Format("<div class=\"termpicker-tree-container-content-filter\" style=\"display:block;\">");
            html += string.Format("<p><label class=\"termpicker-tree-container-content-filter-Label\">Filter:</label>");
            html += string.Format("<input name=\"treesearch\" class=\"termpicker-tree-container-content-filter-input\" placeholder=\"Filter...\" autocomplete=\"off\">");
            html += string.Format("<input type = \"Button\" class=\"termpicker-tree-container-content-filter-submit\" Value = \"Submit\">");
            html += string.Format("<span class=\"termpicker-tree-container-content-filter-matches\" style=\"display:none;\"></span>");
            html += string.Format("<span class=\"termpicker-tree-container-content-filter-throbber\" style=\"display:none;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/></span>");
            html += string.Format("</p>");
            html += string.Format("</div>");

            // The All link starts hidden.
            html += string.Format("<div class=\"termpicker-tree-container-content-all\" style=\"display:none;\">");
            html += string.Format("<a href=\"javascript:;\" class=\"termpicker-tree-container-content-all-link\" title=\"Refine by all.\">All</a>");
            html += string.Format("</div>");

            // The tree div is left empty; nothing on the server fills it.
            html += string.Format("<div class=\"termpicker-tree-container-content-tree\">");
            html += string.Format("</div>");

            // The Apply and Clear links start hidden.
            html += string.Format("<div class=\"termpicker-tree-container-content-applyclear\" style=\"display:none;\">");
            html += string.Format("<a href=\"javascript:;\" class=\"termpicker-tree-container-content-applyclear-applylink\" title=\"Apply\">Apply</a>&nbsp;|&nbsp;");
            html += string.Format("<a href=\"javascript:;\" class=\"termpicker-tree-container-content-applyclear-clearlink\" title=\"Clear\">Clear</a>");
            html += string.Format("</div>");


            // The closing tags unwind in reverse order: tree content, collapsible part, tree
            // container, trees container, content area and outer container, which are the six divs
            // still open at this point.
            html += string.Format("</div>");
            html += string.Format("</div>");

            html += string.Format("</div>");

            html += string.Format("</div>");
            html += string.Format("</div>");
            html += string.Format("</div>");

            // Text is set after the control was already inserted into Controls, and the same
            // string is then written to output.
            lc.Text = html;
            output.Write(html);


        }
    }
}
