namespace SemanticSearchWebparts.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SemanticSearchJSResources {
        
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SemanticSearchJSResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SemanticSearchWebparts.Resources.SemanticSearchJSResources", typeof(SemanticSearchJSResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string sems_ajax_error {
            get {
                return ResourceManager.GetString("sems_ajax_error", resourceCulture);
            }
        }
        
        internal static string sems_feature_description {
            get {
                return ResourceManager.GetString("sems_feature_description", resourceCulture);
            }
        }
        
        internal static string sems_group {
            get {
                return ResourceManager.GetString("sems_group", resourceCulture);
            }
        }
        
        internal static string sems_matchingterms_description {
            get {
                return ResourceManager.GetString("sems_matchingterms_description", resourceCulture);
            }
        }
        
        internal static string sems_parent_term {
            get {
                return ResourceManager.GetString("sems_parent_term", resourceCulture);
            }
        }
        
        internal static string sems_parent_terms {
            get {
                return ResourceManager.GetString("sems_parent_terms", resourceCulture);
            }
        }
        
        internal static string sems_queryfacets_description {
            get {
                return ResourceManager.GetString("sems_queryfacets_description", resourceCulture);
            }
        }
        
        internal static string sems_querytermpicker_description {
            get {
                return ResourceManager.GetString("sems_querytermpicker_description", resourceCulture);
            }
        }
        
        internal static string sems_relatedTerms_description {
            get {
                return ResourceManager.GetString("sems_relatedTerms_description", resourceCulture);
            }
        }
        
        internal static string sems_selectedfacets {
            get {
                return ResourceManager.GetString("sems_selectedfacets", resourceCulture);
            }
        }
        
        internal static string sems_statictermtree_description {
            get {
                return ResourceManager.GetString("sems_statictermtree_description", resourceCulture);
            }
        }
        
        internal static string sems_synonym {
            get {
                return ResourceManager.GetString("sems_synonym", resourceCulture);
            }
        }
        
        internal static string sems_synonyms {
            get {
                return ResourceManager.GetString("sems_synonyms", resourceCulture);
            }
        }
        
        internal static string sems_termset {
            get {
                return ResourceManager.GetString("sems_termset", resourceCulture);
            }
        }
        
        internal static string sems_termsuggester_description {
            get {
                return ResourceManager.GetString("sems_termsuggester_description", resourceCulture);
            }
        }
        
        internal static string sems_treerefiner_apply {
            get {
                return ResourceManager.GetString("sems_treerefiner_apply", resourceCulture);
            }
        }
        
        internal static string sems_treerefiner_clear {
            get {
                return ResourceManager.GetString("sems_treerefiner_clear", resourceCulture);
            }
        }
        
        internal static string sems_treerefiner_description {
            get {
                return ResourceManager.GetString("sems_treerefiner_description", resourceCulture);
            }
        }
        
        internal static string sems_treerefinernew_description {
            get {
                return ResourceManager.GetString("sems_treerefinernew_description", resourceCulture);
            }
        }
        
        internal static string sems_webpart_aggregateresultcount {
            get {
                return ResourceManager.GetString("sems_webpart_aggregateresultcount", resourceCulture);
            }
        }
        
        internal static string sems_webpart_all_setting {
            get {
                return ResourceManager.GetString("sems_webpart_all_setting", resourceCulture);
            }
        }
        
        internal static string sems_webpart_connective {
            get {
                return ResourceManager.GetString("sems_webpart_connective", resourceCulture);
            }
        }
        
        internal static string sems_webpart_enableQueryRules {
            get {
                return ResourceManager.GetString("sems_webpart_enableQueryRules", resourceCulture);
            }
        }
        
        internal static string sems_webpart_expandOnMouseOver {
            get {
                return ResourceManager.GetString("sems_webpart_expandOnMouseOver", resourceCulture);
            }
        }
        
        internal static string sems_webpart_expandtree {
            get {
                return ResourceManager.GetString("sems_webpart_expandtree", resourceCulture);
            }
        }
        
        internal static string sems_webpart_fixedHeight {
            get {
                return ResourceManager.GetString("sems_webpart_fixedHeight", resourceCulture);
            }
        }
        
        internal static string sems_webpart_fixedWidth {
            get {
                return ResourceManager.GetString("sems_webpart_fixedWidth", resourceCulture);
            }
        }
        
        internal static string sems_webpart_group {
            get {
                return ResourceManager.GetString("sems_webpart_group", resourceCulture);
            }
        }
        
        internal static string sems_webpart_helplink {
            get {
                return ResourceManager.GetString("sems_webpart_helplink", resourceCulture);
            }
        }
        
        internal static string sems_webpart_hideApplyButton {
            get {
                return ResourceManager.GetString("sems_webpart_hideApplyButton", resourceCulture);
            }
        }
        
        internal static string sems_webpart_hideterms {
            get {
                return ResourceManager.GetString("sems_webpart_hideterms", resourceCulture);
            }
        }
        
        internal static string sems_webpart_keepfacets {
            get {
                return ResourceManager.GetString("sems_webpart_keepfacets", resourceCulture);
            }
        }

        internal static string sems_webpart_license_text {
            get {
                return ResourceManager.GetString("sems_webpart_license_text", resourceCulture);
            }
        }

        internal static string sems_webpart_location {
            get {
                return ResourceManager.GetString("sems_webpart_location", resourceCulture);
            }
        }
        
        internal static string sems_webpart_maximumHeight {
            get {
                return ResourceManager.GetString("sems_webpart_maximumHeight", resourceCulture);
            }
        }
        
        internal static string sems_webpart_maximumWidth {
            get {
                return ResourceManager.GetString("sems_webpart_maximumWidth", resourceCulture);
            }
        }
        
        internal static string sems_webpart_maxLevelExpand {
            get {
                return ResourceManager.GetString("sems_webpart_maxLevelExpand", resourceCulture);
            }
        }
        
        internal static string sems_webpart_maxNumberRefinementValues {
            get {
                return ResourceManager.GetString("sems_webpart_maxNumberRefinementValues", resourceCulture);
            }
        }
        
        internal static string sems_webpart_minimumWidth {
            get {
                return ResourceManager.GetString("sems_webpart_minimumWidth", resourceCulture);
            }
        }
        
        internal static string sems_webpart_multiselect {
            get {
                return ResourceManager.GetString("sems_webpart_multiselect", resourceCulture);
            }
        }
        
        internal static string sems_webpart_no_choice {
            get {
                return ResourceManager.GetString("sems_webpart_no_choice", resourceCulture);
            }
        }
        
        internal static string sems_webpart_no_choice_group {
            get {
                return ResourceManager.GetString("sems_webpart_no_choice_group", resourceCulture);
            }
        }
        
        internal static string sems_webpart_no_choice_set {
            get {
                return ResourceManager.GetString("sems_webpart_no_choice_set", resourceCulture);
            }
        }
        
        internal static string sems_webpart_nodeTitleTemplate {
            get {
                return ResourceManager.GetString("sems_webpart_nodeTitleTemplate", resourceCulture);
            }
        }
        
        internal static string sems_webpart_query_text {
            get {
                return ResourceManager.GetString("sems_webpart_query_text", resourceCulture);
            }
        }
        
        internal static string sems_webpart_resultlimit {
            get {
                return ResourceManager.GetString("sems_webpart_resultlimit", resourceCulture);
            }
        }
        
        internal static string sems_webpart_resultsource {
            get {
                return ResourceManager.GetString("sems_webpart_resultsource", resourceCulture);
            }
        }
        
        internal static string sems_webpart_resultsourceid {
            get {
                return ResourceManager.GetString("sems_webpart_resultsourceid", resourceCulture);
            }
        }
        
        internal static string sems_webpart_searchProxyName {
            get {
                return ResourceManager.GetString("sems_webpart_searchProxyName", resourceCulture);
            }
        }
        
        internal static string sems_webpart_show_only_used_terms {
            get {
                return ResourceManager.GetString("sems_webpart_show_only_used_terms", resourceCulture);
            }
        }
        
        internal static string sems_webpart_showborder {
            get {
                return ResourceManager.GetString("sems_webpart_showborder", resourceCulture);
            }
        }
        
        internal static string sems_webpart_showFilter {
            get {
                return ResourceManager.GetString("sems_webpart_showFilter", resourceCulture);
            }
        }
        
        internal static string sems_webpart_showresultcount {
            get {
                return ResourceManager.GetString("sems_webpart_showresultcount", resourceCulture);
            }
        }
        
        internal static string sems_webpart_showselectedfacets {
            get {
                return ResourceManager.GetString("sems_webpart_showselectedfacets", resourceCulture);
            }
        }
        
        internal static string sems_webpart_staticTree {
            get {
                return ResourceManager.GetString("sems_webpart_staticTree", resourceCulture);
            }
        }
        
        internal static string sems_webpart_storageOption {
            get {
                return ResourceManager.GetString("sems_webpart_storageOption", resourceCulture);
            }
        }
        
        internal static string sems_webpart_term {
            get {
                return ResourceManager.GetString("sems_webpart_term", resourceCulture);
            }
        }
        
        internal static string sems_webpart_termset {
            get {
                return ResourceManager.GetString("sems_webpart_termset", resourceCulture);
            }
        }
        
        internal static string sems_webpart_termstore {
            get {
                return ResourceManager.GetString("sems_webpart_termstore", resourceCulture);
            }
        }
        
        internal static string sems_webpart_timeout {
            get {
                return ResourceManager.GetString("sems_webpart_timeout", resourceCulture);
            }
        }
        
        internal static string sems_webpart_treeIdPrefix {
            get {
                return ResourceManager.GetString("sems_webpart_treeIdPrefix", resourceCulture);
            }
        }
        
        internal static string sems_webpart_treeName {
            get {
                return ResourceManager.GetString("sems_webpart_treeName", resourceCulture);
            }
        }
        
        internal static string sems_webpart_trimDuplicates {
            get {
                return ResourceManager.GetString("sems_webpart_trimDuplicates", resourceCulture);
            }
        }
        
        internal static string sems_webpart_troubleshootingInfo {
            get {
                return ResourceManager.GetString("sems_webpart_troubleshootingInfo", resourceCulture);
            }
        }
        
        internal static string sems_webpart_urltemplate {
            get {
                return ResourceManager.GetString("sems_webpart_urltemplate", resourceCulture);
            }
        }
    }
}
