/*
 * Drives the TreeRefiner, QueryTermPicker and QueryFacets web parts, their settings panes and the
 * feature receiver through the site that SiteHost serves, and asserts on the returned HTML.
 * SiteTests shares one SiteHost as a class fixture, so settings one test applies stay on that
 * site. FarmWithoutTermStoresTests and FeatureTests each start their own host, the first with all
 * TermStore elements removed from farm.xml. The GUID constants are posted as the term store,
 * group, term set and result source selections.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace SemanticSearchWebparts.Tests
{
    // The three web parts, their tool panes and the site feature, through the stand-in site.
    public class SiteTests : IClassFixture<SiteHost>
    {
        private const string STORE = "2765864a-1661-4191-9b73-5682f0e8bd79";
        private const string PRODUCTS = "8f6d1e29-9b08-46cb-be9c-a2902e4b2a93";
        private const string MATERIALS = "71270d6b-191d-46b5-991d-a12f9c1c20fb";
        private const string ORGANISATION = "645bfda7-1b77-4db1-95fc-777d085fd2d4";
        private const string DEPARTMENTS = "ee57470a-5436-4728-b863-c0d457a09ee9";
        private const string DOCUMENTS = "04b16eaf-8ebd-4bcc-806a-e06debea10b3";
        private const string EMPTY = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// xUnit passes the same host instance to each test of this class.
        /// </summary>
        private SiteHost site;

        public SiteTests(SiteHost site)
        {
            this.site = site;
        }

        [Fact]
        public void TreeRefinerRendersItsRefinersScriptsAndStyles()
        {
            string page = this.site.Get("/default.aspx");

            Assert.Contains("<div class=\"treerefiner-container\" id=\"treerefiner-container-for-TreeRefiner\">", page);
            // The node title template appears percent-encoded in the page: %7B and %7D are braces,
            // %28 is an opening parenthesis and %20 is a space.
            Assert.Contains("NodeTitleTemplate = \"%7Blabel%7D%20%28%7Bdirecthits%7D", page);
            // Each regex ties a refiner's container to its parameter div and requires the values
            // in this order. They are the same values RefinerJsonTests expects from its JSON.
            Assert.Matches("id=\"treerefiner-tree-container-for-RefinableString06\"[^>]*><div class=\"treerefiner-tree-container-parameters\"\\s+ManagedProperty = \"RefinableString06\"\\s+SelectionType = \"MULTI\"\\s+SortBy = \"NAME\"\\s+SortOrder = \"ASC\"\\s+MaxNumberRefinementOption = \"15\"", page);
            Assert.Matches("id=\"treerefiner-tree-container-for-FileType\"[^>]*><div class=\"treerefiner-tree-container-parameters\"\\s+ManagedProperty = \"FileType\"\\s+SelectionType = \"SINGLE\"\\s+SortBy = \"COUNT\"\\s+SortOrder = \"DESC\"\\s+MaxNumberRefinementOption = \"21\"", page);
            // Exactly two tree containers must appear, one for each configured refiner.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(page, "class=\"treerefiner-tree-container\"").Count);
            Assert.Contains("<script src=\"/_layouts/15/SemanticSearch/Scripts/treerefiner_restapi/treerefiner_restapi.js\" type=\"text/javascript\"></script>", page);
            Assert.Contains("/_layouts/15/SemanticSearch/Css/treerefiner_restapi.css\" rel=\"stylesheet\"", page);
            Assert.Contains("sems_parent_terms : \"Parent terms\"", page);
        }

        [Fact]
        public void TreeRefinerSettingsListTheFarmAndApplyOrRefuse()
        {
            string pane = this.site.Get("/default.aspx?edit=TreeRefiner");
            // The pane must carry its own __doPostBack function, list the managed metadata service
            // and the Documents result source, and have expandTree checked by default.
            Assert.Contains("__doPostBack = function", pane);
            Assert.Contains(">Managed Metadata Service</option>", pane);
            Assert.Contains(">Documents</option>", pane);
            Assert.Contains("your number of users: 3", pane);
            Assert.Contains("name=\"ToolPart0_expandTree\" id='grasp_treeview_webpart_expandTree' checked=\"true\"", pane);

            // An empty term set GUID is refused with an error, and the returned pane lists the
            // term sets of the chosen group, here Materials.
            string refused = this.site.PostBack("/default.aspx?edit=TreeRefiner", "ToolPart0_termStore", STORE, "ToolPart0_group", PRODUCTS, "ToolPart0_termSet", EMPTY, "ToolPaneAction", "Apply");
            Assert.Contains("<div class=\"ms-ToolPaneError\">You must select a termset</div>", refused);
            Assert.Contains(">Materials</option>", refused);

            // Maximum height must be a plain number: "400px" is refused even though the width of
            // 500 is valid.
            string withPx = this.site.PostBack("/default.aspx?edit=TreeRefiner", "ToolPart0_termStore", STORE, "ToolPart0_group", PRODUCTS, "ToolPart0_termSet", MATERIALS, "ToolPart0_resultSource", DOCUMENTS, "ToolPart0_maximumWidth", "500", "ToolPart0_maximumHeight", "400px", "ToolPaneAction", "Apply");
            Assert.Contains("<div class=\"ms-ToolPaneError\">You must enter a numeric value into the field Maximum Height", withPx);

            // With every field valid, no error is shown and the rendered parameters carry the
            // chosen ids in this order, with the height as FixedHeight.
            string page = this.site.PostBack("/default.aspx?edit=TreeRefiner", "ToolPart0_termStore", STORE, "ToolPart0_group", PRODUCTS, "ToolPart0_termSet", MATERIALS, "ToolPart0_resultSource", DOCUMENTS, "ToolPart0_maximumWidth", "500", "ToolPart0_maximumHeight", "400", "ToolPaneAction", "Apply");
            Assert.DoesNotContain("ms-ToolPaneError", page);
            Assert.Matches("TermStore = \"" + STORE + "\"\\s+TermGroup = \"" + PRODUCTS + "\"\\s+TermSet = \"" + MATERIALS + "\"\\s+ResultSource = \"" + DOCUMENTS + "\"", page);
            Assert.Contains("FixedHeight = \"400\"", page);
        }

        [Fact]
        public void QueryTermPickerRendersItsTree()
        {
            string page = this.site.Get("/default.aspx");

            Assert.Contains("<div class=\"termpicker-container\" id=\"termpicker-container-for-QueryTermPicker\">", page);
            Assert.Contains("<div class=\"termpicker-tree-container-displayname-link-label ms-displayInlineBlock\">", page);
            Assert.Contains("<script src=\"/_layouts/15/SemanticSearch/Scripts/query_term_picker/querytermpicker_controller.js\"", page);
        }

        [Fact]
        public void QueryTermPickerSettingsApply()
        {
            string pane = this.site.Get("/default.aspx?edit=QueryTermPicker");
            // Requires the same number of opening and closing div tags in the pane.
            Assert.Equal(Regex.Matches(pane, "<div").Count, Regex.Matches(pane, "</div>").Count);
            Assert.Contains("name=\"ToolPart0_expandTree\" id='grasp_treeview_webpart_expandTree' checked=\"true\"", pane);

            // Here a width of "300px" is refused, the same numeric rule the tree refiner applies
            // to its height.
            string withPx = this.site.PostBack("/default.aspx?edit=QueryTermPicker", "ToolPart0_termStore", STORE, "ToolPart0_group", ORGANISATION, "ToolPart0_termSet", DEPARTMENTS, "ToolPart0_maximumWidth", "300px", "ToolPart0_maximumHeight", "500", "ToolPaneAction", "Apply");
            Assert.Contains("<div class=\"ms-ToolPaneError\">You must enter a numeric value into the field Maximum Width", withPx);

            string applied = this.site.PostBack("/default.aspx?edit=QueryTermPicker", "ToolPart0_termStore", STORE, "ToolPart0_group", ORGANISATION, "ToolPart0_termSet", DEPARTMENTS, "ToolPart0_treeName", "Departments", "ToolPart0_maximumWidth", "300", "ToolPart0_maximumHeight", "500", "ToolPaneAction", "Apply");

            Assert.DoesNotContain("ms-ToolPaneError", applied);
            // After applying, the pane still shows the license key field.
            Assert.Contains("id='grasp_treerefiner_licensekey' style='width: 100%'", applied);
            // A fresh GET shows the settings were stored: the term group and term set, the tree
            // name as the label and the maximum width.
            string page = this.site.Get("/default.aspx");
            Assert.Matches("TermGroup = \"" + ORGANISATION + "\"\\s+TermSet = \"" + DEPARTMENTS + "\"\\s+WebpartID = \"QueryTermPicker\"", page);
            Assert.Contains("ms-displayInlineBlock\">Departments</div>", page);
            Assert.Contains("MaximumWidth = \"300\"", page);
        }

        [Fact]
        public void QueryFacetsRendersItsContainerInEvaluationMode()
        {
            string page = this.site.Get("/default.aspx");

            Assert.Contains("<div id=\"queryfacets-container\" >", page);
            // With an empty license key the part renders with the evaluation license type.
            Assert.Matches("WebpartID = \"QueryFacets\"\\s+Licensekey = \"\"[^>]*Licensetype = \"evaluation\"", page);
            Assert.Contains("/_layouts/15/SemanticSearch/Css/queryfacets_webpart.css", page);
            Assert.Contains("<script src=\"/_layouts/15/SemanticSearch/Scripts/queryfacets/queryfacets_webpart.js\"", page);
            Assert.Contains("<div class=\"queryfacets-throbber\" style=\"display:block;\"><img src=\"/_layouts/15/SemanticSearch/Images/ajax-loader.gif\"/>", page);
        }

        [Fact]
        public void QueryFacetsSettingsRefuseAKeyThatIsNoLicenseOrNotSignedByTheProduct()
        {
            // Text that is not XML is reported as a syntax error, and the part is marked nok.
            string refused = this.site.PostBack("/default.aspx?edit=QueryFacets", "ToolPart0_licensekey", "not a license key", "ToolPaneAction", "Apply");

            Assert.Contains("You have entered a license key that contains (syntactical) errors.", refused);
            Assert.Contains("Licensetype = \"nok\"", refused);

            // A key built by LicenseAuthorizationTests is well formed but signed with that test's
            // own key. The site's signature check therefore fails, and its message is shown as the
            // original error.
            string key = LicenseAuthorizationTests.licenseKey(LicenseAuthorizationTests.terms("2.1.4", LicenseAuthorizationTests.SITE, 10), false);
            string invalid = this.site.PostBack("/default.aspx?edit=QueryFacets", "ToolPart0_licensekey", key, "ToolPaneAction", "Apply");

            Assert.Contains("Your license key is invalid.", invalid);
            Assert.Contains("Original Error: The signature of the license is invalid.", invalid);
            Assert.Contains("Licensetype = \"nok\"", invalid);
        }
    }

    /// <summary>
    /// Starts its own host with every TermStore element removed from farm.xml, so the shared site
    /// is not changed.
    /// </summary>
    public class FarmWithoutTermStoresTests
    {
        [Fact]
        public void SettingsCloseTheTermStoreListAndGoOn()
        {
            using (SiteHost site = new SiteHost(farm => farm.Elements("TermStore").Remove()))
            {
                foreach (string webPart in new string[] { "TreeRefiner", "QueryTermPicker" })
                {
                    string pane = site.Get("/default.aspx?edit=" + webPart);
                    // With no term store, each pane closes the empty select, shows a notice and
                    // still renders the license key field. The counts of select tags must match.
                    Assert.Contains("</select>No termstore available!</div>", pane);
                    Assert.Equal(Regex.Matches(pane, "<select").Count, Regex.Matches(pane, "</select>").Count);
                    Assert.Contains("id='grasp_treerefiner_licensekey'", pane);
                }
            }
        }
    }

    /// <summary>
    /// Each case starts a fresh host, so removing the web parts does not reach other tests' sites.
    /// </summary>
    public class FeatureTests
    {
        [Theory]
        [InlineData("Deactivate")]
        [InlineData("Uninstall")]
        public void FeatureReceiverEmptiesTheGalleryOfTheWebParts(string action)
        {
            using (SiteHost site = new SiteHost())
            {
                // The gallery must list a web part before the action, so its absence afterwards
                // comes from the feature action.
                Assert.Contains("<td>SemanticSearch_TreeRefiner.webpart</td>", site.Get("/_catalogs/wp/Forms/AllItems.aspx"));

                // Only the gallery afterwards is checked, not the response to this post.
                site.PostBack("/_layouts/15/ManageFeatures.aspx", "FeatureAction", action);

                string gallery = site.Get("/_catalogs/wp/Forms/AllItems.aspx");
                // All three web part files must be gone; QueryTermPicker's file has a different
                // name prefix from the other two.
                Assert.DoesNotContain("SemanticSearch_TreeRefiner.webpart", gallery);
                Assert.DoesNotContain("SemanticSearch_QueryFacets.webpart", gallery);
                Assert.DoesNotContain("SemanticSearchWebparts_QueryTermPicker.webpart", gallery);
            }
        }
    }
}
