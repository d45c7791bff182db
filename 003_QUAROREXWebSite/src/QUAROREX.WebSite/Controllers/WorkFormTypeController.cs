/*
 * Backs the form-type screens. It provides type lists rendered as JavaScript object-literal text
 * for a combo tree and a grid, views for listing and editing, a JSON save, and an Excel export of
 * undeleted types. Save refuses to mark a type deleted while forms still reference it. Print
 * writes a temporary .xlsx under ~/File, and downloadfile streams it, deletes it and ends the
 * request.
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
using System.Data.SqlClient;
using QUAROREX.Tool;

namespace QUAROREX.WebSite.Controllers
{
    public class WorkFormTypeController : Controller
    {
        private IWorkFormTypeService m_WorkFormTypeService;
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(WorkFormTypeController));

        /// <summary>
        /// Every data action uses this property without a null check, so it must be assigned first.
        /// </summary>
        public IWorkFormTypeService WorkFormTypeService
        {
            get { return m_WorkFormTypeService; }
            set { m_WorkFormTypeService = value; }
        }

        /// <summary>
        /// When no undeleted form types exist the result is "", not "[]".
        /// </summary>
        public string GetWorkFormTypes() // GET: WorkFormTypes
        {
            string output = "";
            // The constant 0 as pid makes every type a root node, and isnull guarantees a string
            // for the cast in the loop.
            string selSql=" select ID id,0 pid,isnull(Name,'') text from WorkFormType where delflag=0 ";
            IList list = WorkFormTypeService.getWorkFormTypes(selSql);
            object[] o;
            if (list.Count > 0)
            {
                output = "[";
                foreach (object tmp in list)
                {
                    // The row's columns arrive in select order: id, pid, text.
                    o = (object[])tmp;
                    
                    output += "{";
                    output +="id:"+ (Int32)o[0] +",";
                    output +="pid:"+ (Int32)o[1] +",";
                    output +="text:'"+ HttpUtility.JavaScriptStringEncode((string)o[2]) +"',";
                    
                    output += "},";
                }

                // Strips the comma after the final object. For one row, "[{id:1,pid:0,text:'x',},"
                // becomes "[{id:1,pid:0,text:'x',}]".
                output = output.Substring(0, (output.Length - 1));
                output += "]";
            }
            return output;
        }

        public void Print()
        {
            try
            {
                // Timestamp and GUID together keep simultaneous exports apart.
                string fileNameXLS = DateTime.Now.ToString("yyyyMMddHHmmss")
                                   + Guid.NewGuid().ToString("N"); //出来结果的前半部分
                string path = Server.MapPath("~/File/" + "WorkFormType" + "_"
                            + "Temp_XLS" + fileNameXLS + ".xlsx");
                DataTable myTable = new DataTable();
                string StrSql = "select * from WorkFormType WHERE DelFlag=0";
                myTable = WorkFormTypeService.getWorkFormTypesToDataTable(StrSql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(myTable, path);
                downloadfile(path);
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so the request still fails.
                log.Error("导出WorkFormType数据错误:" + e.Message);
                throw;
            }
        }

        /*------------------------------------------表单类型-------------------------------------------*/
        public ActionResult Index()
        {
            return View();
        }
        public ActionResult Update(String ID, String type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            WorkFormType wt = new WorkFormType();
            // Without an ID the view receives a new form type with ID 0, and a failed parse or
            // lookup gives the same result.
            if (ID != "")
            {
                try
                {
                    wt = WorkFormTypeService.Get(Convert.ToInt32(ID));
                }
                catch (Exception e)
                {
                    wt.ID = 0;
                }
            }
            else
            {
                wt.ID = 0;
            }
            ViewData["workFormType"] = wt;
            return View();
        }
        /// <summary>
        /// The service chooses the root types; the list is wrapped as {Rows:[...]}.
        /// </summary>
        public string getRootWorkFormTypes()
        {
            string output = "{Rows:[";
            IList workFormTypes = WorkFormTypeService.getRootWorkFormTypes();
            output += childWorkFormTypes(workFormTypes);
            output += "]}";
            return output;
        }
        public string childWorkFormTypes(IList workFormTypes)
        {
            string output = "";
            for (int i = 0; i < workFormTypes.Count; i++)
            {
                WorkFormType workFormType = (WorkFormType)workFormTypes[i];
                // Only undeleted types are emitted, so DelFlag is written as '0'.
                if (!workFormType.DelFlag)
                {
                    string json = "{";
                    json += "ID:" + workFormType.ID + ",";
                    json += "Name:'" + HttpUtility.JavaScriptStringEncode(workFormType.Name) + "'," +
                            "description:'" + HttpUtility.JavaScriptStringEncode(workFormType.description) + "'," +
                            "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFormType.Remarks) + "',";

                    string DelFlag = "0";
                    if (workFormType.DelFlag)
                        DelFlag = "1";
                    json += "DelFlag:'" + DelFlag + "'";

                    json += "}";

                    output += json;
                    if (i < workFormTypes.Count - 1)
                    {
                        output += ",";
                    }
                }
            }
            // Example: with entries A, B, C and C deleted, the loop produces "{A},{B}," and the
            // trim leaves "{A},{B}".
            return output.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Existing types take Name, description, Remarks and DelFlag from the posted model, while
        /// new ones are saved as posted. Any exception returns Success=false with its message.
        /// </summary>
        public JsonResult Save(WorkFormType workFormType)
        {
            WorkFormType wt = new WorkFormType();
            try
            {
                if (workFormType.ID > 0)
                {
                    wt = WorkFormTypeService.Get(workFormType.ID);
                    // A delete is refused while any form still uses the type, and the refusal
                    // happens before fields are copied, so nothing changes.
                    if (workFormType.DelFlag)
                    {
                        if (wt.WorkForms.Count > 0)
                        {
                            LoginResultDTO result1 = new LoginResultDTO();
                            result1.Success = false;
                            result1.Message = "尚有表单在使用该类型，不能删除";
                            result1.ReturnUrl = "";
                            return Json(result1);
                        }
                    }
                    wt.Name = workFormType.Name;
                    wt.description = workFormType.description;
                    wt.Remarks = workFormType.Remarks;
                    wt.DelFlag = workFormType.DelFlag;
                }
                else
                {
                    wt = workFormType;
                }
                WorkFormTypeService.SaveOrUpdate(wt);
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
        /// NonAction means this public helper cannot be called as a URL.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {

            FileInfo TheFile = new FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // UTF-8 URL encoding keeps non-ASCII file names intact in the header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + System.Web.HttpUtility.UrlEncode(TheFile.Name, System.Text.Encoding.UTF8));
            //增加文件头
            HttpContext.Response.AddHeader("Content-Length", TheFile.Length.ToString());
            //写文件
            HttpContext.Response.WriteFile(TheFile.FullName);
            // The response is flushed before the temporary file is deleted. Clearing afterwards
            // and calling CompleteRequest keep any later output out of the download.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            HttpContext.ApplicationInstance.CompleteRequest();
        }
    }
}
