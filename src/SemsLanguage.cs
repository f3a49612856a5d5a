/*
 * Publishes localized strings to page script. It reads six resource entries in the current web's
 * language and registers one script block that sets them on SEMANTICSEARCH.lang, creating
 * SEMANTICSEARCH first when it is absent.
 */
namespace SemanticSearch
{ 
    using System;
    using System.Collections.Generic;
    using System.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities; 
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using System.Web.UI;

    public class SemsLanguage { 

        public static void addLanguageConstants(Page page)
        {
            
            Dictionary<string, string> sems_localizations = new Dictionary<string, string>();

            addLangConstant(sems_localizations, "sems_synonyms");
            addLangConstant(sems_localizations, "sems_parent_terms");
            addLangConstant(sems_localizations, "sems_synonym");
            addLangConstant(sems_localizations, "sems_parent_term");
            addLangConstant(sems_localizations, "sems_termset");
            addLangConstant(sems_localizations, "sems_group");

            List<string> sems_local_variables = new List<string>();
            foreach (string attribute in sems_localizations.Keys)
            {
                // Double quotes are backslash-escaped and newlines removed so each value fits in a
                // JavaScript string literal, e.g. Say "hi" becomes sems_group : "Say \"hi\"".
                sems_local_variables.Add(attribute + " : \"" + sems_localizations[attribute].Replace("\"", "\\\"").Replace("\n", "") + "\"");
            }

            string sems_script_block = 
                 "<script type=\"text/javascript\">\r\n" +
                "                    var SEMANTICSEARCH;\r\n" +
                "                    SEMANTICSEARCH = SEMANTICSEARCH || {};\r\n" +
                "                    SEMANTICSEARCH.lang = {\r\n" +
                "                        " + string.Join(",\n", sems_local_variables.ToArray()) + " }; </script>";

            // The block is keyed by the page type and a fixed name, so repeated calls on one page
            // register it only once.
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), "semanticsearch_global_lang", sems_script_block);
        }

        private static void addLangConstant(Dictionary<string, string> langMap, string id)
        {
            // Dictionary.Add throws on a repeated id, so each id may be added only once per call
            // of addLanguageConstants.
            langMap.Add(id, SPUtility.GetLocalizedString("$Resources:" + id, "SemanticSearchJSResources", SPContext.Current.Web.Language));
        }
    }
 
}
