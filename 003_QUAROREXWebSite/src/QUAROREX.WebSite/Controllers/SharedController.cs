/*
 * Serves plain views and an image upload endpoint for an editor. UploadFile returns an empty
 * string for a missing or empty file or for a non-image extension. Otherwise it saves the file
 * under ~/upload/images with the client's file name and returns that name, or it returns status
 * 500 with the error message.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.IO;

namespace QUAROREX.WebSite.Controllers
{
    public class SharedController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Err()
        {
            return View();
        }
        public ActionResult Admin()
        {
            return View();
        }
        public ActionResult Upload()
        {
            return View();
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="Filedata">上传文件域</param>
        /// <returns>返回编辑器需要的json格式字符串</returns>
        public string UploadFile(HttpPostedFileBase Filedata)
        {
            //判断文件是否存在
            if (Filedata == null || string.IsNullOrEmpty(Filedata.FileName) || Filedata.ContentLength == 0)
            {
                // This covers a missing form field, a blank file name and a zero-length upload.
                return "";
            }
            //取得上传文件的文件名
            var fileName = Path.GetFileName(Filedata.FileName);
            //只收图片，不让可在服务器上执行的文件进入网站目录
            if (Array.IndexOf(new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }, Path.GetExtension(fileName).ToLower()) < 0)
            {
                return "";
            }
            //取得上传文件保存的路径和文件名
            var toFile = string.Format("~/upload/images/{0}", fileName);
            // MapPath turns the virtual path into a physical path under the site root.
            var pathToFile = Server.MapPath(toFile);
            //保存文件
            try
            {
                Filedata.SaveAs(pathToFile);
            }
            catch (Exception e)
            {
                // On a save failure the status is set to 500 and the exception message is returned
                // as the body.
                Response.StatusCode = 500;
                return e.Message;
            }
            //返回文件名
            return fileName;
        }
    }
}
