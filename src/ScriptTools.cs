/*
 * Registers small inline scripts that keep a separately loaded jQuery under its own global name
 * and swap it in and out of the global jQuery variable. noConflict stores jQuery.noConflict(true)
 * in jQuery211, or in jQuery plus the given suffix, unless that variable is already set. That call
 * also hands the global jQuery back to the copy loaded before it. setJQuery saves the current
 * global in __oldjQuery and points jQuery at the named copy; unsetjQuery restores the saved one.
 * The calls belong in the order noConflict, setJQuery, then unsetjQuery.
 */
namespace SemanticSearch
{
    public class ScriptTools
    {
        public static void unsetjQuery(System.Web.UI.Page page, string id)
        {
            string script = @"<script type=""text/javascript"">
                    
                    jQuery = __oldjQuery;
                    
                    </script>";
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), id, script);
        }
        public static void setJQuery(System.Web.UI.Page page, string id)
        {
            string script = @"<script type=""text/javascript"">
                    
                    var __oldjQuery = jQuery;
                    jQuery = jQuery211;
                    </script>";
            // ASP.NET writes each type-and-key pair once per page. Both setJQuery overloads use id
            // plus '_unset' as the key, so for one id only the first registered swap is written.
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), id+"_unset", script);
        }
        public static void setJQuery(System.Web.UI.Page page, string id, string version)
        {
            string script = string.Format( @"<script type=""text/javascript"">
                    
                    var __oldjQuery = jQuery;
                    jQuery = jQuery{0};
                    </script>", version);
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), id + "_unset", script);
        }
        public static void noConflict(System.Web.UI.Page page)
        {
            string script = @"<script type=""text/javascript"">
                    var jQuery211 = jQuery211 || jQuery.noConflict(true);
                    </script>";
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), "noconflictjquery211", script);
        }

        public static void noConflict(System.Web.UI.Page page, string version)
        {
            string script = string.Format(@"<script type=""text/javascript"">
                    var jQuery{0} = jQuery{0} || jQuery.noConflict(true);
                    </script>", version);
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), "noconflictjquery"+version, script);
        }



    }
}
