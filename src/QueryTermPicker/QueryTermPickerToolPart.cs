/*
 * Builds the editing pane for the QueryTermPicker web part and copies the submitted values back
 * into it. On Init each form field name is built from the control's UniqueID. RenderToolPart
 * writes selects, checkboxes and text boxes under those names, filled from the web part's current
 * properties or from values posted back. ApplyChanges reads the same names out of Request.Form.
 * The store, group and set lists post back on every change, so each list is rebuilt from the
 * choice above it before Apply. Bad input raises WebPartPageUserException with a message for the
 * editor.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Newtonsoft.Json;

namespace SemanticSearchWebparts.QueryTermPicker
{
    public class QueryTermPickerToolPart : Microsoft.SharePoint.WebPartPages.ToolPart
    {
        
        /// <summary>
        /// Each field holds the HTML name of one form control and is shared by the render methods
        /// and ApplyChanges. The fields stay empty until the Init handler fills them.
        /// </summary>
        string _termStore = "";
        string _termGroup = "";
        string _termSet = "";
        string _expandTree = "";
        string _staticTree = "";
        string _troubleshootingInfo = "";
        string _showFilter = "";
        string _storageOption = "";
        string _treeName = "";
        string _fixedHeight = "";
        string _fixedWidth = "";
        string _HeightIsFixed = "";
        string _WidthIsFixed = "";
        string _maximumHeight = "";
        string _maximumWidth = "";
        string _maxLevelExpand = "";
        string _multiselect = "";
        string _maxNumberRefinementValues = "";
        string _expandOnMouseOver = "";
        string _licensekey = "";

        public QueryTermPickerToolPart()
        {
            this.Title = "QueryTermPicker Webpart settings";
            // The names are built in Init rather than here because UniqueID depends on the
            // control's place in the page's control tree.
            Init += new EventHandler(QueryTermPickerToolPart_Init);
        }

        void QueryTermPickerToolPart_Init(object sender, EventArgs e)
        {
            // Prefixing with UniqueID keeps these names apart from other controls' posted fields.
            // For example, a UniqueID of 'X' gives the termstore select the name 'X_termStore'.
            _termStore = UniqueID + "_termStore";
            _termGroup = UniqueID + "_group";
            _termSet = UniqueID + "_termSet";
            _expandTree = UniqueID + "_expandTree";
            _staticTree = UniqueID + "_staticTree";
            _troubleshootingInfo = UniqueID + "_troubleshootingInfo";
            _showFilter = UniqueID + "_showFilter";
            _storageOption = UniqueID + "_storageOption";
            _treeName = UniqueID + "_treeName";
            _fixedHeight = UniqueID + "_fixedHeight";
            _fixedWidth = UniqueID + "_fixedWidth";
            _HeightIsFixed = UniqueID + "_HeightIsFixed";
            _WidthIsFixed = UniqueID + "_WidthIsFixed";
            _expandOnMouseOver = UniqueID + "_expandOnMouseOver";
            _maximumHeight = UniqueID + "_maximumHeight";
            _maximumWidth = UniqueID + "_maximumWidth";
            _maxLevelExpand = UniqueID + "_maxLevelExpand";
            _licensekey = UniqueID + "_licensekey";
            _multiselect = UniqueID + "_multiselect";
            _maxNumberRefinementValues = UniqueID + "_maxNumberRefinementValues";

        }

        //Called when Apply button is clicked.
        //Overriden from Microsoft.SharePoint.WebPartPages.ToolPart
        public override void ApplyChanges()
        {
            
            // The tool pane's selected web part is the instance being edited, so every property
            // set below changes that web part directly.
            QueryTermPicker webpart = (QueryTermPicker)this.ParentToolPane.SelectedWebPart;            
            webpart.TermStore = this.Page.Request.Form[_termStore];
            webpart.TermGroup = this.Page.Request.Form[_termGroup];
            webpart.TermSet = this.Page.Request.Form[_termSet];
            // parseOutput is reused as the out target for every TryParse below. Its value only
            // matters right after a successful parse.
            int parseOutput;

            //validate values
            if (webpart.TermStore == null || webpart.TermStore.Equals(Guid.Empty.ToString()))
                throw new WebPartPageUserException("You must select a termstore.");
            // The Guid.Empty string is the value of the placeholder options written by
            // renderTermstoreSelection. Leaving a placeholder chosen is therefore rejected just
            // like a missing field.
            if (webpart.TermGroup == null || webpart.TermGroup.Equals(Guid.Empty.ToString()))
                throw new WebPartPageUserException("You must select a termgroup.");
            if (webpart.TermSet == null || webpart.TermSet.Equals(Guid.Empty.ToString()))
                throw new WebPartPageUserException("You must select a termset");

            // Null means the text box was not posted at all. An empty box posts an empty string,
            // which is stored as it is.
            webpart.TreeName = (this.Page.Request.Form[_treeName] == null ? "Select a term" : this.Page.Request.Form[_treeName]);

            // A checkbox without a value attribute posts 'on' only when checked and is absent
            // otherwise, so a missing field reads as false.
            webpart.StaticTree = (this.Page.Request.Form[_staticTree] != null && this.Page.Request.Form[_staticTree].ToLower().Equals("on"));
            webpart.TroubleshootingInfo = (this.Page.Request.Form[_troubleshootingInfo] != null && this.Page.Request.Form[_troubleshootingInfo].ToLower().Equals("on"));
            webpart.showFilter = (this.Page.Request.Form[_showFilter] != null && this.Page.Request.Form[_showFilter].ToLower().Equals("on"));
            webpart.StorageOption = (this.Page.Request.Form[_storageOption] == null ? QueryTermPicker.DEFAULT_STORAGEOPTION : this.Page.Request.Form[_storageOption]);
            webpart.ExpandTree = (this.Page.Request.Form[_expandTree] != null && this.Page.Request.Form[_expandTree].ToLower().Equals("on"));
            webpart.ExpandOnMouseOver = (this.Page.Request.Form[_expandOnMouseOver] != null && this.Page.Request.Form[_expandOnMouseOver].ToLower().Equals("on"));
            // A missing or non-integer value gives DEFAULT_MAXLEVELEXPAND. The rendered select
            // offers only 1 to 9, so a normal post parses.
            webpart.MaxLevelExpand = (int.TryParse(this.Page.Request.Form[_maxLevelExpand], out parseOutput) ? parseOutput : QueryTermPicker.DEFAULT_MAXLEVELEXPAND);
            webpart.Multiselect = (this.Page.Request.Form[_multiselect] != null && this.Page.Request.Form[_multiselect].ToLower().Equals("on"));
            // The posted option text is stored unchanged. When the pane is drawn, it is compared
            // with MaxNumberRefinementValuesArray to mark the selected entry.
            webpart.MaxNumberRefinementValues = (this.Page.Request.Form[_maxNumberRefinementValues] == null ? "all" : this.Page.Request.Form[_maxNumberRefinementValues]);

            // Fixed size is detected from the web part's own Height and Width strings, not from
            // the form. Any value containing 'px', in any letter case, counts as fixed.
            webpart.HeightIsFixed = webpart.Height.ToLower().Contains("px");
            webpart.WidthIsFixed = webpart.Width.ToLower().Contains("px");
            if (webpart.WidthIsFixed)
            {
                String width = webpart.Width;
                // The last two characters are dropped as the unit. '250px' gives 250, while
                // '12.5px' fails int.TryParse and gives DEFAULT_FIXEDWIDTH.
                webpart.FixedWidth = (int.TryParse(width.Substring(0, width.Length - 2), out parseOutput) ? parseOutput : QueryTermPicker.DEFAULT_FIXEDWIDTH);
            }
            
            // int.Parse throws on a missing field, on text such as '200px' and on values outside
            // the int range. Each of these cases becomes the same message for the editor.
            try
            {
                webpart.MaximumWidth = int.Parse(this.Page.Request.Form[_maximumWidth]);
            } catch(Exception) {
                throw new WebPartPageUserException("You must enter a numeric value into the field Maximum Width (don't use \"px\").");
            }

            // The trailing-'px' rule is the same as for the width, so '400px' gives a FixedHeight
            // of 400.
            if (webpart.HeightIsFixed)
            {
                String height = webpart.Height;
                webpart.FixedHeight = (int.TryParse(height.Substring(0, height.Length - 2), out parseOutput) ? parseOutput : QueryTermPicker.DEFAULT_FIXEDHEIGHT);
            }
            
            try
            {
                webpart.MaximumHeight = int.Parse(this.Page.Request.Form[_maximumHeight]);
            }
            catch (Exception)
            {
                throw new WebPartPageUserException("You must enter a numeric value into the field Maximum Height (don't use \"px\").");
            }

            // A missing field is turned into an empty string, so the branch below only has to
            // compare with "".
            webpart.Licensekey = this.Page.Request.Form[_licensekey]==null ? "" : this.Page.Request.Form[_licensekey];

            //set up settings for HTML view of webpart
            if (webpart.Licensekey == "")
            {
                // An empty key skips checkLicense entirely and sets the lowercase placeholder
                // forms.
                webpart.QueryText4HTML = "{searchboxquery}";
                webpart.NodeTitleTemplate4HTML = "{label}";
            }
            else
            {
                try
                {
                    // checkLicense reports failure by throwing. The capitalised placeholder forms
                    // are set only when it returns normally.
                    webpart.checkLicense(webpart.Licensekey);
                    webpart.NodeTitleTemplate4HTML = "{Label}";
                    webpart.QueryText4HTML = "{Searchboxquery}";
                }
                catch (Exception e)
                {
                    string message = "";
                    // A SecurityException is reported as a rejected key, with its message
                    // appended. Any other exception is reported as a malformed key, without its
                    // details.
                    if (e is System.Security.SecurityException)
                    {
                        message = "Your license key is invalid. Please contact info@vendor.example to verify your license key. Original Error: " + e.Message;
                    }
                    else
                    {
                        message = "You have entered a license key that contains (syntactical) errors. Please enter the complete key again.";
                    }
                    // The templates are reset before the throw, so a failed key leaves the same
                    // placeholders as having no key. Licensekey itself already holds the rejected
                    // text.
                    webpart.QueryText4HTML = "{searchboxquery}";
                    webpart.NodeTitleTemplate4HTML = "{label}";
                    throw new WebPartPageUserException(message);
                }
            }

        }

        //Called when OK button is clicked on popup window, or "this" webpart's Apply button is clicked.
        //Overriden from Microsoft.SharePoint.WebPartPages.ToolPart
        public override void SyncChanges()
        {
        }

        public override void CancelChanges()
        {
        }

        //Renders "Appearance" section of webpart's tool part contents
        private void renderAppearanceSettings(ref QueryTermPicker webpart, ref System.Web.UI.HtmlTextWriter output)
        {

            // Each label text is looked up in the SemanticSearchJSResources resources, in the
            // current web's language.
            string expandtree_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_expandtree", "SemanticSearchJSResources", SPContext.Current.Web.Language);
            
            string statictree_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_staticTree", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string troubleshootinginfo_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_troubleshootingInfo", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string nodetitletemplate_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_nodeTitleTemplate", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string treeName_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_treeName", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string maximumWidth_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_maximumWidth", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string maximumHeight_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_maximumHeight", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string expandOnMouseOver_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_expandOnMouseOver", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string maxLevelExpand_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_maxLevelExpand", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string showFilter_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_showFilter", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string multiselect_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_multiselect", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string maxNumberRefinementValues_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_maxNumberRefinementValues", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>"+maxLevelExpand_text+"</span><br />");
            // The select's name is the field name that ApplyChanges reads. That shared name is
            // what ties this control to the saved property.
            output.Write("<select name=\"" + _maxLevelExpand + "\" id='grasp_treeview_webpart_maxlevelexpand' style=\"width: 100%\">");
              
            
            
            // The option equal to MaxLevelExpand is marked selected. If the stored value is
            // outside 1 to 9, for example 12, no option is marked. The browser then shows and
            // posts the first option, 1, on the next Apply.
            for (int i = 1; i <= 9; i++)
            {
                String selected = "";
                if (webpart.MaxLevelExpand == i)
                {
                    selected = "selected=\"true\"";
                }
                else
                {
                    selected = "";
                }
                output.Write("<option name=\"" + i + "\" value=\"" + i + "\" " + selected + ">" + i + "</option>");
            }
            output.Write("</select>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>"+maxNumberRefinementValues_text+"</span><br />");
            output.Write("<select name=\"" + _maxNumberRefinementValues + "\" id='grasp_treeview_webpart_maxNumberRefinementValues' style=\"width: 100%\">");


            // Only the first four entries of MaxNumberRefinementValuesArray are offered. Each
            // entry is both the option's value and its text, so the posted string is the entry
            // itself.
            for (int i = 0; i <= 3; i++)
            {
                String selected = "";
                if (webpart.MaxNumberRefinementValues == QueryTermPicker.MaxNumberRefinementValuesArray[i])
                {
                    selected = "selected=\"true\"";
                }
                else
                {
                    selected = "";
                }
                output.Write("<option name=\"" + QueryTermPicker.MaxNumberRefinementValuesArray[i] + "\" value=\"" + QueryTermPicker.MaxNumberRefinementValuesArray[i] + "\" " + selected + ">" + QueryTermPicker.MaxNumberRefinementValuesArray[i] + "</option>");
            }
            output.Write("</select>");
            output.Write("</div>");


            output.Write("<div class='treerefiner_configuration'>");

            output.Write("<table><tr><td class='label'>");

            // The checked state comes from the current property. Together with the 'on' check in
            // ApplyChanges, this carries the boolean through a save and reload unchanged.
            string expandTree = (webpart.ExpandTree ? "checked=\"true\"" : "");
            output.Write("<span class='label'>"+expandtree_text+" </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + _expandTree + "\" id='grasp_treeview_webpart_expandTree' " + expandTree + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");

            output.Write("<table><tr><td class='label'>");

            string multiselect = (webpart.Multiselect ? "checked=\"true\"" : "");
            output.Write("<span class='label'>"+multiselect_text+" </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + _multiselect + "\" id='grasp_treeview_webpart_multiselect' " + multiselect + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>"+treeName_text+" </span><br />");
            // HtmlEncode keeps quotes and angle brackets in the tree name from ending the value
            // attribute early.
            output.Write("<input type='text' name=\"" + _treeName + "\" id='grasp_treerefiner_treename' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.TreeName.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");

            output.Write("<table><tr><td class='label'>");

            string expandOnMouseOver = (webpart.ExpandOnMouseOver ? "checked=\"true\"" : "");
            output.Write("<span class='label'>"+expandOnMouseOver_text+" </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + _expandOnMouseOver + "\" id='grasp_treeview_webpart_expandOnMouseOver' " + expandOnMouseOver + " />");
            output.Write("</td></tr></table></div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>"+maximumWidth_text+" </span><br />");
            // MaximumWidth is shown as a plain integer, which is the form that int.Parse in
            // ApplyChanges accepts back.
            output.Write("<input type='text' name=\"" + _maximumWidth + "\" id='grasp_treerefiner_maximumwidth' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.MaximumWidth.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>"+maximumHeight_text+" </span><br />");
            output.Write("<input type='text' name=\"" + _maximumHeight + "\" id='grasp_treerefiner_maximumheight' style=\"width: 100%\" value=\"" + SPEncode.HtmlEncode(webpart.MaximumHeight.ToString()) + "\"/>");
            output.Write("</div>");

            output.Write("<div class='treerefiner_configuration'>");

            output.Write("<table><tr><td class='label'>");

            string showFilter = (webpart.showFilter ? "checked=\"true\"" : "");
            output.Write("<span class='label'>" + showFilter_text + " </span>");
            output.Write("</td><td class='value'>");
            output.Write("<input type='checkbox' name=\"" + _showFilter + "\" id='grasp_treeview_webpart_showFilter' " + showFilter + " />");
            output.Write("</td></tr></table></div>");


            string licensekey_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_license_text", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + licensekey_text + " </span><br />");
            // The stored key is encoded inside the textarea, so any markup in it shows as text.
            // ApplyChanges reads the field back as posted.
            output.Write("<textarea cols='30' rows='4' name='" + _licensekey + "'  id='grasp_treerefiner_licensekey' style='width: 100%'>" + SPEncode.HtmlEncode(webpart.Licensekey) + "</textarea>");
            output.Write("</div>");
            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span>Information for your license request:<br>"+webpart.getLicenseTermsForSharePointSite()+"</span>");
            output.Write("</div>");


            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<table><tr><td class='label'>");
            output.Write("<span class='label'>" + troubleshootinginfo_text + " </span>");
            output.Write("</td><td class='value'>");
            string troubleShootingInfo = (webpart.TroubleshootingInfo ? "checked=\"true\"" : "");
            output.Write("<input type='checkbox' name=\"" + _troubleshootingInfo + "\" id='grasp_treeview_webpart_troubleshootinginfo' " + troubleShootingInfo + " />");
            output.Write("</td></tr></table></div>");

        }

        //Renders the lists for selecting termstore, group and termset
        private void renderTermstoreSelection(ref QueryTermPicker webpart, ref System.Web.UI.HtmlTextWriter output)
        {

            string termset_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_termset", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string termstore_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_termstore", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string group_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_group", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string allSetting_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_all_setting", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string nochoice_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string nochoice_group_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice_group", "SemanticSearchJSResources", SPContext.Current.Web.Language);

            string nochoice_set_text = SPUtility.GetLocalizedString("$Resources:sems_webpart_no_choice_set", "SemanticSearchJSResources", SPContext.Current.Web.Language);


            // Posted values take precedence over saved properties. The selects post back on
            // change, so during editing the form holds the newer, not yet applied choice, and the
            // lists below are rebuilt from it.
            string termstoreValue = webpart.TermStore;
            if (this.Page.Request.Form[_termStore] != null)
                termstoreValue = this.Page.Request.Form[_termStore];

            string groupValue = webpart.TermGroup;
            if (this.Page.Request.Form[_termGroup] != null)
                groupValue = this.Page.Request.Form[_termGroup];

            string termsetValue = webpart.TermSet;
            if (this.Page.Request.Form[_termSet] != null)
                termsetValue = this.Page.Request.Form[_termSet];

            // A TaxonomySession for the current site supplies the term stores. Through those
            // stores it also supplies the groups and term sets for all three lists.
            TaxonomySession taxonomySession = new TaxonomySession(SPContext.Current.Site);

            output.Write("<div class='treerefiner_configuration'>");
            output.Write("<span class='label'>" + termstore_text + "</span><br />");
            output.Write("<select name=\"" + _termStore + "\" id='grasp_treeview_webpart_termstore' onchange='javascript: __doPostBack();' style=\"width: 100%\">");

            // With no term stores, the select is closed empty and the method returns, so neither
            // the group list nor the set list is written. An empty select posts nothing, so
            // ApplyChanges then asks for a termstore.
            if (taxonomySession.TermStores.Count == 0)//if no termstores are returned
            {
                output.Write("</select>No termstore available!</div>");
                return;
            }
            // The Guid.Empty placeholder is offered only while no store is chosen. Once a store id
            // is held, the list shows real stores only.
            if (termstoreValue == null || termstoreValue.Equals(Guid.Empty.ToString()))
                output.Write(String.Format("<option value=\"" + Guid.Empty.ToString() + "\">{0}</option>", nochoice_text));

            foreach(TermStore ts in taxonomySession.TermStores)
            {
                string selected = (termstoreValue.Equals(ts.Id.ToString())) ? "selected=\"true\"" : "";
                output.Write("<option name=\"" + SPEncode.HtmlEncode(ts.Name) + "\" value=\"" + SPEncode.HtmlEncode(ts.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(ts.Name) + "</option>");
            }

            //end targetType list
            output.Write("</select>");
            output.Write("</div>");


            //begin termgroups list
            output.Write("<div class='treerefiner_configuration'>");
            output.Write(group_text+"<br /><select name=\"" + _termGroup + "\" id='grasp_treeview_webpart_group' onchange='javascript: __doPostBack();' style=\"width: 100%\">");

            // The chosen store is found by comparing each store's Id string with the held value.
            // An unknown value or the placeholder value gives null.
            TermStore selectedStore = (from x in taxonomySession.TermStores where x.Id.ToString().Equals(termstoreValue) select x).FirstOrDefault();

            // Without a store, the group list holds only the Guid.Empty placeholder, which
            // ApplyChanges rejects.
            if (selectedStore == null)
                output.Write("<option name=\"" + allSetting_text + "\" value=\"" + Guid.Empty.ToString() + "\">" + nochoice_group_text + "</option>");
            else
            {
                if (groupValue == null || groupValue.Equals(Guid.Empty.ToString()))
                {
                    // Replacing groupValue with the localised 'all' text means no group Id can
                    // match it. No group is marked here, and selectedGroup below stays null, which
                    // gives the term set placeholder.
                    groupValue = allSetting_text;
                    output.Write("<option name=\"" + allSetting_text + "\" value=\"" + Guid.Empty.ToString() + "\">" + nochoice_group_text + "</option>");
                }

                foreach (Group group in selectedStore.Groups)
                {
                    string selected = (groupValue.Equals(group.Id.ToString())) ? "selected=\"true\"" : "";
                    output.Write("<option name=\"" + SPEncode.HtmlEncode(group.Name) + "\" value=\"" + SPEncode.HtmlEncode(group.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(group.Name) + "</option>");
                }
            }

            //end termgroups list
            output.Write("</select>");
            output.Write("</div>");


            //begin termsets list
            Group selectedGroup = null;
            if (selectedStore != null)
            {
                // The group must belong to the chosen store. After switching stores, the
                // still-posted group id from the old store matches nothing, so the set list falls
                // back to its placeholder.
                selectedGroup = (from x in selectedStore.Groups where x.Id.ToString().Equals(groupValue) select x).FirstOrDefault();
            }

            output.Write("<div class='treerefiner_configuration'>");
            output.Write(termset_text+"<br /><select name=\"" + _termSet + "\" id='grasp_treeview_webpart_termset' onchange='javascript: __doPostBack();' style=\"width: 100%\">");
            

            // When a group is known, no placeholder is written. If no set is marked, the browser
            // preselects and posts the first term set.
            if(selectedGroup!=null)
            {
                foreach(TermSet set in selectedGroup.TermSets){
                    string selected = (termsetValue!=null && termsetValue.Equals(set.Id.ToString()) ? "selected=\"true\"" : "");
                    output.Write("<option name=\"" + SPEncode.HtmlEncode(set.Name) + "\" value=\"" + SPEncode.HtmlEncode(set.Id.ToString()) + "\" " + selected + ">" + SPEncode.HtmlEncode(set.Name) + "</option>");
                }
            }
            else
            {                
                output.Write(String.Format("<option value=\"" + Guid.Empty.ToString() + "\">{0}</option>", nochoice_set_text));
            }

            output.Write("</select>");
            output.Write("</div>");

            //end termsets list

        }

        //called to render a tool part box which the client can interact with
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            
            // This is the same selected web part that ApplyChanges writes to, and it supplies the
            // current values shown in the pane.
            QueryTermPicker webpart = (QueryTermPicker)this.ParentToolPane.SelectedWebPart;
            output.Write("<div id='grasp_treeview_webpart' >");
            //The termstore picker needs a complete postback!
            renderTermstoreSelection(ref webpart, ref output);

            // The appearance settings are written even when the term store section returned early
            // because there were no stores.
            renderAppearanceSettings(ref webpart, ref output);
            output.Write("</div>");
        }

    }
}
