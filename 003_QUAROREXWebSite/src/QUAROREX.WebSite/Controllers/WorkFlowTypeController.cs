/*
 * Backs the workflow-type screens. It returns type lists as JavaScript object-literal text for a
 * combo tree and a grid, loads and saves types, and exports undeleted types to Excel. Save refuses
 * to mark a type deleted while workflows still reference it. Print takes the temporary-file path:
 * it writes an .xlsx under ~/File, streams it, deletes it and ends the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Collections;
using QUAROREX.Service.IService;
using QUAROREX.Model;
using System.IO;
using System.Data;
using QUAROREX.Tool;

namespace QUAROREX.WebSite.Controllers
{
    public class WorkFlowTypeController : Controller
    {
        private IWorkFlowTypeService m_WorkFlowTypeService;
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(WorkFlowTypeController));

        /// <summary>
        /// This property must be set before any data action runs, because no action checks it for
        /// null.
        /// </summary>
        public IWorkFlowTypeService WorkFlowTypeService
        {
            get { return m_WorkFlowTypeService; }
            set { m_WorkFlowTypeService = value; }
        }

        /// <summary>
        /// Returns "" rather than "[]" when there are no undeleted types.
        /// </summary>
        public string GetWorkFlowTypes()
        {
            string output = "";
            // Every row gets pid 0, so all types appear as top-level nodes. isnull turns a null
            // name into an empty string, so the string cast below always has a value.
            string selSql = " select ID id,0 pid,isnull(Name,'') text from WorkFlowType where delflag=0 ";
            IList list = WorkFlowTypeService.getWorkFlowTypes(selSql);
            object[] o;
            if (list.Count > 0)
            {
                output = "[";
                foreach (object tmp in list)
                {
                    // Each row comes back as an object array in select order: id, pid, text.
                    o = (object[])tmp;

                    output += "{";
                    output += "id:" + (Int32)o[0] + ",";
                    output += "pid:" + (Int32)o[1] + ",";
                    output += "text:'" + HttpUtility.JavaScriptStringEncode((string)o[2]) + "',";

                    // Each object keeps a trailing comma after text, and a comma follows each
                    // object.
                    output += "},";
                }

                // Removes only the comma after the last object. Two rows give "[{..},{..}," and
                // then "[{..},{..}]".
                output = output.Substring(0, (output.Length - 1));
                output += "]";
            }
            return output;
        }

        public void Print()
        {
            try
            {
                // A timestamp plus a hyphenless GUID gives each export its own file name.
                string fileNameXLS = DateTime.Now.ToString("yyyyMMddHHmmss")
                                   + Guid.NewGuid().ToString("N");
                string path = Server.MapPath("~/File/" + "WorkFlowType" + "_"
                            + "Temp_XLS" + fileNameXLS + ".xlsx");
                DataTable myTable = new DataTable();
                string StrSql = "select * from WorkFlowType WHERE DelFlag=0";
                myTable = WorkFlowTypeService.getWorkFlowTypesToDataTable(StrSql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(myTable, path);
                downloadfile(path);
            }
            catch (Exception e)
            {
                log.Error("导出WorkFlowType数据错误:" + e.Message);
                // The error is logged and then rethrown, so the request still fails.
                throw;
            }
        }

        /*------------------------------------------流程类型-------------------------------------------*/
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Update(String ID, String type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            WorkFlowType wt = new WorkFlowType();
            // An empty ID means creating, and the view gets a new type with ID 0. A parse or
            // lookup exception falls back to the same object.
            if (ID != "")
            {
                try
                {
                    wt = WorkFlowTypeService.Get(Convert.ToInt32(ID));
                }
                catch (Exception)
                {
                    wt.ID = 0;
                }
            }
            else
            {
                wt.ID = 0;
            }
            ViewData["workFlowType"] = wt;
            return View();
        }
        /// <summary>
        /// The service decides which types count as roots; this method only wraps the list in
        /// {Rows:[...]}.
        /// </summary>
        public string getRootWorkFlowTypes()
        {
            string output = "{Rows:[";
            IList workFlowTypes = WorkFlowTypeService.getRootWorkFlowTypes();
            output += childWorkFlowTypes(workFlowTypes);
            output += "]}";
            return output;
        }
        public string childWorkFlowTypes(IList workFlowTypes)
        {
            string output = "";
            for (int i = 0; i < workFlowTypes.Count; i++)
            {
                WorkFlowType workFlowType = (WorkFlowType)workFlowTypes[i];
                // Deleted types are skipped, so the DelFlag below always comes out as '0'.
                if (!workFlowType.DelFlag)
                {
                    string json = "{";
                    json += "ID:" + workFlowType.ID + ",";
                    json += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlowType.Name) + "'," +
                            "description:'" + HttpUtility.JavaScriptStringEncode(workFlowType.description) + "'," +
                            "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlowType.Remarks) + "'," +
                            "ImgUrl:'" + HttpUtility.JavaScriptStringEncode(workFlowType.ImgUrl) + "',";

                    string DelFlag = "0";
                    if (workFlowType.DelFlag)
                        DelFlag = "1";
                    json += "DelFlag:'" + DelFlag + "'";

                    json += "}";

                    output += json;
                    // A comma follows every entry that is not last by index, and TrimEnd removes
                    // the one left behind when trailing entries were skipped.
                    if (i < workFlowTypes.Count - 1)
                    {
                        output += ",";
                    }
                }
            }
            return output.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// For an existing ID, Name, ImgUrl, description, Remarks and DelFlag are copied onto the
        /// stored entity. An ID of 0 or below saves the posted object as new. Exceptions become
        /// Success=false with the exception message.
        /// </summary>
        public JsonResult Save(WorkFlowType workFlowType)
        {
            WorkFlowType wt = new WorkFlowType();
            try
            {
                if (workFlowType.ID > 0)
                {
                    wt = WorkFlowTypeService.Get(workFlowType.ID);
                    // The delete check runs before any field is copied, so a refused delete leaves
                    // the stored type unchanged.
                    if (workFlowType.DelFlag)
                    {
                        if (wt.WorkFlows.Count > 0)
                        {
                            LoginResultDTO result1 = new LoginResultDTO();
                            result1.Success = false;
                            result1.Message = "尚有流程在使用该类型，不能删除";
                            result1.ReturnUrl = "";
                            return Json(result1);
                        }
                    }
                    wt.Name = workFlowType.Name;
                    wt.ImgUrl = workFlowType.ImgUrl;
                    wt.description = workFlowType.description;
                    wt.Remarks = workFlowType.Remarks;
                    wt.DelFlag = workFlowType.DelFlag;
                }
                else
                {
                    wt = workFlowType;
                }
                WorkFlowTypeService.SaveOrUpdate(wt);
                LoginResultDTO result = new LoginResultDTO();
                result.Success = true;
                result.Message = "成功";
                result.ReturnUrl = "";
                return Json(result);
            }
            catch (Exception ex)
            {
                LoginResultDTO result = new LoginResultDTO();
                result.Success = false;
                result.Message = ex.Message;
                result.ReturnUrl = "";
                return Json(result);
            }

        }
        /// <summary>
        /// NonAction keeps this helper from being routed as an action.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {

            FileInfo TheFile = new FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The name is URL-encoded in UTF-8 so non-ASCII characters survive in the header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + System.Web.HttpUtility.UrlEncode(TheFile.Name, System.Text.Encoding.UTF8));
            //增加文件头
            HttpContext.Response.AddHeader("Content-Length", TheFile.Length.ToString());
            //写文件
            HttpContext.Response.WriteFile(TheFile.FullName);
            // The flush happens before the delete so the file's bytes have gone out. The final
            // Clear and CompleteRequest stop anything else from being written.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            HttpContext.ApplicationInstance.CompleteRequest();
        }
    }
}
