/*
 * Renders a search refinement web part as an HTML skeleton that client-side scripts turn into one
 * collapsible tree per configured refiner. The constructor sets default property values and hooks
 * PreRender, which registers the jQuery-based script includes and stylesheets. At render time,
 * RenderWebPart parses the base class's selected refinement controls JSON into a list of managed
 * property names and dictionaries keyed by those names. It optionally validates a license key,
 * which changes the templates that are sent to the page. It then writes every setting as
 * attributes of a hidden div, followed by one container per refiner. GetToolParts adds the custom
 * TreeRefinerToolPart to the editing pane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.Server.Search.WebControls;

using Microsoft.SharePoint.Taxonomy;


using Microsoft.Office.Server.Search.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.Office.Server.Search.Administration.Query;



namespace SemanticSearch.TreeRefiner
{
	[ToolboxItemAttribute(false)]
	public partial class TreeRefiner : RefinementScriptWebPart
    {
        /// <summary>
        /// Product name and version are the values put into the license terms by checkLicense and
        /// listed by getLicenseTermsForSharePointSite, so a license key has to match them.
        /// </summary>
        public const string PRODUCTNAME = "Semantic Search Webparts";
        public const string VERSIONNAME = "2.1.4";
        public const string BUILDNUMBER = "1";
        /// <summary>
        /// XML-form DSA public key, passed to LicenseAuthorization.ValidateLicense and also written
        /// URI-escaped into the hidden parameter div as Publickey.
        /// </summary>
        public const string PUBLICKEY = "<DSAKeyValue><P>/daG3EsvJ1FM8iriulmqXa7fTfotPmb09fsTCtlz7HIJ2hLAKeZ2E6JioMU6XKE9kYnrWpWjv7uVd+LEUtEj0M2F2hy2BxemBMaZJKgWTeWHAOXxwwqSS0yzMacQNIz+lNPq07KsWgDLEpbFvegLnZGXe8IFoXdFLUtPpoFq1Qs=</P><Q>jUJ2CPvE2wkwfM7CXtSXrniRdq0=</Q><G>SrVbYiXJ8kBg8WM8v/qd5ULwsvSeW0CJbsTMZHtnASX5isGTzscbcKQDspao8RpwVGHpuoogeDQJ+dpyjfkfy403QRkcoB6/kitDxywT52owrCmr2bp4QbIfr+EfB+zBjeqYCVhY8wxwiLPeGB9JPvu4FxQ0kBBwr1C7Um0XV5E=</G><Y>+7aCxXdzyCDm3BkGOtzeGdhJuXzT++jKAzEfI5k2Eo41ChCtl9c/vm7GchFkJaZkc8oaFmlEypNTaPqb11zzkwBr1CFOVy+h/+HrjWl+nY0B7aYn2gbYpXRiX/DRw+VfI3v6V84CKFV3Mi8KVhI2QwXHuPXe09/Scsj3LK9pgV4=</Y><Seed>rhA2dJfNRdykoUa05grhR4ZhGKw=</Seed><PgenCounter>AhY=</PgenCounter></DSAKeyValue>";
        public const int DEFAULT_MAX_HEIGHT = 500;
        public const int DEFAULT_MAX_WIDTH = 500;
        /// <summary>
        /// The default query text is the bare placeholder; when the license check passes,
        /// RenderWebPart replaces exactly this text with "{Searchboxquery}".
        /// </summary>
        public const string DEFAULT_QUERYTEXT = "{searchboxquery}";
        /// <summary>
        /// Default node title template; only the "{label}" placeholder is rewritten (to "{Label}")
        /// after a successful license check, the hit-count placeholders are sent unchanged.
        /// </summary>
        public const string DEFAULT_TEMPLATE = "{label} ({directhits}+{subhits}={totalhits})";
        public const string DEFAULT_TREEID = "treerefiner-id-";        
        public const string DEFAULT_FILTER = "(filter=1000/0/*)";
        public const string DEFAULT_TERMSTORE = "00000000-0000-0000-0000-000000000000";
        public const string DEFAULT_TERMGROUP = "00000000-0000-0000-0000-000000000000";
        public const string DEFAULT_TERMSET = "";
        public const string DEFAULT_RESULTSOURCE = "00000000-0000-0000-0000-000000000000";
        public const bool DEFAULT_EXPANDTREE = true;
        public const bool DEFAULT_STATICTREE = false;
        public const bool DEFAULT_SHOWFILTER = true;

        /// <summary>
        /// Kept as a string because StorageOption is a string property; it is sent HTML-encoded
        /// like the other text settings.
        /// </summary>
        public const string DEFAULT_STORAGEOPTION = "1";
        
        public const bool DEFAULT_TROUBLESHOOTING = true;

        public const Boolean DEFAULT_HEIGHTISFIXED = true;
        public const int DEFAULT_FIXEDHEIGHT = 200;
        public const Boolean DEFAULT_WIDTHISFIXED = true;
        public const int DEFAULT_FIXEDWIDTH = 200;

        public const bool DEFAULT_TRIMDUPLICATES = true;
        public const bool DEFAULT_ENABLEQUERYRULES = true;
        public const bool DEFAULT_HIDEAPPLYBUTTON = false;

        /// <summary>
        /// Default logical operator for combining several selected terms, sent as the Connective
        /// attribute.
        /// </summary>
        public const string DEFAULT_CONNECTIVE = "or";
        
        public const bool DEFAULT_EXPANDONMOUSEOVER = true;
        public const string SELECTION_MULTIVALUE = "MULTI";
        public const string SELECTION_SINGLEVALUE = "SINGLE";
        public const string SORTORDER_ASCENDING = "ASC";
        public const string SORTORDER_DESCENDING = "DESC";
        public const string SORTBY_NAME = "NAME";
        public const string SORTBY_COUNT = "COUNT";
        /// <summary>
        /// Default for MaxLevelExpand, sent as a plain integer attribute.
        /// </summary>
        public const int DEFAULT_MAXLEVELEXPAND = 2;
        /// <summary>
        /// Template and query text that are actually written to the page; RenderWebPart resets both
        /// from NodeTitleTemplate and QueryText on every render, in their rewritten form only when
        /// the license check passes.
        /// </summary>
        public string NodeTitleTemplate4HTML;
        public string QueryText4HTML;        
        private string _licensekey;   

        /// <summary>
        /// Per-refiner settings parsed from SelectedRefinementControlsJson; the list fixes the
        /// order in which tree containers are rendered, and the dictionaries are keyed by the same
        /// managed property names, so the render loop needs an entry in each dictionary for every
        /// name in the list.
        /// </summary>
        public List<string> refinerPropertyNames;
        public Dictionary<string, string> refinerDisplayNames;
        public Dictionary<string, string> refinerSelectionTypes;
        public Dictionary<string, string> refinerSortBys;
        public Dictionary<string, string> refinerSortOrders;     
        public Dictionary<string, int> refinerMaxNumberRefinementOptions;

        /// <summary>
        /// Stored with shared storage and hidden from the standard property grid by
        /// Browsable(false); every property from here on reaches the page through the hidden
        /// parameter div, either directly or through the 4HTML fields.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("ExpandTree")]
        [Description("Expand Tree"), Category("Miscellaneous"), Browsable(false)]
        public bool ExpandTree { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("StaticTree")]
        [Description("Static Tree"), Category("Miscellaneous"), Browsable(false)]
        public bool StaticTree { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("StorageOption")]
        [Description("Storage Option"), Category("Miscellaneous"), Browsable(false)]
        public string StorageOption { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("MaxLevelExpand")]
        [Description("Max Level Expand"), Category("Miscellaneous"), Browsable(false)]
        public int MaxLevelExpand { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("TroubleshootingInfo")]
        [Description("TroubleshootingInfo"), Category("Miscellaneous"), Browsable(false)]
        public bool TroubleshootingInfo { get; set; }

        /// <summary>
        /// Stored under the friendly name "Filter" but written as the ShowFilter attribute; the
        /// filter markup for each tree is rendered whatever this value is.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Filter")]
        [Description("Filter"), Category("Miscellaneous"), Browsable(false)]
        public bool showFilter { get; set; }

        /// <summary>
        /// Never written as is: RenderWebPart copies it to NodeTitleTemplate4HTML, which is then
        /// URI-escaped.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("NodeTitleTemplate")]
        [Description("Node title template"), Category("Miscellaneous"), Browsable(false)]
        public string NodeTitleTemplate { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("TreeIdPrefix")]
        [Description("Tree Id Prefix"), Category("Miscellaneous"), Browsable(false)]
        public string TreeIdPrefix { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("FixedHeight")]
        [Description("Fixed height"), Category("Miscellaneous"), Browsable(false)]
        public int FixedHeight { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("FixedWidth")]
        [Description("Fixed width"), Category("Miscellaneous"), Browsable(false)]
        public int FixedWidth { get; set; }

        /// <summary>
        /// The fixed and maximum sizes are always sent together with both flags, so which size
        /// applies is not decided on the server.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("HeightIsFixed")]
        [Description("Fixed height"), Category("Miscellaneous"), Browsable(false)]
        public bool HeightIsFixed { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("WidthIsFixed")]
        [Description("Fixed width"), Category("Miscellaneous"), Browsable(false)]
        public bool WidthIsFixed { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("MaximumWidth")]
        [Description("Maximum width"), Category("Miscellaneous"), Browsable(false)]
        public int MaximumWidth { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("MaximumHeight")]
        [Description("Maximum height"), Category("Miscellaneous"), Browsable(false)]
        public int MaximumHeight { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Expand on mouse over")]
        [Description("Expand on mouse over"), Category("Miscellaneous"), Browsable(false)]
        public bool ExpandOnMouseOver { get; set; }

        /// <summary>
        /// Like NodeTitleTemplate, this reaches the page only through QueryText4HTML and is
        /// URI-escaped, e.g. "{searchboxquery}" is sent as "%7Bsearchboxquery%7D".
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Query text")]
        [Description("Query text"), Category("Miscellaneous"), Browsable(false)]
        public string QueryText { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Trimduplicates")]
        [Description("Trim duplicates"), Category("Miscellaneous"), Browsable(false)]
        public bool TrimDuplicates { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Enablequeryrules")]
        [Description("Enable query rules"), Category("Miscellaneous"), Browsable(false)]
        public bool EnableQueryRules { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Hideapplybutton")]
        [Description("Hide the apply button"), Category("Miscellaneous"), Browsable(false)]
        public bool HideApplyButton { get; set; }


        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Connective")]
        [Description("Logical operator for multiple terms"), Category("Miscellaneous"), Browsable(false)]
        public string Connective { get; set; }

        /// <summary>
        /// Term store, group and result source default to the all-zero GUID text, and the term set
        /// defaults to empty; all four are sent HTML-encoded.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Termstore")]
        [Description("Termstore"), Category("Miscellaneous"), Browsable(false)]
        public string TermStore { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("GroupName")]
        [Description("Group name"), Category("Miscellaneous"), Browsable(false)]
        public string TermGroup { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Termset")]
        [Description("Termset"), Category("Miscellaneous"), Browsable(false)]
        public string TermSet { get; set; }

        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("ResultSource")]
        [Description("Result source"), Category("Miscellaneous"), Browsable(false)]
        public string ResultSource { get; set; }

        /// <summary>
        /// An empty key skips validation in RenderWebPart; any other value is validated on every
        /// render and is also sent to the page URI-escaped.
        /// </summary>
        [WebPartStorage(Storage.Shared)]
        [FriendlyNameAttribute("Licensekey")]
        [Description("License Key"), Category("Miscellaneous"), Browsable(false)]
        public string Licensekey { get; set; }

        /// <summary>
        /// Defaults are applied here, so they are the values a new instance starts with before any
        /// stored property values are set on it.
        /// </summary>
        public TreeRefiner()
        {
            
            this.setDefaultValues();
            // Script and stylesheet registration is deferred to PreRender, so it takes place after
            // the control has been added to a page.
            this.PreRender += new EventHandler(this.WebPart_ClientScript_PreRender);

            
        }
        /// <summary>
        /// Builds license terms from the current request's web and validates the given key against
        /// them with PUBLICKEY; RenderWebPart treats any exception from this method as a failed
        /// check. It needs SPContext.Current, so it only works inside a SharePoint request.
        /// </summary>
        public void checkLicense(string user_key)
        {

            // The value is taken from SPContext.Current.Web.ID, the current web's ID, and not from
            // SPContext.Current.Site.
            string siteCollectionGUID = SPContext.Current.Web.ID.ToString();

            int userNumber = 0;
            // The user count that goes into the terms is the number of SiteUsers on the current
            // web, so adding users changes the terms that the key is checked against.
            userNumber = SPContext.Current.Web.SiteUsers.Count;
         
            LicenseAuthorization.LicenseTerms terms = new LicenseAuthorization.LicenseTerms();
            terms.ProductName = TreeRefiner.PRODUCTNAME;
            terms.ProductVersion = TreeRefiner.VERSIONNAME;
            terms.SiteCollectionGUID = siteCollectionGUID;
            terms.UserNumber = userNumber;

            // Parses the user-supplied key string into a License object before validation.
            License license = License.Load(user_key);

            // Compares the loaded license against the public key and the terms assembled above.
            LicenseAuthorization.ValidateLicense(license, TreeRefiner.PUBLICKEY, terms);


            
        }
        /// <summary>
        /// Returns an HTML list of the same four values that checkLicense puts into the license
        /// terms, so a user can see what a key must be issued for.
        /// </summary>
        public string getLicenseTermsForSharePointSite()
        {
            string siteCollectionGUID;
            int userNumber;
            SPWeb  web;
            siteCollectionGUID = SPContext.Current.Web.ID.ToString();

            userNumber = 0;
            web = SPContext.Current.Web;   
            userNumber = SPContext.Current.Web.SiteUsers.Count;


            // The GUID, count and constants are concatenated without encoding; with the default
            // constants the result reads, for example, "<ul><li>your site GUID: …</li><li>your
            // number of users: 12</li>…</ul>".
            string text = "<ul><li>your site GUID: " + siteCollectionGUID + "</li><li>your number of users: " + userNumber + "</li><li>product name: " + PRODUCTNAME + "</li><li>product version: " + VERSIONNAME + "</li></ul>";

            return text;

        }



        /// <summary>
        /// Left empty; all markup is produced as one string in RenderWebPart.
        /// </summary>
        protected override void CreateChildControls()
        {
        }
        /// <summary>
        /// Assigns every persisted property its DEFAULT_ constant and creates empty refiner
        /// collections, so no field is null before the first render.
        /// </summary>
        private void setDefaultValues()
        {
            this.ExpandTree = DEFAULT_EXPANDTREE;
            this.StaticTree = DEFAULT_STATICTREE;
            this.TroubleshootingInfo = DEFAULT_TROUBLESHOOTING;
            this.showFilter = DEFAULT_SHOWFILTER;

            this.StorageOption = DEFAULT_STORAGEOPTION;


            this.NodeTitleTemplate = DEFAULT_TEMPLATE;
            // The 4HTML copies start out as the defaults, so they hold a value even before
            // RenderWebPart sets them.
            NodeTitleTemplate4HTML = DEFAULT_TEMPLATE;
            this.TreeIdPrefix = DEFAULT_TREEID;


            this.FixedHeight = DEFAULT_FIXEDHEIGHT;
            this.FixedWidth = DEFAULT_FIXEDWIDTH;

            this.HeightIsFixed = DEFAULT_HEIGHTISFIXED;
            this.WidthIsFixed = DEFAULT_WIDTHISFIXED;

            this.MaximumWidth = DEFAULT_MAX_WIDTH;
            this.MaximumHeight = DEFAULT_MAX_HEIGHT;
            this.QueryText = DEFAULT_QUERYTEXT;
            QueryText4HTML = DEFAULT_QUERYTEXT;

            // Empty string rather than null, because RenderWebPart tests for an empty key with ==
            // "" and passes the key to Uri.EscapeDataString.
            Licensekey = "";
            this.MaxLevelExpand = DEFAULT_MAXLEVELEXPAND;

            this.TrimDuplicates = DEFAULT_TRIMDUPLICATES;
            this.EnableQueryRules = DEFAULT_ENABLEQUERYRULES;
            this.HideApplyButton = DEFAULT_HIDEAPPLYBUTTON;

            this.Connective = DEFAULT_CONNECTIVE;

            this.ExpandOnMouseOver = DEFAULT_EXPANDONMOUSEOVER;

            this.TermStore = DEFAULT_TERMSTORE;
            this.TermGroup = DEFAULT_TERMGROUP;
            this.TermSet = DEFAULT_TERMSET;
            this.ResultSource = DEFAULT_RESULTSOURCE;

            // These collections are replaced with new ones at the start of every RenderWebPart, so
            // the ones created here only matter until the first render.
            refinerPropertyNames = new List<string>();
            refinerDisplayNames = new Dictionary<string, string>();
            refinerSelectionTypes = new Dictionary<string, string>();
            refinerSortBys = new Dictionary<string, string>();
            refinerSortOrders = new Dictionary<string, string>();

            refinerMaxNumberRefinementOptions = new Dictionary<string, int>();
        }

        /// <summary>
        /// Registers the client scripts and stylesheets that the rendered skeleton depends on;
        /// everything inside the guard runs in one pass.
        /// </summary>
        void WebPart_ClientScript_PreRender(object sender, EventArgs e)
        {
            // The whole block is skipped when a client script block keyed "treerefiner_restapi" is
            // already registered on the page; that key is also the one used below for the main
            // tree script include.
            if (!Page.ClientScript.IsClientScriptBlockRegistered("treerefiner_restapi")) {

                // Register language script.
                SemsLanguage.addLanguageConstants(this.Page);
                
                // jQuery is registered first because the includes that follow are jQuery plugins
                // or scripts built on it, and the includes are registered in that order.
                Page.ClientScript.RegisterClientScriptInclude("jquery211", "/_layouts/15/SemanticSearch/Scripts/jquery-2.1.1.min.js");
                // These ScriptTools calls and the matching unsetjQuery call below bracket the
                // jQuery-dependent includes; keep any new include that needs this jQuery between
                // them.
                ScriptTools.noConflict(this.Page);
                ScriptTools.setJQuery(Page, "jquery_treerefiner");
                Page.ClientScript.RegisterClientScriptInclude("jquery211.url", "/_layouts/15/SemanticSearch/Scripts/jquery.url-2.2.1.js");
                Page.ClientScript.RegisterClientScriptInclude("jquery211.json", "/_layouts/15/SemanticSearch/Scripts/jquery.json-2.4.min.js");
                Page.ClientScript.RegisterClientScriptInclude("jqueryui1121", "/_layouts/15/SemanticSearch/Scripts/jquery-ui-1.12.1.js");
                // Tree library bundle with its dependencies; it has to come after jQuery and
                // jQuery UI.
                Page.ClientScript.RegisterClientScriptInclude("fancy223core", "/_layouts/15/SemanticSearch/Scripts/fancytree/dist/jquery.fancytree-all-deps.js");

                // Client-side license script, registered before the search and tree scripts that
                // follow it.
                Page.ClientScript.RegisterClientScriptInclude("license_onpremise", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/license_onpremise.js");
                Page.ClientScript.RegisterClientScriptInclude("termstorage", "/_layouts/15/SemanticSearch/Scripts/helper/termstore.js");
                Page.ClientScript.RegisterClientScriptInclude("browserstore", "/_layouts/15/SemanticSearch/Scripts/helper/browserstore.js");
                Page.ClientScript.RegisterClientScriptInclude("search", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/search.js");
                Page.ClientScript.RegisterClientScriptInclude("treerefinerwebpart", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/treerefinerwebpart.js");
                // Main tree script; its key is the one tested by the guard above.
                Page.ClientScript.RegisterClientScriptInclude("treerefiner_restapi", "/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/treerefiner_restapi.js");
                Page.ClientScript.RegisterClientScriptInclude("collapsible_element", "/_layouts/15/SemanticSearch/Scripts/helper/collapsible_element.js");

                // Closes the bracket opened by setJQuery with the same key "jquery_treerefiner".
                ScriptTools.unsetjQuery(Page, "jquery_treerefiner");


                // Stylesheets are registered with the site URL as prefix, whereas the script
                // includes use server-relative paths.
                string siteUrl = SPContext.Current.Site.Url;

                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Css/jquery.qtip.min.css");
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Scripts/fancytree/dist/skin-common.less");
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Scripts/fancytree/dist/skin-win8/ui.fancytree.css");
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Css/jquery-ui-1.12.1.css");
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Css/jquery-ui-1.12.1.structure.css");
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Css/jquery-ui-1.12.1.theme.css");
                CssRegistration.Register(siteUrl + "/_layouts/15/SemanticSearch/Css/treerefiner_restapi.css");
            }
        }



        /// <summary>
        /// Appends one TreeRefinerToolPart to whatever tool parts the base class returns; e.g.
        /// three base parts give an array of four with the custom part at index 3.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts = base.GetToolParts();
            // The new array is one element longer than the base array, so there is exactly one
            // free slot at the end.
            ToolPart[] customparts = new ToolPart[toolparts.Length + 1];

            for (int i = 0; i < toolparts.Length; i++)
            {
                customparts[i] = toolparts[i];
            }

            // Index toolparts.Length is the last slot, so the custom part always comes after all
            // the base parts.
            customparts[toolparts.Length] = new TreeRefinerToolPart();
            return customparts;
        }

        /// <summary>
        /// Builds the whole web part as one HTML string: it parses the refiners, settles the
        /// templates according to the license key, writes the parameter div, then one container per
        /// refiner, and outputs the result.
        /// </summary>
        protected override void RenderWebPart(HtmlTextWriter output)
        {

            // A LiteralControl is inserted at the front of Controls and later given the same HTML
            // that is written to output.
            LiteralControl control = new LiteralControl();
            this.Controls.AddAt(0, control);

            // Fresh collections on every render, so refiners parsed in an earlier render never
            // carry over.
            refinerPropertyNames = new List<string>();
            refinerDisplayNames = new Dictionary<string, string>();
            refinerSelectionTypes = new Dictionary<string, string>();
            refinerSortBys = new Dictionary<string, string>();
            refinerSortOrders = new Dictionary<string, string>();
            refinerMaxNumberRefinementOptions = new Dictionary<string, int>();
            try
            {
                // Fills the list and dictionaries from the base class's selected refinement
                // controls JSON through the ref parameters.
                parseRefinerControlsAsJSON(
                    base.SelectedRefinementControlsJson
                    , ref refinerPropertyNames
                    , ref refinerDisplayNames
                    , ref refinerSelectionTypes
                    , ref refinerSortBys
                    , ref refinerSortOrders
                    , ref refinerMaxNumberRefinementOptions);
            }
            catch (Exception)
            {
                // On any parse failure all six collections are emptied together, so the loop below
                // renders no tree containers instead of a partly parsed set.
                refinerDisplayNames.Clear();
                refinerPropertyNames.Clear();
                refinerSelectionTypes.Clear();
                refinerSortBys.Clear();
                refinerSortOrders.Clear();
                refinerMaxNumberRefinementOptions.Clear();
            }


            /* check licensing restriction */

            if (Licensekey == "")
            {                
                // No key: the templates are sent exactly as configured.
                QueryText4HTML = QueryText;
                NodeTitleTemplate4HTML = NodeTitleTemplate;
            }
            else
            {
                try
                {
                    // Validation runs first, so the rewrites below happen only when checkLicense
                    // returns without an exception.
                    this.checkLicense(Licensekey);
                    // Only the exact lower-case "{label}" is capitalised; e.g. "{label}
                    // ({directhits})" becomes "{Label} ({directhits})".
                    NodeTitleTemplate4HTML = NodeTitleTemplate.Replace("{label}", "{Label}");
                    // Only the full default placeholder is replaced; query text that does not
                    // contain "{searchboxquery}" is sent unchanged.
                    QueryText4HTML = QueryText.Replace(DEFAULT_QUERYTEXT, "{Searchboxquery}");

                }
                catch (Exception)
                {
                    // Any exception from the license check falls back to the unmodified templates,
                    // the same as having no key.
                    QueryText4HTML = QueryText;
                    NodeTitleTemplate4HTML = NodeTitleTemplate;
                }

            }
            // The control ID ties the outer container id and the WebpartID parameter to this
            // instance, e.g. "treerefiner-container-for-g_1".
            string webpartId = this.ID;

            string html = "";
            // Opens the outer container; it is closed by the last of the three closing divs after
            // the loop.
            html += string.Format("<div class=\"treerefiner-container\" id=\"treerefiner-container-for-{0}\">", SPHttpUtility.HtmlEncode(webpartId));

            // Parameters are written as attributes of a hidden div.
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
                    QueryText = ""{9}""
                    
                    TrimDuplicates = ""{10}""
                    EnableQueryRules = ""{11}""
                    TermStore = ""{12}""
                    TermGroup = ""{13}""
                    TermSet = ""{14}""
                    ResultSource = ""{15}""
                    WebpartID = ""{16}""
                    StaticTree = ""{17}""
                    StorageOption = ""{18}"" 
                    ExpandOnMouseOver = ""{19}""
                    MaxLevelExpand = ""{20}""
                    TroubleshootingInfo = ""{21}""
                    Licensekey = ""{22}""
                    Publickey = ""{23}"" 
                    Productversionbuild = ""{24}"" 
                    ShowFilter = ""{25}""
                    HideApplyButton = ""{26}"" 
                    Connective = ""{27}"" "
                            

                    , this.ExpandTree
                    , Uri.EscapeDataString(NodeTitleTemplate4HTML)
                    , SPHttpUtility.HtmlEncode(this.TreeIdPrefix)

                    , this.FixedHeight
                    , this.FixedWidth

                    , this.HeightIsFixed
                    , this.WidthIsFixed

                    , this.MaximumWidth
                    , this.MaximumHeight

                    , Uri.EscapeDataString(QueryText4HTML)

                    , this.TrimDuplicates
                    , this.EnableQueryRules
                    , SPHttpUtility.HtmlEncode(this.TermStore)
                    , SPHttpUtility.HtmlEncode(this.TermGroup)
                    , SPHttpUtility.HtmlEncode(this.TermSet)
                    , SPHttpUtility.HtmlEncode(this.ResultSource)
                    , SPHttpUtility.HtmlEncode(webpartId)
                    , this.StaticTree
                    , SPHttpUtility.HtmlEncode(this.StorageOption)
                    , this.ExpandOnMouseOver
                    , this.MaxLevelExpand
                    , this.TroubleshootingInfo
                    , Uri.EscapeDataString(Licensekey)
                    , Uri.EscapeDataString(TreeRefiner.PUBLICKEY)
                    , "Semantic Search Webparts 2.1.4B1"
                    , this.showFilter
                    , this.HideApplyButton
                    , SPHttpUtility.HtmlEncode(this.Connective)
                    );

            // The hidden div has no content and carries every setting as attributes; booleans are
            // formatted as "True" or "False" and integers as plain numbers. The
            // Productversionbuild value is a literal that is not built from VERSIONNAME and
            // BUILDNUMBER.
            html += string.Format("<div class=\"treerefiner-parameters\" style=\"display:none;\" {0}></div>", parameters);

            // No refiners to show, the default
            html += string.Format("<div class=\"treerefiner-norefiners\" style=\"display:none;\"><span class=\"treerefiner-norefiners-label\">We don't have any refiners to show you.</span></div>");

            // Main content div
            html += string.Format("<div class=\"treerefiner-content\">");

            // <div class="treerefiner-license"><span class="message"></span></div>
            html += string.Format("<div class=\"treerefiner-license\" style=\"display:none;\"><span class=\"message\"></span></div>");

            // <div class="treerefiner-error"><span class="header">Error</span><span class="message"></span></div>
            html += string.Format("<div class=\"treerefiner-error\" style=\"display:none;\"><span class=\"header\">Error</span><span class=\"message\"></span></div>");

            // Within the content div only the throbber starts out visible; the license, error and
            // trees sections are rendered hidden.
            html += string.Format("<div class=\"treerefiner-throbber\" style=\"display:block;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/></div>");

            // <div class="treerefiner-trees-container">
            html += string.Format("<div class=\"treerefiner-trees-container\" style=\"display:none;\">");

            // Per-refiner markup is gathered here and appended to html after the loop.
            string treesContent = "";


            // Loop over refiners.
            foreach (string name in refinerPropertyNames)
            {
                // Display name lookup; an empty display name falls back to the managed property
                // name.
                string refiner_displayname = this.refinerDisplayNames[name];
                if (refiner_displayname == "")
                {
                    refiner_displayname = name;
                }
                // Direct indexing throws KeyNotFoundException if any dictionary lacks the name;
                // that exception is not caught here.
                string refiner_selectiontype = refinerSelectionTypes[name];
                string refiner_sortby = refinerSortBys[name];
                string refiner_sortorder = refinerSortOrders[name];
                int refiner_maxnumberrefinementoption = refinerMaxNumberRefinementOptions[name];


                // Each tree container's id embeds the HTML-encoded managed property name, e.g.
                // "treerefiner-tree-container-for-RefinableString00".
                treesContent += string.Format("<div class=\"treerefiner-tree-container\" id=\"treerefiner-tree-container-for-{0}\" style=\"display:block;\">", SPHttpUtility.HtmlEncode(name));
                // Per-refiner settings go on their own empty div, just as the web part settings go
                // on the hidden parameter div; the option count is written as a plain integer.
                treesContent += string.Format(@"<div class=""treerefiner-tree-container-parameters""
                                                                    ManagedProperty = ""{0}""
                                                                    SelectionType = ""{1}""
                                                                    SortBy = ""{2}""
                                                                    SortOrder = ""{3}""
                                                                    MaxNumberRefinementOption = ""{4}"">
                                                                    </div>", SPHttpUtility.HtmlEncode(name), SPHttpUtility.HtmlEncode(refiner_selectiontype), SPHttpUtility.HtmlEncode(refiner_sortby), SPHttpUtility.HtmlEncode(refiner_sortorder), refiner_maxnumberrefinementoption);

                // Header that shows the display name, with up and down arrow elements that start
                // out hidden; the refinername attribute repeats the managed property name.
                treesContent += string.Format("<div class=\"treerefiner-tree-container-displayname ms-ref-refiner\" refinername=\"{0}\"><a href=\"javascript:;\" class=\"treerefiner-tree-container-displayname-link ms-ref-refinername\"><div class=\"treerefiner-tree-container-displayname-link-label ms-displayInlineBlock\">{1}</div><div class=\"ms-ref-uparrow\" style=\"display:none;\"></div><div class=\"ms-ref-downarrow\" style=\"display:none;\"></div></a></div>", SPHttpUtility.HtmlEncode(name), SPHttpUtility.HtmlEncode(refiner_displayname));
                // The collapsible part starts out hidden, and within it the throbber is visible
                // while the content is hidden.
                treesContent += string.Format("<div class=\"treerefiner-tree-container-collapsible\" style=\"display:none;\">");
                treesContent += string.Format("<div class=\"treerefiner-tree-container-throbber\" style=\"display:block;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/></div>");
                treesContent += string.Format("<div class=\"treerefiner-tree-container-content\" style=\"display:none;\">");
                // The filter block is rendered for every refiner with display:block; showFilter
                // reaches the page only as a parameter.
                treesContent += string.Format("<div class=\"treerefiner-tree-container-content-filter\" style=\"display:block;\">");
                treesContent += string.Format("<p>" +
                                            "<label class=\"treerefiner-tree-container-content-filter-Label\">Filter:</label>");
                treesContent += string.Format("<input name=\"treesearch\" class=\"treerefiner-tree-container-content-filter-input\" placeholder=\"Filter...\" autocomplete=\"off\">");
                // The filter input, its submit button, the match counter and the filter throbber
                // sit in one paragraph; the counter and throbber start out hidden.
                treesContent += string.Format("<input type=\"button\" class=\"treerefiner-tree-container-content-filter-submit\" value=\"Submit\">");
                treesContent += string.Format("<span class=\"treerefiner-tree-container-content-filter-matches\" style=\"display:none;\"></span>");
                treesContent += string.Format("<span class=\"treerefiner-tree-container-content-filter-throbber\" style=\"display:none;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/></span>");


                treesContent += string.Format("</p>");
                treesContent += string.Format("</div>"); // treerefiner-tree-container-content-filter


                // "All" link block, rendered hidden.
                treesContent += string.Format("<div class=\"treerefiner-tree-container-content-all\" style=\"display:none;\">");
                treesContent += string.Format("<a href=\"javascript:;\" class=\"treerefiner-tree-container-content-all-link\" title=\"Refine by all.\">All</a>");
                treesContent += string.Format("</div>");

                // Empty div that holds the tree itself; no nodes are rendered on the server.
                treesContent += string.Format("<div class=\"treerefiner-tree-container-content-tree\">");
                treesContent += string.Format("</div>");


                // Apply and Clear links start out hidden, and the Apply link has its own hidden
                // wrapper; HideApplyButton reaches the page only as a parameter.
                treesContent += string.Format("<div class=\"treerefiner-tree-container-content-applyclear\" style=\"display:none;\">");
                treesContent += string.Format("<span class=\"treerefiner-tree-container-content-applyclear-applylink\" style=\"display:none;\"><a href=\"javascript:;\" class=\"treerefiner-tree-container-content-applyclear-applytext\"  title=\"Apply\">Apply</a>&nbsp;|&nbsp;</span>");
                treesContent += string.Format("<a href=\"javascript:;\" class=\"treerefiner-tree-container-content-applyclear-clearlink\" title=\"Clear\">Clear</a>");

                treesContent += string.Format("</div>");

                // These three closing divs end content, collapsible and tree container in that
                // order, matching the opening order above.
                treesContent += string.Format("</div>"); // content

                treesContent += string.Format("</div>"); // collapsible

                treesContent += string.Format("</div>"); // treerefiner-tree-container



            } // END loop through refiners.
            // Build html post loop.
            html += treesContent;

            // </div> (trees-container)
            html += string.Format("</div>");

            // </div> (content)
            html += string.Format("</div>");

            // </div> (container)
            html += string.Format("</div>");


            // The literal control gets the same markup that is written directly to output on the
            // next line.
            control.Text = html;

            // The markup is written straight to the writer, so it appears where this web part
            // renders.
            output.Write(html);

        }



    }


}
