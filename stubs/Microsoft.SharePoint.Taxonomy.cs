// Stand-in for SharePoint 2013 (Microsoft.SharePoint.Taxonomy), which these machines lack: only the
// members that the tool parts call. The term stores come from farm.xml (Farm.cs).
using System;
using System.Collections.Generic;
using SharePointStandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomySession
    {
        public TaxonomySession(SPSite site)
        {
            this.TermStores = Farm.Current.TermStores;
        }

        public List<TermStore> TermStores { get; private set; }
    }

    public class TermStore
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public List<Group> Groups { get; internal set; }
    }

    public class Group
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
        public List<TermSet> TermSets { get; internal set; }
    }

    public class TermSet
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
    }
}
