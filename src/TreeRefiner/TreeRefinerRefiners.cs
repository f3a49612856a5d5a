/*
 * Fills the caller's collections from the Refinement web part's refiner JSON: the property names
 * go into propertyNames in the JSON's order, and each other setting goes into a dictionary keyed
 * by that property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SemanticSearch.TreeRefiner
{
    public partial class TreeRefiner
    {
        // Reads the refiners of the Refinement web part's JSON, in order:
        // {"refinerConfigurations":[{"propertyName":..., "displayName":..., "displayTemplate":...,
        //   "sortBy":..., "sortOrder":..., "maxNumberRefinementOptions":...}, ...]}
        // sortBy: 0 = Count, 1 = Name, 2 = Number; sortOrder: 0 = Descending, 1 = Ascending.
        public static void parseRefinerControlsAsJSON(string json
            , ref List<string> propertyNames
            , ref Dictionary<string, string> displayNames
            , ref Dictionary<string, string> selectionTypes
            , ref Dictionary<string, string> sortBys
            , ref Dictionary<string, string> sortOrders
            , ref Dictionary<string, int> maxNumberRefinementOptions)
        {
            // When the JSON has no refinerConfigurations, the indexer gives null and the foreach
            // throws a NullReferenceException.
            foreach (JToken refiner in JObject.Parse(json)["refinerConfigurations"])
            {
                string name = (string)refiner["propertyName"];
                string displayTemplate = (string)refiner["displayTemplate"] ?? "";

                // If two refiners share a property name, the Add calls below throw after the name
                // is already in propertyNames, which leaves the collections partly filled.
                propertyNames.Add(name);
                displayNames.Add(name, (string)refiner["displayName"] ?? "");
                selectionTypes.Add(name, displayTemplate.Contains("Filter_MultiValue") ? SELECTION_MULTIVALUE : SELECTION_SINGLEVALUE);
                // Only sortBy 0 gives count sorting, so 1 (Name) and 2 (Number) both give
                // SORTBY_NAME; in the next line, only sortOrder 1 is ascending and any other value
                // is descending.
                sortBys.Add(name, ((int)refiner["sortBy"] == 0) ? SORTBY_COUNT : SORTBY_NAME);
                sortOrders.Add(name, ((int)refiner["sortOrder"] == 1) ? SORTORDER_ASCENDING : SORTORDER_DESCENDING);
                maxNumberRefinementOptions.Add(name, (int)refiner["maxNumberRefinementOptions"]);
            }
        }
    }
}
