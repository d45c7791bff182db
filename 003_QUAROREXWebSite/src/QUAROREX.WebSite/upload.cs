/*
 * Saves the first posted file under upload/file, named by the local time down to ten-thousandths
 * of a second plus ".doc", then writes "true" to the response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class SaveImages : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.Files.Count > 0)
        {
            var file = Request.Files[0];
            if (file != null)
            {
                String fn = string.Format("upload/file/{0:yyyyMMddHHmmssffff}.doc", DateTime.Now);
                file.SaveAs(MapPath(fn));
                Response.Write("true");

            }
        }
    }
}
