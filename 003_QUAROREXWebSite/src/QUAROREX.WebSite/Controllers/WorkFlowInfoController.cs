/*
 * Serves the workflow-parameter (WorkFlowInfo) screens. It has views for listing and editing, text
 * endpoints that build grid data as JavaScript object literals of the form {Rows:[...]}, JSON save
 * and publish actions, and an Excel export. Both services are assigned through properties and are
 * dereferenced by the data actions. Save gives each new record the next version number for its
 * workflow, and publishWorkFlowInfo copies a record's version onto its parent WorkFlow. Print
 * writes a temporary .xlsx under ~/File, and downloadfile streams it to the client, deletes it and
 * ends the request.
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
    public class WorkFlowInfoController : Controller
    {
        private IWorkFlowInfoService m_WorkFlowInfoService;
        private IWorkFlowService m_WorkFlowService;
        /// <summary>
        /// Print logs export failures through this logger before rethrowing.
        /// </summary>
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(WorkFlowInfoController));

        /// <summary>
        /// Both service properties are set from outside the controller, and the actions use them
        /// without null checks, so they must be assigned before a request runs.
        /// </summary>
        public IWorkFlowInfoService WorkFlowInfoService
        {
            get { return m_WorkFlowInfoService; }
            set { m_WorkFlowInfoService = value; }
        }



        public IWorkFlowService WorkFlowService
        {
            get { return m_WorkFlowService; }
            set { m_WorkFlowService = value; }
        }

        public void Print()
        {
            try
            {
                // A timestamp to the second plus a GUID without hyphens keeps concurrent exports
                // from colliding on the same file name.
                string fileNameXLS = DateTime.Now.ToString("yyyyMMddHHmmss")
                                    + Guid.NewGuid().ToString("N"); //出来结果的前半部分
                string path = Server.MapPath("~/File/" + "WorkFlowInfo" + "_"
                            + "Temp_XLS" + fileNameXLS + ".xlsx");
                DataTable myTable = new DataTable();
                string StrSql = "select * from WorkFlowInfo WHERE DelFlag=0";
                // Only the first table of the returned DataSet is used; every undeleted row with
                // all its columns goes into the sheet.
                myTable = WorkFlowInfoService.FindIDataSetTBySql(StrSql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(myTable, path);
                // downloadfile writes the whole response and deletes the temporary file, so Print
                // itself returns nothing.
                downloadfile(path);
            }
            catch (Exception e)
            {
                // Only the message is logged, then the exception is rethrown so the request still
                // fails.
                log.Error("导出WorkFlowInfo数据错误:" + e.Message);
                throw;
            }
        }

        /*------------------------------------------流程参数-------------------------------------------*/
        public ActionResult Index(String WorkFlowID, String version)
        {

            this.ViewData["WorkFlowID"] = WorkFlowID;
            this.ViewData["version"] = version;
            return View();
        }
        public ActionResult Update(String ID, String type, String WorkFlowID)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            ViewData["WorkFlowID"] = WorkFlowID;
            WorkFlowInfo wi = new WorkFlowInfo();
            // An empty ID means a new record, and a default object with ID 0 goes to the view. A
            // null ID is not equal to "" and takes the lookup branch, where Convert.ToInt32(null)
            // gives 0.
            if (ID != "")
            {
                try
                {
                    wi = WorkFlowInfoService.Get(Convert.ToInt32(ID));
                }
                catch (Exception e)
                {
                    // A non-numeric ID or a failed lookup leaves wi as the fresh object, so the
                    // view sees ID 0 just as when creating.
                    wi.ID = 0;
                }
            }
            else
            {
                wi.ID = 0;
            }
            ViewData["workFlowInfo"] = wi;
            return View();
        }
        /// <summary>
        /// TryParse leaves workFlowId at 0 for a missing or non-numeric WorkFlowID, so the query
        /// then filters on WorkFlowID=0.
        /// </summary>
        public string getRootWorkFlowInfos(String WorkFlowID, String version)
        {
            string output = "{Rows:[";
            int workFlowId;
            int.TryParse(WorkFlowID, out workFlowId);
            IList workFlowInfos = WorkFlowInfoService.FindIListTByHql("FROM WorkFlowInfo WHERE  DelFlag=0 AND WorkFlowID=" + workFlowId);
            // version must not be null, because childWorkFlowInfos calls version.Equals for every
            // undeleted record.
            output += childWorkFlowInfos(workFlowInfos, version);
            output += "]}";
            return output;
        }
        /// <summary>
        /// Each undeleted WorkFlowInfo becomes an object literal with single-quoted,
        /// JavaScript-escaped strings, and the literals are joined by commas. The caller wraps the
        /// result in {Rows:[...]}.
        /// </summary>
        public string childWorkFlowInfos(IList workFlowInfos, String version)
        {
            string output = "";
            for (int i = 0; i < workFlowInfos.Count; i++)
            {
                WorkFlowInfo workFlowInfo = (WorkFlowInfo)workFlowInfos[i];
                // Deleted records are skipped here, so the DelFlag written below is always '0' for
                // emitted rows.
                if (!workFlowInfo.DelFlag)
                {
                    string json = "{";
                    json += "ID:" + workFlowInfo.ID + ",";
                    json += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.Name) + "',";
                    // The WorkFlow key is left out entirely when the record has no parent
                    // workflow.
                    if (workFlowInfo.WorkFlow != null)
                        json += "WorkFlow:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.WorkFlow.Name) + "',";
                    json += "description:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.description) + "',";
                    // The record whose version matches the requested one gets the in-use marker
                    // appended. For example, version "3" and record version 3 give '3[使用中]'.
                    if (version.Equals(workFlowInfo.version.ToString()))
                        json += "version:'" + workFlowInfo.version + "[使用中]',";
                    else
                        json += "version:'" + workFlowInfo.version + "',";
                    json += "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.Remarks) + "',";
                    string DelFlag = "0";
                    if (workFlowInfo.DelFlag)
                        DelFlag = "1";
                    json += "DelFlag:'" + DelFlag + "'";
                    json += "}";

                    output += json;
                    // A comma follows every record that is not last by index, even when all later
                    // records are skipped.
                    if (i < workFlowInfos.Count - 1)
                    {
                        output += ",";
                    }
                }
            }
            // Example: with three records and the third deleted, the loop builds "{A},{B}," and
            // TrimEnd leaves "{A},{B}".
            return output.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// For an existing ID, only Name, description, Remarks and DelFlag are taken from the
        /// posted model, and version and the workflow link stay as stored. Any exception becomes
        /// Success=false carrying the exception message.
        /// </summary>
        public JsonResult Save(WorkFlowInfo workFlowInfo)
        {
            WorkFlowInfo wi = new WorkFlowInfo();
            try
            {
                if (workFlowInfo.ID > 0)
                {
                    wi = WorkFlowInfoService.Get(workFlowInfo.ID);
                    wi.Name = workFlowInfo.Name;
                    wi.description = workFlowInfo.description;
                    wi.Remarks = workFlowInfo.Remarks;
                    wi.DelFlag = workFlowInfo.DelFlag;
                }
                else
                {
                    // A new record is the posted object itself, with its parent WorkFlow attached
                    // from WorkFlowID before saving.
                    wi = workFlowInfo;
                    wi.WorkFlow = WorkFlowService.Get(wi.WorkFlowID);
                    int version = 1;
                    String StrSql = "";
                    // WorkFlowID 0 stands for records without a workflow and is matched with IS
                    // NULL. Both queries consider only undeleted top-level rows (PID IS NULL) and
                    // take the one with the highest version.
                    if (workFlowInfo.WorkFlowID == 0)
                        StrSql = "SELECT id,version FROM WorkFlowInfo WHERE DelFlag=0 AND WorkFlowID IS NULL AND PID IS NULL ORDER BY version desc LIMIT 1";
                    else
                        StrSql = "SELECT id,version FROM WorkFlowInfo WHERE DelFlag=0 AND WorkFlowID =" + workFlowInfo.WorkFlowID
                               + " AND PID IS NULL ORDER BY version desc LIMIT 1";
                    IList list = WorkFlowService.FindIListTBySql(StrSql);
                    if (list.Count > 0)
                    {
                        object[] o = (object[])list[0];
                        // Column 1 of the row is version, so a newest version of 2 gives 3. With
                        // no matching rows the version stays 1.
                        version = (Int32)o[1] + 1;
                    }
                    wi.version = version;
                }
                WorkFlowInfoService.SaveOrUpdate(wi);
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
        /// NonAction keeps this public method from being reachable as a URL.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {

            FileInfo TheFile = new FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            // Clearing drops anything already buffered, so only the file bytes are sent.
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The file name is URL-encoded with UTF-8 so non-ASCII characters survive in the
            // header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + System.Web.HttpUtility.UrlEncode(TheFile.Name, System.Text.Encoding.UTF8));
            //增加文件头
            HttpContext.Response.AddHeader("Content-Length", TheFile.Length.ToString());
            //写文件
            HttpContext.Response.WriteFile(TheFile.FullName);
            // The flush comes before the delete so the contents are already written out when the
            // temporary file is removed.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            // Clearing again and completing the request keep the rest of the pipeline from
            // appending output after the file.
            HttpContext.Response.Clear();
            HttpContext.ApplicationInstance.CompleteRequest();
        }

        //---------------------------编辑界面----------------------------
        public string getWorkFlowInfosByWorkFlow(string ID)
        {
            // An empty ID returns an empty string, not an empty {Rows:[]}.
            if ("".Equals(ID))
            {
                return "";
            }
            // Convert.ToInt32 throws FormatException for a non-numeric ID, and this method does
            // not catch it.
            WorkFlow workFlow = WorkFlowService.Get(Convert.ToInt32(ID));
            if (workFlow != null)
                return childWorkFlow(workFlow);
            else
                return "";
        }
        /// <summary>
        /// Returns {Rows:[]} for a null workflow or for one with no infos.
        /// </summary>
        public string childWorkFlow(QUAROREX.Model.WorkFlow workFlow)
        {
            string output = "{Rows:[";
            if (workFlow != null)
            {
                if (workFlow.WorkFlowInfos.Count > 0)
                {
                    output += childWorkFlowInfosD(workFlow.WorkFlowInfos);
                }
            }
            output += "]}";
            return output;
        }
        /// <summary>
        /// Serialises like childWorkFlowInfos, but over the typed collection and with no version
        /// field or in-use marker.
        /// </summary>
        public string childWorkFlowInfosD(IList<WorkFlowInfo> workFlowInfos)
        {
            string output = "";
            for (int i = 0; i < workFlowInfos.Count; i++)
            {
                WorkFlowInfo workFlowInfo = workFlowInfos[i];
                if (!workFlowInfo.DelFlag)
                {
                    string json = "{";
                    json += "ID:" + workFlowInfo.ID + ",";
                    json += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.Name) + "'," +
                            "description:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.description) + "'," +
                            "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.Remarks) + "',";
                    if (workFlowInfo.WorkFlow != null)
                    {
                        json += "WorkFlow:'" + HttpUtility.JavaScriptStringEncode(workFlowInfo.WorkFlow.Name) + "',";
                    }
                    string DelFlag = "0";
                    if (workFlowInfo.DelFlag)
                        DelFlag = "1";
                    json += "DelFlag:'" + DelFlag + "'";

                    json += "}";

                    output += json;
                    if (i < workFlowInfos.Count - 1)
                    {
                        output += ",";
                    }
                }
            }
            return output.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        //---------------------------发布界面----------------------------

        public string getRootWorkFlows(String WorkFlowID)
        {
            string output = "{Rows:[";
            int workFlowId;
            int.TryParse(WorkFlowID, out workFlowId);
            // The query matches at most the undeleted workflow with this ID, and a failed TryParse
            // searches for ID=0.
            IList workFlows = WorkFlowService.FindIListTByHql("FROM WorkFlow WHERE  DelFlag=0 AND ID=" + workFlowId);
            output += childWorkFlows(workFlows);
            output += "]}";
            return output;
        }

        /// <summary>
        /// Uses the same skip, comma and TrimEnd handling as the info lists.
        /// </summary>
        public string childWorkFlows(IList workFlows)
        {
            string output = "";
            for (int i = 0; i < workFlows.Count; i++)
            {
                WorkFlow workFlow = (WorkFlow)workFlows[i];
                if (!workFlow.DelFlag)
                {
                    string json = "{";
                    json += "ID:" + workFlow.ID + ",";
                    json += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlow.Name) + "'," +
                            "description:'" + HttpUtility.JavaScriptStringEncode(workFlow.description) + "'," +
                            "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlow.Remarks) + "',";
                    string DelFlag = "0";
                    if (workFlow.DelFlag)
                        DelFlag = "1";
                    json += "DelFlag:'" + DelFlag + "'";

                    json += "}";

                    output += json;
                    if (i < workFlows.Count - 1)
                    {
                        output += ",";
                    }
                }
            }
            return output.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }
        /// <summary>
        /// Publishing copies the info's version onto its parent WorkFlow and saves that workflow.
        /// </summary>
        public JsonResult publishWorkFlowInfo(string ID)
        {
            // The conversion and lookup are outside the try, so a non-numeric ID throws instead of
            // producing a failure result.
            WorkFlowInfo workFlowInfo = WorkFlowInfoService.Get(Convert.ToInt32(ID));
            WorkFlow workFlow = workFlowInfo.WorkFlow;
            if (workFlow != null)
            {
                workFlow.version = workFlowInfo.version;
                try
                {
                    WorkFlowService.SaveOrUpdate(workFlow);
                    LoginResultDTO result = new LoginResultDTO();
                    result.Success = true;
                    result.Message = "成功";
                    result.ReturnUrl = "";
                    return Json(result);
                }
                catch (Exception e)
                {
                    LoginResultDTO result = new LoginResultDTO();
                    result.Success = false;
                    result.Message = "失败:" + e.Message;
                    result.ReturnUrl = "";
                    return Json(result);
                }
            }
            else
            {
                // This branch is reached when the info has no parent workflow, and the message
                // reports the ID that was given.
                LoginResultDTO result = new LoginResultDTO();
                result.Success = false;
                result.Message = "ID为[" + ID + "]的流程不存在";
                result.ReturnUrl = "";
                return Json(result);
            }
        }
    }
}
