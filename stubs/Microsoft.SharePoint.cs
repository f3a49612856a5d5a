// Stand-in for SharePoint 2013 (Microsoft.SharePoint), which these machines lack: only the members
// that the web parts and the feature receiver call. Its one site comes from farm.xml (Farm.cs).
using System;
using System.Collections.Generic;
using System.Web;
using SharePointStandIn;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        // As in SharePoint, there is a context only while a request is served.
        public static SPContext Current
        {
            get { return (HttpContext.Current == null) ? null : new SPContext(); }
        }

        public SPSite Site
        {
            get { return Farm.Current.Site; }
        }

        public SPWeb Web
        {
            get { return Farm.Current.Site.RootWeb; }
        }
    }

    public class SPSite : IDisposable
    {
        // The site is reached at the address of the request that is being served.
        public string Url
        {
            get { return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority); }
        }

        private SPWeb rootWeb;

        // A disposed site is closed: its webs are no longer reached through it.
        public SPWeb RootWeb
        {
            get
            {
                if (this.rootWeb == null)
                {
                    throw new ObjectDisposedException("SPSite");
                }
                return this.rootWeb;
            }
            internal set { this.rootWeb = value; }
        }

        public void Dispose()
        {
            this.rootWeb = null;
        }
    }

    public class SPWeb
    {
        internal SPList webPartCatalog = new SPList();

        public Guid ID { get; internal set; }
        public uint Language { get; internal set; }
        public SPSite Site { get; internal set; }

        // The login names of the site's users.
        public List<string> SiteUsers { get; internal set; }

        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            // Only the Web Part Gallery is a catalog here; SharePoint's GetCatalog also returns
            // others, such as the master page gallery.
            if (typeCatalog != SPListTemplateType.WebPartCatalog)
            {
                throw new ArgumentException("The site has no catalog of type " + typeCatalog + ".");
            }
            return this.webPartCatalog;
        }
    }

    public enum SPListTemplateType
    {
        WebPartCatalog = 113
    }

    public class SPList
    {
        public List<SPListItem> Items = new List<SPListItem>();

        public int ItemCount
        {
            get { return this.Items.Count; }
        }
    }

    public class SPListItem
    {
        internal SPList list;

        public string Name { get; internal set; }

        public void Delete()
        {
            this.list.Items.Remove(this);
        }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; internal set; }
    }

    public class SPFeature
    {
        public object Parent { get; internal set; }
    }

    public class SPServiceContext
    {
        // The farm has one search service, so every site has the same service context.
        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext();
        }
    }
}
