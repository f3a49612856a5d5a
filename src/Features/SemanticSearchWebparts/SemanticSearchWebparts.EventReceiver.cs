using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;


// These namespaces are required to add Webpart in Catalog
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;



namespace SemanticSearchWebparts.Features.SemanticSearchWebparts
{
    /// <summary>
    /// This class handles events raised during feature deactivation and uninstallation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("9976aec9-7450-4071-81c8-b893dc09a8ec")]
    public class SemanticSearchWebpartsEventReceiver : SPFeatureReceiver
    {

        /// <summary>
        /// The same three names are removed in FeatureUninstalling, so keep both lists in step.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            removeWebPartFromCatalog(properties,"SemanticSearch_TreeRefiner");
            removeWebPartFromCatalog(properties, "SemanticSearch_QueryFacets");
            removeWebPartFromCatalog(properties, "SemanticSearchWebparts_QueryTermPicker");

        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            removeWebPartFromCatalog(properties, "SemanticSearch_TreeRefiner");
            removeWebPartFromCatalog(properties, "SemanticSearch_QueryFacets");
            removeWebPartFromCatalog(properties, "SemanticSearchWebparts_QueryTermPicker");
        }

        private void removeWebPartFromCatalog(SPFeatureReceiverProperties properties, string webPartName)
        {
            // remove webparts from feature scope site when this feature is deactivated or uninstalled

            SPSite site = properties.Feature.Parent as SPSite; // the feature's site belongs to SharePoint: not disposed here

            SPList catalog = site.RootWeb.GetCatalog(SPListTemplateType.WebPartCatalog);

            // Walks from the last index down so a deletion never shifts an index still to be
            // visited. The break stops at the first match, so one file per name is removed on each
            // call.
            for (int i = catalog.ItemCount - 1; i >= 0; i--)
            {
                string catalogFile = catalog.Items[i].Name;


                // Exact, case-sensitive match on the file name. For example,
                // "SemanticSearch_QueryFacets" matches only "SemanticSearch_QueryFacets.webpart".
                if (webPartName + ".webpart" == catalogFile)
                {
                    catalog.Items[i].Delete();
                    break;

                }


            }

        }
    }
}
