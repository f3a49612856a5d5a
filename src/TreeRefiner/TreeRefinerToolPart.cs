/*
 * Builds the settings panel for the TreeRefiner web part and saves its values back. RenderToolPart
 * writes plain HTML form controls, and each control's name comes from the matching field that the
 * Init handler derives from this tool part's UniqueID. ApplyChanges reads the posted form under
 * those same names, checks the values and writes them onto the selected TreeRefiner. The term
 * store, group, term set and result source lists post back when changed. On each render they use
 * the posted choice over the saved one, so each child list narrows to the parent just chosen. The
 * license key decides which placeholder casing the HTML variants of the query text and title
 * template get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using System.Security;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Administration.Query;

namespace SemanticSearch.TreeRefiner
{
    /// <summary>
    /// Tool part shown in the web part's tool pane. It keeps no setting values of its own: each
    /// render reads the selected TreeRefiner, and each apply writes to it.
    /// </summary>
    public class TreeRefinerToolPart : ToolPart
    {
        /// <summary>
        /// These fields hold the names of the posted form fields, not setting values. They stay
        /// null until TreeRefinerToolPart_Init runs, so rendering and ApplyChanges both depend on
        /// Init having run first.
        /// </summary>
        private string _termStore;
        private string _termGroup;
        private string _termSet;
        private string _expandTree;
        private string _staticTree;
        private string _troubleshootingInfo;
        private string _showFilter;
        private string _storageOption;

        private string _nodeTitleTemplate;
        private string _treeIdPrefix;

        private string _fixedHeight;
        private string _fixedWidth;

        private string _HeightIsFixed;
        private string _WidthIsFixed;

        private string _maximumHeight;
        private string _maximumWidth;
        
        private string _maxLevelExpand;
        private string _expandOnMouseOver;

        private string _queryText;

        private string _licensekey;

        private string _trimDuplicates;
        private string _enableQueryRules;
        private string _hideApplyButton;
        private string _connective;

        private string _filter;

        private string _resultSource;

        /// <summary>
        /// Only the pane title and the Init hook are set here. UniqueID depends on where the
        /// control sits in the page, so the field names are built later in Init.
        /// </summary>
        public TreeRefinerToolPart()
        {
            this.Title = "TreeRefiner Webpart settings";
            this.Init += new EventHandler(TreeRefinerToolPart_Init);
        }

        /// <summary>
        /// Each name is UniqueID plus a fixed suffix; for example, a UniqueID of "ctl00$tp" gives
        /// "ctl00$tp_termStore". The render methods use these strings as the HTML name attributes
        /// and ApplyChanges uses them as keys into Request.Form. Changing a suffix here changes
        /// both sides together, and the prefix keeps two tool parts on one page from sharing names.
        /// </summary>
        void TreeRefinerToolPart_Init(object sender, EventArgs e)
        {
            this._termStore = this.UniqueID + "_termStore";
            this._termGroup = this.UniqueID + "_group";
            this._termSet = this.UniqueID + "_termSet";
            this._expandTree = this.UniqueID + "_expandTree";
            this._staticTree = this.UniqueID + "_staticTree";
            this._troubleshootingInfo = this.UniqueID + "_troubleshootingInfo";
            this._showFilter = this.UniqueID + "_showFilter";
            this._storageOption = this.UniqueID + "_storageOption";

            this._nodeTitleTemplate = this.UniqueID + "_nodeTitleTemplate";
            this._treeIdPrefix = this.UniqueID + "_treeIdPrefix";

            this._fixedHeight = this.UniqueID + "_fixedHeight";
            this._fixedWidth = this.UniqueID + "_fixedWidth";

            this._HeightIsFixed = this.UniqueID + "_HeightIsFixed";
            this._WidthIsFixed = this.UniqueID + "_WidthIsFixed";

            this._expandOnMouseOver = this.UniqueID + "_expandOnMouseOver";
            this._maximumHeight = this.UniqueID + "_maximumHeight";
            this._maximumWidth = this.UniqueID + "_maximumWidth";

            this._maxLevelExpand = this.UniqueID + "_maxLevelExpand";
            this._queryText = this.UniqueID + "_queryText";

            this._licensekey = this.UniqueID + "_licensekey";

            this._trimDuplicates = this.UniqueID + "_trimDuplicates";
            this._enableQueryRules = this.UniqueID + "_enableQueryRules";
            this._hideApplyButton = this.UniqueID + "_hideApplyButton";
            this._connective = this.UniqueID + "_connective";
            this._filter = this.UniqueID + "_filter";

            this._resultSource = this.UniqueID + "_resultSource";
        }

        /// <summary>
        /// Copies the posted form values onto the selected web part, in order, and throws
        /// WebPartPageUserException to show a message in the tool pane on the first invalid value.
        /// Properties assigned before a throw have already been written to the web part object. For
        /// example, a missing term group still leaves TermStore updated.
        /// </summary>
        public override void ApplyChanges()
        {
            TreeRefiner webpart = (TreeRefiner)this.ParentToolPane.SelectedWebPart;
            int integer;

            webpart.TermStore = this.Page.Request.Form[this._termStore];
            webpart.TermGroup = this.Page.Request.Form[this._termGroup];
            webpart.TermSet = this.Page.Request.Form[this._termSet];

            // Guid.Empty as a string is the value of the placeholder option that
            // renderTermstoreSelection adds when nothing is chosen. Posting it therefore counts
            // the same as posting no selection.
            if (webpart.TermStore == null || webpart.TermStore.Equals(System.Guid.Empty.ToString()))
            {
                throw new WebPartPageUserException("You must select a termstore.");
            }

            if (webpart.TermGroup == null || webpart.TermGroup.Equals(System.Guid.Empty.ToString()))
            {
                throw new WebPartPageUserException("You must select a termgroup.");
            }

            if (webpart.TermSet == null || webpart.TermSet.Equals(System.Guid.Empty.ToString()))
            {
                throw new WebPartPageUserException("You must select a termset");
            }

            // When the field is absent from the post, a default template with {label} and the
            // three hit-count placeholders is used.
            webpart.NodeTitleTemplate = (this.Page.Request.Form[this._nodeTitleTemplate] == null) ? "{label} ({directhits}+{subhits}={totalhits})" : this.Page.Request.Form[this._nodeTitleTemplate];
            // Contains is case-sensitive, so a template such as "{Label} ({totalhits})" fails this
            // check.
            if (webpart.NodeTitleTemplate == null || !webpart.NodeTitleTemplate.Contains("{label}"))
            {
                // Before throwing, {Label} is rewritten to {label} on the web part. The next
                // render fills the textbox from webpart.NodeTitleTemplate, so the user sees the
                // lower-case form.
                webpart.NodeTitleTemplate = webpart.NodeTitleTemplate.Replace("{Label}", "{label}");
                throw new WebPartPageUserException("The Template for Titles must contain atleast this string: {label}");
            }
            // An absent field falls back to the default prefix; an empty posted string is kept as
            // it is.
            webpart.TreeIdPrefix = (this.Page.Request.Form[this._treeIdPrefix] == null) ? "treerefiner-id-" : this.Page.Request.Form[this._treeIdPrefix];

            // The query text must contain the exact lower-case {searchboxquery}. The same casing
            // rule and the same normalise-then-throw step apply here as for the title template
            // above.
            webpart.QueryText = (this.Page.Request.Form[this._queryText] == null) ? "{searchboxquery}" : this.Page.Request.Form[this._queryText];
            if (webpart.QueryText == null || !webpart.QueryText.Contains("{searchboxquery}"))
            {
                webpart.QueryText = webpart.QueryText.Replace("{Searchboxquery}", "{searchboxquery}");
                throw new WebPartPageUserException("The Query Text must contain atleast this string: {searchboxquery}");
            }

            // Only the Guid.Empty placeholder option or a null value is rejected here. Any other
            // posted string is stored as the result source.
            webpart.ResultSource = (this.Page.Request.Form[this._resultSource] == null) ? "" : this.Page.Request.Form[this._resultSource];
            if (webpart.ResultSource == null || webpart.ResultSource.Equals(System.Guid.Empty.ToString()))
            {
                throw new WebPartPageUserException("You must select a result source.");
            }

            // Browsers post a checkbox only when it is checked, and send the value "on". An absent
            // field therefore means false, and ToLower makes "ON" count as well.
            webpart.StaticTree = this.Page.Request.Form[this._staticTree] != null && this.Page.Request.Form[this._staticTree].ToLower().Equals("on");
            webpart.TroubleshootingInfo = this.Page.Request.Form[this._troubleshootingInfo] != null && this.Page.Request.Form[this._troubleshootingInfo].ToLower().Equals("on");
            webpart.showFilter = this.Page.Request.Form[this._showFilter] != null && this.Page.Request.Form[this._showFilter].ToLower().Equals("on");
            // When no storage option is posted, TreeRefiner.DEFAULT_STORAGEOPTION is used.
            webpart.StorageOption = (this.Page.Request.Form[this._storageOption] == null) ? TreeRefiner.DEFAULT_STORAGEOPTION : this.Page.Request.Form[this._storageOption];
            webpart.ExpandTree = this.Page.Request.Form[this._expandTree] != null && this.Page.Request.Form[this._expandTree].ToLower().Equals("on");
            webpart.TrimDuplicates = this.Page.Request.Form[this._trimDuplicates] != null && this.Page.Request.Form[this._trimDuplicates].ToLower().Equals("on");
            webpart.EnableQueryRules = this.Page.Request.Form[this._enableQueryRules] != null && this.Page.Request.Form[this._enableQueryRules].ToLower().Equals("on");
            webpart.HideApplyButton = this.Page.Request.Form[this._hideApplyButton] != null && this.Page.Request.Form[this._hideApplyButton].ToLower().Equals("on");
            // The connective select offers "or" and "and"; "or" is used when the field is absent.
            webpart.Connective = (this.Page.Request.Form[this._connective] == null) ? "or" : this.Page.Request.Form[this._connective];
            webpart.ExpandOnMouseOver = this.Page.Request.Form[this._expandOnMouseOver] != null && this.Page.Request.Form[this._expandOnMouseOver].ToLower().Equals("on");
            // TryParse fails on null or non-numeric input, and then DEFAULT_MAXLEVELEXPAND is
            // used. The rendered select only offers the values 1 to 9.
            webpart.MaxLevelExpand = (Int32.TryParse(this.Page.Request.Form[_maxLevelExpand], out integer)) ? integer : TreeRefiner.DEFAULT_MAXLEVELEXPAND;

            // Height and Width are the web part's own size strings. A "px" anywhere in them marks
            // that dimension as fixed: "250px" gives true and "50%" gives false.
            webpart.HeightIsFixed = webpart.Height.ToLower().Contains("px");
            webpart.WidthIsFixed = webpart.Width.ToLower().Contains("px");

            if (webpart.WidthIsFixed)
            {
                string width = webpart.Width;
                // The last two characters are cut off before parsing, so "250px" becomes "250" and
                // then 250. A value like "12.5px" fails to parse and gives DEFAULT_FIXEDWIDTH.
                // When the width is not fixed, FixedWidth is left unchanged.
                webpart.FixedWidth = (Int32.TryParse(width.Substring(0, width.Length - 2), out integer)) ? integer : TreeRefiner.DEFAULT_FIXEDWIDTH;
            }

            // Int32.Parse throws on null, empty, "200px" or out-of-range input, and the catch
            // turns that into a message for the user. Width is checked before height, so only the
            // first bad field is reported.
            try
            {
                webpart.MaximumWidth = Int32.Parse(this.Page.Request.Form[_maximumWidth]);
            }
            catch (Exception)
            {
                throw new WebPartPageUserException("You must enter a numeric value into the field Maximum Width (don't use \"px\").");
            }

            // Works the same way as the width block: "300px" gives FixedHeight 300, and a
            // non-fixed height leaves FixedHeight as it was.
            if (webpart.HeightIsFixed)
            {
                string height = webpart.Height;
                webpart.FixedHeight = (Int32.TryParse(height.Substring(0, height.Length - 2), out integer)) ? integer : TreeRefiner.DEFAULT_FIXEDHEIGHT;
            }

            try
            {
                webpart.MaximumHeight = Int32.Parse(this.Page.Request.Form[_maximumHeight]);
            }
            catch (Exception)
            {
                throw new WebPartPageUserException("You must enter a numeric value into the field Maximum Height (don't use \"px\").");
            }

            // An absent license field is stored as an empty string, which takes the no-license
            // branch below.
            webpart.Licensekey = (this.Page.Request.Form[_licensekey] == null) ? "" : this.Page.Request.Form[_licensekey];

            // Without a key, the HTML variants are plain copies, so they keep the lower-case
            // placeholders checked above.
            if (webpart.Licensekey == "")
            {
                webpart.QueryText4HTML = webpart.QueryText;
                webpart.NodeTitleTemplate4HTML = webpart.NodeTitleTemplate;
                return;
            }
            else
            {
                try
                {
                    // checkLicense signals failure by throwing. Only when it returns normally do
                    // the HTML variants get the capitalised placeholders; for example, "{label}
                    // ({totalhits})" becomes "{Label} ({totalhits})" and "{searchboxquery}"
                    // becomes "{Searchboxquery}".
                    webpart.checkLicense(webpart.Licensekey);

                    webpart.NodeTitleTemplate4HTML = webpart.NodeTitleTemplate.Replace("{label}", "{Label}");
                    webpart.QueryText4HTML = webpart.QueryText.Replace("{searchboxquery}", "{Searchboxquery}");
                }
                catch (Exception ex)
                {
                    string errormsg = "";
                    // A SecurityException is reported as a key that was read but not accepted. Any
                    // other exception type is reported as a malformed key.
                    if(ex is SecurityException)
                    {
                        errormsg = "Your license key is invalid. Please contact info@licensing.example to verify your license key. Original Error: " + ex.Message;
                    }else{
                        errormsg = "You have entered a license key that contains (syntactical) errors. Please enter the complete key again.";
                    }
                    // The HTML variants are reset to the plain values before throwing, so a
                    // rejected key never leaves capitalised placeholders from an earlier
                    // successful check.
                    webpart.QueryText4HTML = webpart.QueryText;
                    webpart.NodeTitleTemplate4HTML = webpart.NodeTitleTemplate;

                    throw new WebPartPageUserException(errormsg);
                }
            }
        }

        /// <summary>
        /// Left empty: the render methods read the web part's current properties directly each
        /// time, so there is nothing to sync.
        /// </summary>
        public override void SyncChanges()
        {

        }

        /// <summary>
        /// Left empty: this tool part holds no pending values of its own to discard.
        /// </summary>
        public override void CancelChanges()
        {

        }

        /// <summary>
        /// Writes one div per option. Each checkbox carries checked only when the matching web part
        /// flag is true, and each control's name is the field that ApplyChanges reads. Every label
        /// is looked up in the SemanticSearchJSResources resource file in the current web's
        /// language.
        /// </summary>
        private void renderAppearanceSettings(ref TreeRefiner webpart, ref HtmlTextWriter output)
        {
            string txtExpandTree = SPUtility.GetLocalizedString("$Resources:sems_webpart_expandtree", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtStaticTree = SPUtility.GetLocalizedString("$Resources:sems_webpart_staticTree", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtTroubleshootingInfo = SPUtility.GetLocalizedString("$Resources:sems_webpart_troubleshootingInfo", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtNodeTitleTemplate = SPUtility.GetLocalizedString("$Resources:sems_webpart_nodeTitleTemplate", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtTreeIdPrefix = SPUtility.GetLocalizedString("$Resources:sems_webpart_treeIdPrefix", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtMaximumWidth = SPUtility.GetLocalizedString("$Resources:sems_webpart_maximumWidth", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtMaximumHeight = SPUtility.GetLocalizedString("$Resources:sems_webpart_maximumHeight", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtExpandOnMouseOver = SPUtility.GetLocalizedString("$Resources:sems_webpart_expandOnMouseOver", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtMaxLevelExpand = SPUtility.GetLocalizedString("$Resources:sems_webpart_maxLevelExpand", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtShowFilter = SPUtility.GetLocalizedString("$Resources:sems_webpart_showFilter", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtHideApplyButton = SPUtility.GetLocalizedString("$Resources:sems_webpart_hideApplyButton", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtConnective = SPUtility.GetLocalizedString("$Resources:sems_webpart_connective", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            output.Write("<span class='label'>" + txtExpandTree + " </span>");
            // A browser treats any checked attribute as checked, so the empty string is what
            // leaves the box unchecked.
            string checkboxExpandTree = (webpart.ExpandTree) ? "checked=\"true\"" : "";
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._expandTree + "\" id='grasp_treeview_webpart_expandTree' " + checkboxExpandTree + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            output.Write("<span class='label'>" + txtStaticTree + " </span>");
            string checkboxStaticTree = (webpart.StaticTree) ? "checked=\"true\"" : "";
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._staticTree + "\" id='grasp_treeview_webpart_staticTree' " + checkboxStaticTree + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtMaxLevelExpand + "</span><br />");
            output.Write("<select name=\"" + this._maxLevelExpand + "\" id='grasp_treeview_webpart_maxlevelexpand' style=\"width: 100%\">");
            // Only the values 1 to 9 are offered. If MaxLevelExpand holds another value, no option
            // is marked and the browser shows 1, so the next apply stores 1.
            for (int i = 1; i <= 9; i++)
            {
                string selectedMaxlevelexpand = "";
                if (webpart.MaxLevelExpand == i)
                {
                    selectedMaxlevelexpand = "selected=\"true\"";
                }
                else
                {
                    selectedMaxlevelexpand = "";
                }
                output.Write("<option name=\"" + i + "\" value=\"" + i + "\" " + selectedMaxlevelexpand + ">" + i + "</option>");
            }
            output.Write("</select>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + 
                txtNodeTitleTemplate +
                " </span><br />");
            // The template is HTML-encoded so that quotes or angle brackets in it cannot end the
            // value attribute early.
            output.Write("<input type='text' name=\"" + this._nodeTitleTemplate + "\" id='grasp_treerefiner_nodetitletimeplate' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.NodeTitleTemplate.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" +
                txtTreeIdPrefix +
                " </span><br />");
            output.Write("<input type='text' name=\"" + this._treeIdPrefix + "\" id='grasp_treerefiner_treeidprefix' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.TreeIdPrefix.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            string checkboxExpandOnMouseOver = (webpart.ExpandOnMouseOver) ? "checked=\"true\"" : "";
            output.Write("<span class='label'>" + txtExpandOnMouseOver + " </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._expandOnMouseOver + "\" id='grasp_treeview_webpart_expandOnMouseOver' " + checkboxExpandOnMouseOver + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtMaximumWidth + " </span><br />");
            // The integer is written without a unit because ApplyChanges parses this field with
            // Int32.Parse, which rejects a "px" suffix.
            output.Write("<input type='text' name=\"" + this._maximumWidth + "\" id='grasp_treerefiner_maximumwidth' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.MaximumWidth.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtMaximumHeight + " </span><br />");
            output.Write("<input type='text' name=\"" + this._maximumHeight + "\" id='grasp_treerefiner_maximumheight' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.MaximumHeight.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            string checkboxShowFilter = (webpart.showFilter) ? "checked=\"true\"" : "";
            output.Write("<span class='label'>" + txtShowFilter + " </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._showFilter + "\" id='grasp_treeview_webpart_showFilter' " + checkboxShowFilter + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            string checkboxHideApplyButton = (webpart.HideApplyButton) ? "checked=\"true\"" : "";
            output.Write("<span class='label'>" + txtHideApplyButton + " </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._hideApplyButton + "\" id='grasp_treeview_webpart_hideApplyButton' " + checkboxHideApplyButton + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtConnective + "</span><br />");
            output.Write("<select name=\"" + this._connective + "\" id='grasp_treeview_webpart_connective' style=\"width: 100%\">");
            // Only "or" and "and" are offered. Any other stored connective leaves no option
            // marked, so the browser shows "or" and the next apply saves "or".
            output.Write("<option name=\"or\" value=\"or\" " +
                ((webpart.Connective == "or") ? "selected=\"true\" " : "") +
                ">or</option>");
            output.Write("<option name=\"and\" value=\"and\" " +
                ((webpart.Connective == "and") ? "selected=\"true\" " : "") +
                ">and</option>");
            output.Write("</select>");
            output.Write("</div>");

            string txtLicensekey = SPUtility.GetLocalizedString("$Resources:sems_webpart_license_text", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" +
                txtLicensekey + " </span><br />");
            // The key is HTML-encoded inside the textarea so that the posted text comes back
            // exactly as stored.
            output.Write("<textarea cols='30' rows='4' name='" + this._licensekey + "'  id='grasp_treerefiner_licensekey' style='width: 100%'>" + SPEncode.HtmlEncode(webpart.Licensekey) + "</textarea>");
            output.Write("</div>");
            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span>Information for your license request:<br>");
            // The string returned by the web part is written straight into the span without
            // encoding.
            output.Write(webpart.getLicenseTermsForSharePointSite());
            output.Write("</span>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            output.Write("<span class='label'>" + txtTroubleshootingInfo + " </span>");
            string checkboxTroubleshootingInfo = (webpart.TroubleshootingInfo) ? "checked=\"true\"" : "";
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._troubleshootingInfo + "\" id='grasp_treeview_webpart_troubleshootinginfo' " + checkboxTroubleshootingInfo + " />");
            output.Write("</td></tr></table></div>");
        }

        /// <summary>
        /// Renders the query text textarea and the query-rule and duplicate-trimming checkboxes.
        /// Their values are read back in ApplyChanges under the same field names.
        /// </summary>
        private void renderOtherSearchSettings(ref TreeRefiner webpart, ref HtmlTextWriter output)
        {
            string txtQueryText = SPUtility.GetLocalizedString("$Resources:sems_webpart_query_text", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtTrimDuplicates = SPUtility.GetLocalizedString("$Resources:sems_webpart_trimDuplicates", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtEnableQueryRules = SPUtility.GetLocalizedString("$Resources:sems_webpart_enableQueryRules", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtQueryText + " </span><br />");
            output.Write("<textarea cols='30' rows='5' name='" + this._queryText + "'  id='grasp_treerefiner_querytext' style='width: 100%'>" + SPEncode.HtmlEncode(webpart.QueryText) + "</textarea>");
            output.Write("</div>");
            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            string checkboxEnableQueryRules = (webpart.EnableQueryRules) ? "checked=\"true\"" : "";
            output.Write("<span class='label'>" + txtEnableQueryRules + " </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._enableQueryRules + "\" id='grasp_treeview_webpart_enablequeryrules' " + checkboxEnableQueryRules + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            string checkboxTrimDuplicates = (webpart.TrimDuplicates) ? "checked=\"true\"" : "";
            output.Write("<span class='label'>" + txtTrimDuplicates + " </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + this._trimDuplicates + "\" id='grasp_treeview_webpart_trimduplicates' " + checkboxTrimDuplicates + " />");
            output.Write("</td></tr></table></div>");
        }

        /// <summary>
        /// Renders three linked selects: term store, then group, then term set. For each level a
        /// posted value wins over the saved property, so after an onchange postback the new parent
        /// choice drives the child list before anything has been applied.
        /// </summary>
        private void renderTermstoreSelection(
            ref TreeRefiner webpart, ref HtmlTextWriter output)
        {
            //settings
            string txtTermSet = SPUtility.GetLocalizedString("$Resources:sems_webpart_termset", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtTermstore = SPUtility.GetLocalizedString("$Resources:sems_webpart_termstore", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtGroup = SPUtility.GetLocalizedString("$Resources:sems_webpart_group", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string txtAll = SPUtility.GetLocalizedString("$Resources:sems_webpart_all_setting", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtNoTermstoreSelected = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtNoGroupSelected = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice_group", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtNoSetSelected = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice_set", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string txtNoTermset = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            //set values
            string termstoreValue = webpart.TermStore;
            if (Page.Request.Form[_termStore] != null)
            {
                termstoreValue = Page.Request.Form[_termStore];
            }

            string groupValue = webpart.TermGroup;
            if (Page.Request.Form[_termGroup] != null)
            {
                groupValue = Page.Request.Form[_termGroup];
            }

            string termsetValue = webpart.TermSet;
            if (Page.Request.Form[_termSet] != null)
            {
                termsetValue = Page.Request.Form[_termSet];
            }

            //get termstore, group and set
            TaxonomySession taxonomySession = new TaxonomySession(SPContext.Current.Site);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtTermstore + "</span><br />");

            //termstore
            output.Write("<select name=\"" + this._termStore + "\" id='grasp_treeview_webpart_termstore' onchange='javascript: __doPostBack();' style=\"width: 100%\">");
            // With no term stores, the select is closed, a message is written and the method
            // returns early. The group and term set selects are then never rendered, and
            // ApplyChanges later finds those fields missing and rejects them.
            if (taxonomySession.TermStores.Count == 0)
            {
                output.Write("</select>No termstore available!</div>");
                return;
            }
            else
            {
                // The placeholder option carries Guid.Empty, which ApplyChanges treats as no
                // selection.
                if (termstoreValue == null || termstoreValue.Equals(System.Guid.Empty.ToString()))
                {
                    output.Write(String.Format("<option value=\"" + System.Guid.Empty.ToString() + "\">{0}</option>",
                        txtNoTermstoreSelected));
                }

                foreach (TermStore termstore in taxonomySession.TermStores)
                {
                    //mark as selected if user selected termstore before
                    string selected = (termstoreValue.Equals(termstore.Id.ToString())) ? "selected=\"true\"" : "";

                    output.Write("<option name=\"" + SPEncode.HtmlEncode(termstore.Name) + "\" value=\"" + SPEncode.HtmlEncode(termstore.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(termstore.Name) + "</option>");
                }
            }
            output.Write("</select>");
            output.Write("</div>");

            //termgroup
            output.Write("<div class='treerefiner_configuration'>");
            output.Write(txtGroup + "<br /><select name=\"" + this._termGroup + "\" id='grasp_treeview_webpart_group' onchange='javascript: __doPostBack();' style=\"width: 100%\">");

            // This is null when the placeholder is chosen or when the saved id matches no current
            // store, and then the group list falls back to the placeholder only.
            TermStore selectedStore = taxonomySession.TermStores.FirstOrDefault(x => x.Id.ToString().Equals(termstoreValue));

            if (selectedStore == null)
            {
                output.Write("<option name=\"" + txtAll + "\" value=\"" + System.Guid.Empty.ToString() + "\">" + txtNoGroupSelected + "</option>");
            }
            else
            {
                //If there is no group selected
                if (groupValue == null || groupValue.Equals(System.Guid.Empty.ToString()))
                {
                    // groupValue is replaced by a label text that can never equal a group id. As a
                    // result no group option gets marked, and the selectedGroup lookup below
                    // returns null, which leaves the term set list with only its placeholder.
                    groupValue = txtAll;

                    output.Write("<option name=\"" + txtAll + "\" value=\"" + System.Guid.Empty.ToString() + "\">" + txtNoGroupSelected + "</option>");
                }

                // When a real group id is posted or stored, the matching option is marked
                // selected; any other group is listed unmarked.
                foreach (Group group in selectedStore.Groups)
                {
                    string selected = (groupValue.Equals(group.Id.ToString())) ? "selected=\"true\"" : "";
                    output.Write("<option name=\"" + SPEncode.HtmlEncode(group.Name) + "\" value=\"" + SPEncode.HtmlEncode(group.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(group.Name) + "</option>");
                }
            }
            output.Write("</select>");
            output.Write("</div>");

            Group selectedGroup = null;
            if (selectedStore != null)
            {
                // When a store was found, the chosen group is looked up inside that store only, so
                // a group id left over from another store gives null.
                selectedGroup = selectedStore.Groups.FirstOrDefault(x => x.Id.ToString().Equals(groupValue));
            }

            //termset
            output.Write("<div class='treerefiner_configuration'>");
            output.Write(txtTermSet + "<br /><select name=\"" + this._termSet + "\" id='grasp_treeview_webpart_termset' onchange='javascript: __doPostBack();' style=\"width: 100%\">");
            // No placeholder option is added here. If the saved or posted term set id is not in
            // this group, such as right after switching groups, no option is marked and the
            // browser submits the first term set.
            if (selectedGroup != null)
            {
                foreach (TermSet termset in selectedGroup.TermSets)
                {
                    //mark the selected
                    string selected = (termsetValue != null && termsetValue.Equals(termset.Id.ToString())) ? "selected=\"true\"" : "";

                    output.Write("<option name=\"" + SPEncode.HtmlEncode(termset.Name) + "\" value=\"" + SPEncode.HtmlEncode(termset.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(termset.Name) + "</option>");
                }
            }
            else
            {
                // Without a group, the only option is the Guid.Empty placeholder, so applying now
                // fails the term set check.
                output.Write(String.Format("<option value=\"" + System.Guid.Empty.ToString() + "\">{0}</option>",
                     txtNoSetSelected));
            }
            output.Write("</select>");
            output.Write("</div>");
        }

        /// <summary>
        /// Gets the search service proxy for the current site's service context, then asks it for
        /// the result sources visible to the current web through a filter owned at SPWeb level.
        /// </summary>
        private List<SourceRecord> getResultSources()
        {
            SearchServiceApplicationProxy searchProxy = SearchServiceApplicationProxy.GetProxy(SPServiceContext.GetContext(SPContext.Current.Web.Site)) as SearchServiceApplicationProxy;
            SearchObjectOwner searchObjectOwner = new SearchObjectOwner(SearchObjectLevel.SPWeb, SPContext.Current.Web);
            SearchObjectFilter searchObjectFilter = new SearchObjectFilter(searchObjectOwner);

            return searchProxy.GetResultSourceList(searchObjectFilter, true);
        }

        /// <summary>
        /// Uses the same pattern as the term store list: a posted value overrides the stored
        /// ResultSource, and changing the select posts back at once.
        /// </summary>
        private void renderResultSourceSelection(
            ref TreeRefiner webpart, ref HtmlTextWriter output)
        {
            //settings
            string txtResultSource = SPUtility.GetLocalizedString("$Resources:sems_webpart_resultsource", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            string txtNoResultSourceSelected = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            //set values
            string resultSourceValue = webpart.ResultSource;
            if (this.Page.Request.Form[_resultSource] != null)
            {
                resultSourceValue = this.Page.Request.Form[_resultSource];
            }

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + txtResultSource + "</span><br />");

            //result sources
            output.Write("<select name=\"" + this._resultSource + "\" id='grasp_treeview_webpart_resultsource' onchange='javascript: __doPostBack();' style=\"width: 100%\">");

            List<SourceRecord> resultSources = getResultSources();
            // With no result sources, a message is written and the method returns before the
            // option loop.
            if (resultSources.Count == 0)
            {
                output.Write("No Result Sources available!");
                return;
            }
            else
            {
                // The Guid.Empty placeholder is offered only while no real source is chosen, and
                // ApplyChanges rejects it.
                if (resultSourceValue == null || resultSourceValue.Equals(System.Guid.Empty.ToString()))
                {
                    output.Write("<option name=\"\" value=\"" + System.Guid.Empty.ToString() + "\">" + txtNoResultSourceSelected + "</option>");
                }

                foreach (SourceRecord resultSource in resultSources)
                {
                    //mark as selected if user selected result source before
                    string selected = (resultSourceValue.Equals(resultSource.Id.ToString())) ? "selected=\"true\"" : "";

                    output.Write("<option name=\"" + SPEncode.HtmlEncode(resultSource.Name) + "\" value=\"" + SPEncode.HtmlEncode(resultSource.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(resultSource.Name) + "</option>");
                }
            }
            output.Write("</select>");
            output.Write("</div>");
        }

        /// <summary>
        /// The sections are rendered in a fixed order inside one wrapper div. The term store
        /// section comes first and may return early, but the remaining sections still render.
        /// </summary>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            TreeRefiner webpart = (TreeRefiner)this.ParentToolPane.SelectedWebPart;

            output.Write("<div id='grasp_treeview_webpart' >");

            renderTermstoreSelection(ref webpart, ref output);
            renderResultSourceSelection(ref webpart, ref output);
            renderOtherSearchSettings(ref webpart, ref output);
            renderAppearanceSettings(ref webpart, ref output);

            output.Write("</div>");
        }
    }
}
