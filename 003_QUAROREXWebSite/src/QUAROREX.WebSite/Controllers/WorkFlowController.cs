/*
 * Backs the workflow admin and my-workflow pages. Grid endpoints return JavaScript-style Rows
 * literals for workflows, workflow types and work forms, either for root records or for those
 * under one type or form, and drop records with DelFlag set. Update and Save load and persist a
 * WorkFlow, resolving its WorkFlowType and WorkForm from posted IDs; publishWorkFlow toggles its
 * Status; Print exports workflows with DelFlag=0 as a temporary .xlsx that downloadfile streams.
 * ShowMyFlow and ShowAllFlows query approval rows by SQL and pass them to getWorkFlowsStrBySql,
 * which also looks up the newest approval per DataID. The four service properties must be assigned
 * before any action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using QUAROREX.Service.IService;
using QUAROREX.Model;
using QUAROREX.Tool;
using System.Collections;
using System.IO;
using System.Data;
using log4net;
namespace QUAROREX.WebSite.Controllers
{
    public class WorkFlowController : Controller
    {
        /// <summary>
        /// In this class the four service fields are assigned only through their property setters,
        /// and the actions dereference them without null checks.
        /// </summary>
        private IWorkFlowService workFlowService;

        public IWorkFlowService WorkFlowService
        {
            get { return workFlowService; }
            set { workFlowService = value; }
        }

        private IWorkFlowTypeService workFlowTypeService;

        public IWorkFlowTypeService WorkFlowTypeService
        {
            get { return workFlowTypeService; }
            set { workFlowTypeService = value; }
        }

        private IWorkFlowApproveService workFlowApproveService;

        public IWorkFlowApproveService WorkFlowApproveService
        {
            get { return workFlowApproveService; }
            set { workFlowApproveService = value; }
        }

        private IWorkFormService workFormService;

        public IWorkFormService WorkFormService
        {
            get { return workFormService; }
            set { workFormService = value; }
        }

        //WorkFlow
        public void Print()
        {
            try
            {
                // A timestamp plus a GUID gives each export its own temporary file name under
                // ~/File, so parallel exports do not collide.
                string datetime = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string file = Server.MapPath("~/File/WorkFlow_Temp_XLS" + datetime + ".xlsx");
                DataTable dt = new DataTable();
                string sql = "select * from WorkFlow WHERE DelFlag=0";
                // Only the first table is exported, and the query leaves out workflows with
                // DelFlag set.
                dt = WorkFlowService.getWorkFlowsToDataTable(sql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt, file);
                // downloadfile writes the workbook into this response and deletes it, so Print
                // returns void.
                downloadfile(file);
            }
            catch (Exception e)
            {
                log.Error("导出WorkFlow数据错误:" + e.Message);
                // The error is logged, then rethrown with its original stack.
                throw;
            }
        }


        //log记录
        ILog log = log4net.LogManager.GetLogger(typeof(WorkFlowController));

        // GET: /WorkFlow/

        public ActionResult Index()
        {
            return View();
        }
        // GET: /WorkFlow/Update/5

        public ActionResult Update(string ID, String type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;

            WorkFlow workFlow = new WorkFlow();
            WorkFlowType workFlowType = new WorkFlowType();
            WorkForm workForm = new WorkForm();
            // An empty ID gives the view blank objects and workflow ID 0 for a new record.
            // Otherwise the workflow and its linked type and form are loaded. If anything in that
            // chain throws, the catch keeps whatever was already assigned and forces the workflow
            // ID to 0.
            if (ID != "")
            {
                try
                {
                    workFlow = this.WorkFlowService.Get(Convert.ToInt32(ID));
                    workFlowType = workFlow.WorkFlowType;
                    workForm = workFlow.WorkForm;
                }
                catch (Exception ex)
                {
                    // If Get returned null, the dereference on the following line threw and landed
                    // here with workFlow still null, so a fresh instance is created before its ID
                    // is set.
                    if (workFlow == null) workFlow = new WorkFlow();//没有这个ID
                    workFlow.ID = 0;
                }

            }
            else
            {
                workFlow.ID = 0;
            }
            ViewData["workFlow"] = workFlow;
            ViewData["WorkFlowType"] = workFlowType;
            ViewData["WorkForm"] = workForm;

            return View();
        }

        //根据根回流程定义
        public string getRootWorkFlows()
        {
            // The root list arrives as a non-generic IList, so this call resolves to the
            // childWorkFlows(IList) overload, not the IList<WorkFlow> one further down.
            string str = "{Rows:[";
            IList workFlows = this.WorkFlowService.getRootWorkFlows();
            str += this.childWorkFlows(workFlows);
            str += "]}";
            return str;
        }

        //获取子流程定义
        public string childWorkFlows(IList workFlows)
        {
            string str = "";
            // Workflows with DelFlag set are skipped, and a trailing comma left by a skipped last
            // entry is trimmed at the end. WorkFlowType is written only when a type is linked.
            // Status is written as one of two fixed labels. version is written as the number when
            // above zero, for example version:'2', and as a fixed placeholder label for 0 or less.
            for (int i = 0; i < workFlows.Count; i++)
            {
                WorkFlow wf = (WorkFlow)workFlows[i];
                if (!wf.DelFlag)
                {
                    string st = "{";
                    st += "ID:" + wf.ID + ",";
                    st += "Name:'" + HttpUtility.JavaScriptStringEncode(wf.Name) + "',";
                    if (wf.WorkFlowType != null)
                        st += "WorkFlowType:'" + HttpUtility.JavaScriptStringEncode(wf.WorkFlowType.Name) + "',";
                    st += "description:'" + HttpUtility.JavaScriptStringEncode(wf.description) + "',";
                    if (wf.Status)
                        st += "Status:'已发布',";
                    else
                        st += "Status:'未发布',";

                    if (wf.version > 0)
                    {
                        st += "version:'" + wf.version + "',";
                    }
                    else
                    {
                        st += "version:'未设置',";
                    }
                    st += "Remarks:'" + HttpUtility.JavaScriptStringEncode(wf.Remarks) + "',";
                    String isDel = "0";
                    if (wf.DelFlag)
                        isDel = "1";
                    st += "DelFlag:'" + isDel + "'";
                    st += "}";
                    str += st;
                    if (i < workFlows.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        // Post: /WorkFlow/Save

        public JsonResult Save(WorkFlow workFlow)
        {
            WorkFlow wf = new WorkFlow();
            try
            {
                // An ID above zero edits the stored workflow: editable fields are copied, and the
                // type and form entities are fetched again from the posted IDs so that both the
                // references and the ID columns match. Otherwise the posted object is saved as new
                // after its type and form references are resolved; its WorkFormID stays as posted.
                if (workFlow.ID > 0)
                {
                    wf = this.WorkFlowService.Get(workFlow.ID);
                    wf.Name = workFlow.Name;
                    wf.description = workFlow.description;
                    wf.Remarks = workFlow.Remarks;
                    wf.DelFlag = workFlow.DelFlag;
                    wf.WorkFlowType = this.WorkFlowTypeService.Get(workFlow.WorkFlowTypeID);
                    wf.WorkFlowTypeID = workFlow.WorkFlowTypeID;
                    wf.WorkFormID = workFlow.WorkFormID;
                    wf.WorkForm = this.WorkFormService.Get(workFlow.WorkFormID);
                }
                else
                {
                    wf = workFlow;
                    wf.WorkFlowType = this.WorkFlowTypeService.Get(workFlow.WorkFlowTypeID);
                    wf.WorkFlowTypeID = workFlow.WorkFlowTypeID;
                    wf.WorkForm = this.WorkFormService.Get(workFlow.WorkFormID);
                }
                this.WorkFlowService.SaveOrUpdate(wf);
                LoginResultDTO result = new LoginResultDTO();
                result.Success = true;
                result.Message = "成功";
                result.ReturnUrl = "";
                return Json(result);
            }
            catch (Exception ex)
            {
                // Any failure in loading, resolving or saving becomes a Success=false JSON body
                // with the exception message.
                LoginResultDTO result = new LoginResultDTO();
                result.Success = false;
                result.Message = ex.Message;
                result.ReturnUrl = "";
                return Json(result);
            }
        }

        // Dowfilename

        [NonAction]
        public void downloadfile(string s_path)
        {
            System.IO.FileInfo FileInfo = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            // Clear discards buffered output so the workbook bytes are the entire body.
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FileInfo.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", FileInfo.Length.ToString());
            HttpContext.Response.WriteFile(FileInfo.FullName);
            // Flush pushes the file to the client before the temporary copy is deleted just below.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            // CompleteRequest skips the rest of the pipeline after the download is sent.
            HttpContext.ApplicationInstance.CompleteRequest();
        }

        //根据分类获取

        public string getWorkFlowsByWorkFlowType(string ID)
        {
            // An empty ID returns an empty string, not an empty Rows literal, and so does a type
            // that Get does not find. A non-numeric ID makes Convert.ToInt32 throw.
            if ("".Equals(ID))
            {
                return "";
            }
            WorkFlowType workFlowType = this.WorkFlowTypeService.Get(Convert.ToInt32(ID));
            if (workFlowType != null)
                return childWorkFlowType(workFlowType);
            return "";
        }
        public string childWorkFlowType(WorkFlowType workFlowType)
        {
            // Always returns a Rows wrapper; the array stays empty when the type has no workflows.
            string str = "{Rows:[";
            if (workFlowType != null)
            {
                if (workFlowType.WorkFlows.Count > 0)
                {
                    // childWorkFlowsD writes Status, version and the type name, the same columns
                    // as the root workflow grid.
                    str += childWorkFlowsD(workFlowType.WorkFlows);
                }
            }
            str += "]}";
            return str;
        }

        //分类子
        public string childWorkFlowsD(IList<WorkFlow> workFlows)
        {
            string str = "";
            // Entries with DelFlag set are skipped, and the TrimEnd below removes a comma left
            // behind when the last entries were skipped.
            for (int i = 0; i < workFlows.Count; i++)
            {
                WorkFlow workFlow = workFlows[i];
                if (!workFlow.DelFlag)
                {
                    string st = "{";
                    st += "ID:" + workFlow.ID + ",";
                    st += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlow.Name) + "',";
                    st += "description:'" + HttpUtility.JavaScriptStringEncode(workFlow.description) + "',";
                    if (workFlow.Status)
                        st += "Status:'已发布',";
                    else
                        st += "Status:'未发布',";
                    if (workFlow.version > 0)
                    {
                        st += "version:'" + workFlow.version + "',";
                    }
                    else
                    {
                        st += "version:'未设置',";
                    }
                    st += "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlow.Remarks) + "',";
                    if (workFlow.WorkFlowType != null)
                    {
                        st += "WorkFlowType:'" + HttpUtility.JavaScriptStringEncode(workFlow.WorkFlowType.Name) + "',";
                    }
                    String isDel = "0";
                    if (workFlow.DelFlag)
                        isDel = "1";
                    st += "DelFlag:'" + isDel + "'";
                    st += "}";
                    str += st;
                    if (i < workFlows.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        // 根据根回流程分类

        public string getRootWorkFlowTypes()
        {
            string str = "{Rows:[";
            // Root workflow types are turned into the same Rows literal shape as the workflow
            // grid, with their own column set.
            IList workFlowTypes = this.WorkFlowTypeService.getRootWorkFlowTypes();
            str += this.childWorkFlowTypes(workFlowTypes);
            str += "]}";
            return str;
        }

        //获取流程分类
        public string childWorkFlowTypes(IList workFlowTypes)
        {
            // Types with DelFlag set are skipped. Each kept type writes ID, Name, description,
            // Remarks and DelFlag, with string fields JavaScript-escaped.
            string str = "";
            for (int i = 0; i < workFlowTypes.Count; i++)
            {
                WorkFlowType workFlowType = (WorkFlowType)workFlowTypes[i];
                if (!workFlowType.DelFlag)
                {
                    string st = "{";
                    st += "ID:" + workFlowType.ID + ",";
                    st += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlowType.Name) + "',";
                    st += "description:'" + HttpUtility.JavaScriptStringEncode(workFlowType.description) + "',";
                    st += "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlowType.Remarks) + "',";
                    String isDel = "0";
                    if (workFlowType.DelFlag)
                        isDel = "1";
                    st += "DelFlag:'" + isDel + "'";
                    st += "}";
                    str += st;
                    if (i < workFlowTypes.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }


        // 发布流程

        public JsonResult publishWorkFlow(string ID)
        {
            // Publishing is a toggle: a published workflow becomes unpublished and an unpublished
            // one becomes published, and the new state is then saved.
            WorkFlow wf = this.WorkFlowService.Get(Convert.ToInt32(ID));
            if (wf != null)
            {
                if (wf.Status)
                {
                    wf.Status = false;
                }
                else
                {
                    wf.Status = true;
                }
                try
                {
                    this.WorkFlowService.SaveOrUpdate(wf);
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
                    result.Message = "失败:" + ex.Message;
                    result.ReturnUrl = "";
                    return Json(result);
                }
            }
            else
            {
                // A workflow that Get does not find is reported as Success=false, with the
                // requested ID echoed in the message.
                LoginResultDTO result = new LoginResultDTO();
                result.Success = false;
                result.Message = "ID为[" + ID + "]的流程不存在";
                result.ReturnUrl = "";
                return Json(result);
            }
        }


        //根据工作表单查询

        public string getWorkFlowsByWorkForm(string ID)
        {
            // Same contract as getWorkFlowsByWorkFlowType: an empty ID or a missing form yields an
            // empty string, and a non-numeric ID throws in Convert.ToInt32.
            if ("".Equals(ID))
            {
                return "";
            }
            WorkForm workForm = this.WorkFormService.Get(Convert.ToInt32(ID));
            if (workForm != null)
                return childWorkForm(workForm);
            return "";
        }
        public string childWorkForm(WorkForm workForm)
        {
            string str = "{Rows:[";
            if (workForm != null)
            {
                if (workForm.WorkFlows.Count > 0)
                {
                    // Which childWorkFlows overload runs depends on the static type of WorkFlows.
                    // The IList<WorkFlow> variant writes the form name instead of Status and
                    // version.
                    str += childWorkFlows(workForm.WorkFlows);
                }
            }
            str += "]}";
            return str;
        }
        //表单子流程
        public string childWorkFlows(IList<WorkFlow> workFlows)
        {
            string str = "";
            for (int i = 0; i < workFlows.Count; i++)
            {
                WorkFlow workFlow = workFlows[i];
                if (!workFlow.DelFlag)
                {
                    string st = "{";
                    st += "ID:" + workFlow.ID + ",";
                    st += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlow.Name) + "',";
                    st += "description:'" + HttpUtility.JavaScriptStringEncode(workFlow.description) + "',";
                    st += "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlow.Remarks) + "',";
                    if (workFlow.WorkForm != null)
                    {
                        st += "WorkForm:'" + HttpUtility.JavaScriptStringEncode(workFlow.WorkForm.Name) + "',";
                    }
                    String isDel = "0";
                    if (workFlow.DelFlag)
                        isDel = "1";
                    st += "DelFlag:'" + isDel + "'";
                    st += "}";
                    str += st;
                    if (i < workFlows.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /**************
         * 根据工作表单查询
         * */
        public string getRootWorkForms()
        {
            string str = "{Rows:[";
            // Root work forms become a Rows literal with ID, Name, description, Remarks and
            // DelFlag per form.
            IList workForms = this.WorkFormService.getRootWorkForms();
            str += this.childWorkForms(workForms);
            str += "]}";
            return str;
        }

        //获取表单
        public string childWorkForms(IList workForms)
        {
            string str = "";
            // Forms with DelFlag set are left out, and the trailing comma they may leave is
            // trimmed.
            for (int i = 0; i < workForms.Count; i++)
            {
                WorkForm workForm = (WorkForm)workForms[i];
                if (!workForm.DelFlag)
                {
                    string st = "{";
                    st += "ID:" + workForm.ID + ",";
                    st += "Name:'" + HttpUtility.JavaScriptStringEncode(workForm.Name) + "',";
                    st += "description:'" + HttpUtility.JavaScriptStringEncode(workForm.description) + "',";
                    st += "Remarks:'" + HttpUtility.JavaScriptStringEncode(workForm.Remarks) + "',";
                    String isDel = "0";
                    if (workForm.DelFlag)
                        isDel = "1";
                    st += "DelFlag:'" + isDel + "'";
                    st += "}";
                    str += st;
                    if (i < workForms.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }



        /**************
         * 我的工作流后台方法
         * 
         * */

        //我的流程

        public ActionResult MyFlow()
        {
            // Workflow types with DelFlag=0 are handed to the view as a plain IList.
            IList WorkFlowTypes = this.WorkFlowTypeService.FindIListTByHql("FROM WorkFlowType WHERE DelFlag=0");
            ViewData["WorkFlowType"] = WorkFlowTypes;
            return View();
        }

        //显示WorkFlow分类
        public ActionResult ShowMyFlow()
        {
            string workFlowStr = "";
            IList iList = new ArrayList();
            // The user comes from the ID value of the User cookie. TryParse ensures that only a
            // number is concatenated into the query. A missing or non-numeric cookie leaves
            // WorkFlowStr empty.
            HttpCookie user = Request.Cookies["User"];
            long userId;
            if (user != null && long.TryParse(user["ID"], out userId))
            {
                //根据用户查询
                string sql = "select distinct a.OverFlag OverFlag_,a.BeginTime BeginTime_,a.EndTime EndTime_,a.Title Title_,a.DataID DataID_," +
                    "c.Name Name_,d.Name type_,c.ID WorkFlowID_,a.WorkFlowInfoID from WorkFlowApprove a inner join WorkFlowInfo b on " +
                    "a.WorkFlowInfoID=b.ID inner join WorkFlow c on b.WorkFlowID=c.ID inner join WorkFlowType d " +
                    "on c.WorkFlowTypeID=d.id where  a.DelFlag=0 and (a.SubUserID=" + userId + " or a.RegUserID=" + userId + ")";
                // Each result row is an object[] in select order: OverFlag, BeginTime, EndTime,
                // Title, DataID, workflow name, type name, WorkFlow ID, WorkFlowInfoID.
                // childWorkFlowsStrBySql reads them by those indexes, so that order must stay in
                // sync. A row matches when the user is either SubUserID or RegUserID on the
                // approval.
                iList = this.WorkFlowApproveService.FindIListTBySql(sql);
                if (iList.Count > 0)
                    workFlowStr = getWorkFlowsStrBySql(iList);
            }
            ViewData["WorkFlowStr"] = workFlowStr;
            return View();
        }

        //显示查询所有工作流信息

        public ActionResult ShowAllFlows()
        {
            // This is the ShowMyFlow select without the user filter, so every approval with
            // DelFlag=0 is listed. distinct collapses rows that match on all selected columns.
            string sql = "select distinct a.OverFlag OverFlag_,a.BeginTime BeginTime_,a.EndTime EndTime_,a.Title Title_,a.DataID DataID_," +
                    "c.Name Name_,d.Name type_,c.ID WorkFlowID_,a.WorkFlowInfoID from WorkFlowApprove a inner join WorkFlowInfo b on " +
                    "a.WorkFlowInfoID=b.ID inner join WorkFlow c on b.WorkFlowID=c.ID inner join WorkFlowType d " +
                    "on c.WorkFlowTypeID=d.id where  a.DelFlag=0 ";
            IList iList = this.WorkFlowApproveService.FindIListTBySql(sql);
            string list = "";
            if (iList.Count > 0)
                list = getWorkFlowsStrBySql(iList);
            ViewData["WorkFlowStr"] = list;
            return View();
        }

        //根据SQL的信息返回字符串
        public string getWorkFlowsStrBySql(IList list)
        {
            // Wraps the per-row entries in the same {Rows:[...]} literal the grid endpoints use.
            string str = "{Rows:[";
            str += childWorkFlowsStrBySql(list);
            str += "]}";
            return str;
        }

        //根据SQL的信息返回字符串
        public string childWorkFlowsStrBySql(IList list)
        {
            string str = "";
            // For each row, a second query fetches approvals sharing its DataID, ordered newest
            // first by numeric ID, and the first result supplies ID_. Single quotes in DataID are
            // doubled so the value stays inside the HQL string literal. A row with no matching
            // approval is left out. The loop issues one extra query per row.
            foreach (object[] objs in list)
            {
                IList list2 = new ArrayList();
                list2 = this.WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove w WHERE w.DataID='" + ((String)objs[4] ?? "").Replace("'", "''") + "' " +
                "order by cast(w.ID as int) desc ");
                if (list2.Count > 0)
                {
                    WorkFlowApprove app = (WorkFlowApprove)list2[0];
                    string st = "{";
                    // objs[0] must unbox to bool, and true and false map to two fixed labels.
                    // BeginTime and EndTime use their default string form, and a null one
                    // concatenates as empty.
                    st += "OverFlag_:'" + ((bool)objs[0] ? "结束" : "办理中") + "',";
                    st += "BeginTime_:'" + objs[1] + "',";
                    st += "EndTime_:'" + objs[2] + "',";
                    st += "Title_:'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(objs[3])) + "',";
                    st += "DataID_:'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(objs[4])) + "',";
                    st += "Name_:'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(objs[5])) + "',";
                    st += "type_:'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(objs[6])) + "',";
                    st += "WorkFlowID_:'" + objs[7] + "',";
                    st += "WorkFlowInfoID:'" + objs[8] + "',";
                    st += "ID_:'" + app.ID + "'";
                    st += "}";
                    str += st;
                    // Every kept entry gets a trailing comma. TrimEnd removes the last one, and
                    // with no entries the result is an empty string.
                    str += ",";
                }
            }
            str = str.TrimEnd(',');//没有记录时为空
            return str;
        }
    }
}
