// Stand-in for the SharePoint farm: its one site, term stores, result sources, site feature and web
// part page, read from farm.xml beside the host. The active site feature has put the files of its
// modules into the Web Part Gallery; values applied in the tool pane are kept for the host's lifetime.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Server.Search.Administration.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebPartPages;

namespace SharePointStandIn
{
    internal class Farm
    {
        private static readonly XNamespace sharePoint = "http://schemas.microsoft.com/sharepoint/";
        private static readonly XNamespace webPartV3 = "http://schemas.microsoft.com/WebPart/v3";

        public static readonly Farm Current = new Farm(AppDomain.CurrentDomain.BaseDirectory);

        public SPSite Site = new SPSite();
        public List<TermStore> TermStores;
        public List<SourceRecord> ResultSources;
        public XElement Feature;
        public string FeatureState = "Active";
        private string featureFolder;
        private XElement page;
        private Dictionary<string, Dictionary<PropertyInfo, object>> savedWebParts = new Dictionary<string, Dictionary<PropertyInfo, object>>();

        private Farm(string folder)
        {
            XElement farm = XDocument.Load(Path.Combine(folder, "farm.xml")).Root;
            XElement web = farm.Element("Web");
            this.Site.RootWeb = new SPWeb
            {
                ID = (Guid)web.Attribute("ID"),
                Language = (uint)web.Attribute("Language"),
                Site = this.Site,
                SiteUsers = web.Elements("User").Select(user => (string)user.Attribute("LoginName")).ToList()
            };
            this.TermStores = farm.Elements("TermStore").Select(store => new TermStore
            {
                Id = (Guid)store.Attribute("Id"),
                Name = (string)store.Attribute("Name"),
                Groups = store.Elements("Group").Select(group => new Group
                {
                    Id = (Guid)group.Attribute("Id"),
                    Name = (string)group.Attribute("Name"),
                    TermSets = group.Elements("TermSet").Select(set => new TermSet { Id = (Guid)set.Attribute("Id"), Name = (string)set.Attribute("Name") }).ToList()
                }).ToList()
            }).ToList();
            this.ResultSources = farm.Elements("ResultSource").Select(source => new SourceRecord { Id = (Guid)source.Attribute("Id"), Name = (string)source.Attribute("Name") }).ToList();
            this.page = farm.Element("Page");

            string featureFile = Directory.GetFiles(Path.Combine(folder, "FEATURES"), "Feature.xml", SearchOption.AllDirectories)[0];
            this.featureFolder = Path.GetDirectoryName(featureFile);
            this.Feature = XDocument.Load(featureFile).Root;
            SPList gallery = this.Site.RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog);
            foreach (XElement manifest in this.Feature.Descendants(sharePoint + "ElementManifest"))
            {
                XElement elements = XDocument.Load(Path.Combine(this.featureFolder, (string)manifest.Attribute("Location"))).Root;
                foreach (XElement module in elements.Elements(sharePoint + "Module").Where(module => (string)module.Attribute("List") == "113"))
                {
                    foreach (XElement file in module.Elements(sharePoint + "File"))
                    {
                        // Each file of a module bound to list 113 becomes a gallery item whose
                        // name is its Url, and nothing more; SharePoint would also upload the
                        // file's content to the gallery.
                        gallery.Items.Add(new SPListItem { list = gallery, Name = (string)file.Attribute("Url") });
                    }
                }
            }
        }

        // The page's web parts, made from their .webpart files with the page's and the saved values.
        public List<WebPart> CreateWebParts()
        {
            List<WebPart> webParts = new List<WebPart>();
            foreach (XElement entry in this.page.Elements("WebPart"))
            {
                XElement definition = XDocument.Load(Path.Combine(this.featureFolder, (string)entry.Attribute("File"))).Root;
                Type type = Type.GetType((string)definition.Descendants(webPartV3 + "type").First().Attribute("name"), true);
                WebPart webPart = (WebPart)Activator.CreateInstance(type);
                webPart.ID = (string)entry.Attribute("ID");
                foreach (XElement property in definition.Descendants(webPartV3 + "property").Concat(entry.Elements("property")))
                {
                    PropertyInfo info = findProperty(type, (string)property.Attribute("name"));
                    info.SetValue(webPart, Convert.ChangeType(property.Value, info.PropertyType, CultureInfo.InvariantCulture), null);
                }
                Dictionary<PropertyInfo, object> saved;
                if (this.savedWebParts.TryGetValue(webPart.ID, out saved))
                {
                    foreach (KeyValuePair<PropertyInfo, object> value in saved)
                    {
                        value.Key.SetValue(webPart, value.Value, null);
                    }
                }
                webParts.Add(webPart);
            }
            return webParts;
        }

        // Keeps the values of the web part's stored properties, as SharePoint saves a web part.
        public void Save(WebPart webPart)
        {
            Dictionary<PropertyInfo, object> values = new Dictionary<PropertyInfo, object>();
            foreach (PropertyInfo property in webPart.GetType().GetProperties())
            {
                if (property.IsDefined(typeof(WebPartStorageAttribute), true))
                {
                    values[property] = property.GetValue(webPart, null);
                }
            }
            this.savedWebParts[webPart.ID] = values;
        }

        // The most derived property of that name: SharePoint's web part hides System.Web's Height and Width.
        private static PropertyInfo findProperty(Type type, string name)
        {
            for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
            {
                PropertyInfo property = declaring.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            throw new ArgumentException(name + " is no property of " + type);
        }
    }
}
