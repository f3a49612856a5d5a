// Stand-in for SharePoint Server 2013 search (Microsoft.Office.Server.Search), which these machines
// lack: only the members that the web parts and tool parts call. The result sources come from
// farm.xml (Farm.cs).
using System.Collections.Generic;
using Microsoft.Office.Server.Search.Administration.Query;
using Microsoft.SharePoint;
using SharePointStandIn;

namespace Microsoft.Office.Server.Search.WebControls
{
    public class DisplayScriptWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
    }

    public class RefinementScriptWebPart : DisplayScriptWebPart
    {
        // The refiners chosen for the web part, as the JSON that SharePoint's Refinement web part keeps.
        public string SelectedRefinementControlsJson { get; set; }
    }
}

namespace Microsoft.Office.Server.Search.Administration
{
    public class SearchServiceApplicationProxy
    {
        public static SearchServiceApplicationProxy GetProxy(SPServiceContext serviceContext)
        {
            return new SearchServiceApplicationProxy();
        }

        // The farm's result sources are all defined at one level, so every owner sees all of them.
        public List<SourceRecord> GetResultSourceList(SearchObjectFilter filter, bool includeHigherLevel)
        {
            return new List<SourceRecord>(Farm.Current.ResultSources);
        }
    }

    public enum SearchObjectLevel
    {
        SPWeb
    }

    public class SearchObjectOwner
    {
        public SearchObjectOwner(SearchObjectLevel level, SPWeb web)
        {
        }
    }

    public class SearchObjectFilter
    {
        public SearchObjectFilter(SearchObjectOwner owner)
        {
        }
    }
}

namespace Microsoft.Office.Server.Search.Administration.Query
{
    public class SourceRecord
    {
        public System.Guid Id { get; internal set; }
        public string Name { get; internal set; }
    }
}
