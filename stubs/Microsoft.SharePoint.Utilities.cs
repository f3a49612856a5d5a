// Stand-in for SharePoint 2013 (Microsoft.SharePoint.Utilities), which these machines lack: only
// the members that the web parts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        private static Dictionary<string, XElement> resourceFiles = new Dictionary<string, XElement>();

        // Looks "$Resources:key" up in the resource file that the solution deploys to Resources/;
        // the farm has one language, so the neutral file serves it. Anything else is returned as it is.
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (!source.StartsWith("$Resources:"))
            {
                return source;
            }
            // A "$Resources:file,key" source is taken whole as the key here; SharePoint reads key
            // from the named file.
            string key = source.Substring("$Resources:".Length);
            XElement resources;
            if (!resourceFiles.TryGetValue(defaultResourceFile, out resources))
            {
                resources = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", defaultResourceFile + ".resx")).Root;
                resourceFiles[defaultResourceFile] = resources;
            }
            XElement value = resources.Elements("data")
                .Where(data => (string)data.Attribute("name") == key)
                .Select(data => data.Element("value"))
                .FirstOrDefault();
            return (value == null) ? source : value.Value;
        }
    }

    public static class SPEncode
    {
        public static string HtmlEncode(string keyword)
        {
            return HttpUtility.HtmlEncode(keyword);
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string keyword)
        {
            return HttpUtility.HtmlEncode(keyword);
        }
    }
}
