// Stand-in for SharePoint 2013 (Microsoft.SharePoint.WebPartPages), which these machines lack:
// only the members that the web parts and their tool parts call.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public WebPart()
        {
            this.Height = "";
            this.Width = "";
        }

        // As in SharePoint, height and width are strings such as "300px".
        public new string Height { get; set; }
        public new string Width { get; set; }

        // The tool parts that the tool pane shows besides the web part's own: none here.
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[0];
        }

        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderWebPart(writer);
        }

        protected virtual void RenderWebPart(HtmlTextWriter output)
        {
            this.RenderChildren(output);
        }
    }

    public abstract class ToolPart : Control
    {
        public string Title { get; set; }

        public ToolPane ParentToolPane
        {
            get { return (ToolPane)this.Parent; }
        }

        public abstract void ApplyChanges();
        public abstract void SyncChanges();
        public abstract void CancelChanges();
        protected abstract void RenderToolPart(HtmlTextWriter output);

        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderToolPart(writer);
        }
    }

    // The tool pane holds the tool parts of the web part that is being edited.
    public class ToolPane : Control
    {
        public WebPart SelectedWebPart { get; internal set; }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (ToolPart part in this.Controls)
            {
                writer.Write("<fieldset class=\"ms-TPBody\"><legend>" + System.Web.HttpUtility.HtmlEncode(part.Title) + "</legend>");
                part.RenderControl(writer);
                writer.Write("</fieldset>");
            }
        }
    }

    public class WebPartPageUserException : Exception
    {
        public WebPartPageUserException(string message) : base(message)
        {
        }
    }

    public enum Storage
    {
        Shared
    }

    // Marks a property that SharePoint saves with the web part.
    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
        }
    }
}
