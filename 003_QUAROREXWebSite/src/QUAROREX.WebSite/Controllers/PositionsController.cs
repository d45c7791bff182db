/*
 * Serves the position records to a web UI. Print exports undeleted rows to a temporary .xlsx file,
 * and downloadfile streams that file to the browser and then deletes it. Update fills the edit
 * view. getRootPositions and childPositions build a list string from the root positions. Save
 * creates, edits or soft-deletes a position. SelectPositions renders checkbox HTML through
 * PositionsStr. Every action except Index reads data through the PositionsService property, so it
 * must be assigned before those actions run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using log4net;

using QUAROREX.Service.IService;
using QUAROREX.Model;
using System.Data;
using QUAROREX.Tool;
using System.Collections;
using System.Web.UI;

namespace QUAROREX.WebSite.Controllers
{
    public class PositionsController : Controller
    {
        ILog log = LogManager.GetLogger(typeof(PositionsController));

        private IPositionsService positionsService;
        /// <summary>
        /// Set from outside the class; a null value makes every data-reading action throw
        /// NullReferenceException.
        /// </summary>
        public IPositionsService PositionsService
        {
            set { positionsService = value; }
            get { return positionsService; }

        }
        public void Print()
        {
            try
            {
                // The name is the timestamp (yyyyMMddHHmmss) followed by a 32-hex-digit GUID, so
                // two exports in the same second still get separate temp files.
                string fileIndex = System.DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string path = Server.MapPath("~/File/Positions_Temp_XLS" + fileIndex + ".xlsx");


                DataTable dt = new DataTable();
                string sql = "select * from Positions WHERE DelFlag=0";
                // Only the first table of the returned DataSet is exported.
                dt = PositionsService.getPositionsToDataTable(sql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt, path);

                // Print returns void, so the response body is only what downloadfile writes.
                downloadfile(path);
            }
            catch (Exception ex)
            {
                log.Error("导出Positions数据错误:" + ex.Message);
                // Rethrowing after logging keeps the original stack trace.
                throw;
            }
        }

        //
        // GET: /Positions/

        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Update(string ID, string type)
        {
            #region 保存每次点击修改时的 ID type
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            #endregion

            Positions p = new Positions();
            // A null ID also enters this branch, and Convert.ToInt32(null) gives 0, so Get(0) is
            // called; a non-numeric ID throws and falls to the catch.
            if (ID != "")
            {
                try
                {
                    p = PositionsService.Get(Convert.ToInt32(ID));
                }
                catch (Exception)
                {
                    // On failure the view gets a blank Positions with ID 0, which Save treats as a
                    // new record.
                    p.ID = 0;
                }
            }
            else
            {
                p.ID = 0;
            }
            ViewData["positions"] = p;
            return View();
        }

        public string getRootPositions()
        {
            // Keys are unquoted and strings use single quotes, so the result is a JavaScript
            // object literal that strict JSON parsers reject.
            string jsonstr = "{Rows:[";
            IList positionsList = PositionsService.getRootPositions();
            jsonstr += childPositions(positionsList);
            jsonstr += "]}";
            return jsonstr;
        }
        public string childPositions(IList positionsList)
        {
            string jsonstr = "";
            for (int i = 0; i < positionsList.Count; i++)
            {
                Positions positions = (Positions)positionsList[i];
                // Soft-deleted rows are skipped, but the comma test below uses the raw index.
                // Example: with three rows where the third is deleted, the loop builds "{A},{B},"
                // and the TrimEnd at the end removes the last comma.
                if (!positions.DelFlag)
                {
                    string itemJson = "{";
                    itemJson += "ID:" + positions.ID + ",";
                    // Encoding escapes quotes and backslashes so a name cannot break the
                    // single-quoted literal.
                    itemJson += "Name:'" + HttpUtility.JavaScriptStringEncode(positions.Name) + "',";
                    itemJson += "description:'" + HttpUtility.JavaScriptStringEncode(positions.description) + "',";
                    itemJson += "Remarks:'" + HttpUtility.JavaScriptStringEncode(positions.Remarks) + "',";
                    String boolStr = "0";
                    if (positions.DelFlag) boolStr = "1";
                    itemJson += "DelFlag:'" + boolStr + "'";
                    itemJson += "}";
                    jsonstr += itemJson;
                    if (i < positionsList.Count - 1)
                    {
                        jsonstr += ",";
                    }
                }
            }
            return jsonstr.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }


        /// <summary>
        /// A positive ID loads the stored record and copies only Name, description, Remarks and
        /// DelFlag onto it. Any other ID saves the posted object as a new record. Every path,
        /// including exceptions, returns a LoginResultDTO with Success and Message.
        /// </summary>
        public JsonResult Save(Positions positions)
        {

            Positions p = new Positions();

            try
            {
                if (positions.ID > 0)
                {
                    p = PositionsService.Get(positions.ID);
                    // Deleting only sets DelFlag. It is refused while any user still references
                    // the position, and then nothing is saved.
                    if (positions.DelFlag)
                    {
                        if (p.Users.Count > 0)
                        {
                            LoginResultDTO dto1 = new LoginResultDTO();
                            dto1.Success = false;
                            dto1.Message = "尚有用户在使用该职务，不能删除";
                            dto1.ReturnUrl = "";
                            return Json(dto1);
                        }
                    }
                    p.Name = positions.Name;
                    p.description = positions.description;
                    p.Remarks = positions.Remarks;
                    p.DelFlag = positions.DelFlag;

                }
                else
                {
                    p = positions;
                }
                PositionsService.SaveOrUpdate(p);

                LoginResultDTO dto = new LoginResultDTO();
                dto.Success = true;
                dto.Message = "成功";
                dto.ReturnUrl = "";
                return Json(dto);
            }
            catch (Exception err)
            {
                LoginResultDTO dto = new LoginResultDTO();
                dto.Success = false;
                dto.Message = err.Message;
                dto.ReturnUrl = "";
                return Json(dto);
            }
        }

        #region download
        /// <summary>
        /// 下载表单
        /// </summary>
        /// <param name="s_path">文件的物理路径</param>
        [NonAction]
        public void downloadfile(string s_path)
        {
            FileInfo fileInfo = new FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The file name is URL-encoded as UTF-8 so the header stays ASCII.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + System.Web.HttpUtility.UrlEncode(fileInfo.Name, System.Text.Encoding.UTF8));
            // The length is read from disk before the file is written out and deleted.
            HttpContext.Response.AddHeader("Content-Length", fileInfo.Length.ToString());
            HttpContext.Response.WriteFile(fileInfo.FullName);
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除

            HttpContext.Response.Clear();
            // Ends the request so no later pipeline output is added after the file bytes.
            HttpContext.ApplicationInstance.CompleteRequest();
        }
        #endregion 

        public ActionResult SelectPositions()
        {
            IList PositionsList = PositionsService.getRootPositions();
            string html = "";

            try
            {
                html = PositionsStr(PositionsList);
            }
            catch (Exception ex)
            {
                // A failure shows the exception message in place of the tree HTML.
                html = ex.Message;
            }


            ViewData["Html"] = html;
            return View();
        }


        /// <summary>
        /// Builds one ul/li block per position, including soft-deleted ones. The checkbox value
        /// carries the ID and its text attribute the HTML-encoded name. An empty list yields an
        /// empty string.
        /// </summary>
        public string PositionsStr(IList PositionsList)
        {
            string html = "";
            try
            {
                if (PositionsList.Count > 0)
                {
                    for (int i = 0; i < PositionsList.Count; i++)
                    {
                        Positions positions = (Positions)PositionsList[i];
                        string htmlOne = "<ul><li>";
                        htmlOne += "<input type=\"checkbox\" name=\"select\" value=\"" + positions.ID + "\" text=\"" + HttpUtility.HtmlEncode(positions.Name) + "\" />";

                        htmlOne += "<span><i class=\"icon-leaf\"></i>" + HttpUtility.HtmlEncode(positions.Name) + "</span>";

                        htmlOne += "</li></ul>";
                        html += htmlOne;

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return html;
        }


    }
}
