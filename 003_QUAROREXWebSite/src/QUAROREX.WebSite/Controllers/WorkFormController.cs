/*
 * Serves the work-form screens: lists forms and form types, edits a form's metadata, exports all
 * non-deleted forms as a spreadsheet download, saves a form's designed HTML, and displays or
 * stores data entered into a form that is bound to a workflow. List endpoints build their output
 * by string concatenation in the shape {Rows:[{ID:1,Name:'x',...}]}, a JavaScript object literal
 * with unquoted keys and single-quoted values rather than strict JSON. SaveInnerHtml turns the
 * designer's field ids into the form's Fields list and, when it decides to, issues a CREATE TABLE
 * for a per-form table named JEWorkForm_<form id>. SaveForm reads that Fields list, checks the
 * table exists in pg_tables, checks the workflow and the user's right to start it, then inserts or
 * updates one row. The services are settable properties that every action reads, and the current
 * user comes from the ID value of the "User" cookie.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using QUAROREX.Model;
using QUAROREX.Service.IService;
using QUAROREX.Tool;
using QUAROREX.Tool.ExcelHelper;
using log4net;
using Newtonsoft.Json.Linq;
using System.Web.Mvc;

namespace QUAROREX.WebSite.Controllers
{
    /// <summary>
    /// The actions identify the user through the ID entry of the "User" cookie. SaveForm is the
    /// only action here that checks whether that cookie is present before reading it.
    /// </summary>
    public class WorkFormController : System.Web.Mvc.Controller
    {
        /// <summary>
        /// Service fields behind the public properties below. Nothing in this class assigns them,
        /// so they must be set from outside before any action runs.
        /// </summary>
        IUserService userService;
        IWorkFlowService workFlowService;
        IWorkFlowInfoService workFlowInfoService;
        IWorkFlowApproveService workFlowApproveService;
        IWorkFormService workFormService;
        IWorkFormTypeService workFormTypeService;
        /// <summary>
        /// Only Print writes to this logger.
        /// </summary>
        private ILog log = LogManager.GetLogger(typeof(WorkFormController));

        /// <summary>
        /// Plain get/set wrapper. The other service properties below follow the same pattern.
        /// </summary>
        public IUserService UserService
        {
            get { return userService; }
            set { userService = value; }
        }
        public IWorkFlowService WorkFlowService
        {
            get { return workFlowService; }
            set { workFlowService = value; }
        }
        public IWorkFlowInfoService WorkFlowInfoService
        {
            get { return workFlowInfoService; }
            set { workFlowInfoService = value; }
        }
        public IWorkFlowApproveService WorkFlowApproveService
        {
            get { return workFlowApproveService; }
            set { workFlowApproveService = value; }
        }
        public IWorkFormService WorkFormService
        {
            get { return workFormService; }
            set { workFormService = value; }
        }
        public IWorkFormTypeService WorkFormTypeService
        {
            get { return workFormTypeService; }
            set { workFormTypeService = value; }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null is returned as null, and string concatenation then turns it into
        /// nothing, so '...' becomes ''.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 导出
        /// 2015-06-05增加
        /// 限前台按钮方式
        /// </summary>
        public void Print()
        {
            // Any failure is logged and rethrown, so the framework still sees the exception.
            try
            {
                // A 14-digit timestamp followed by a 32-character hex GUID gives each export its
                // own temp file name, so simultaneous exports do not overwrite each other.
                string fileVersion = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string newPath = Server.MapPath("~/File/WorkForm_Temp_XLS" + fileVersion + ".xlsx");
                DataTable dt = new DataTable();
                // Raw SQL that is passed to the service unchanged; every column of every
                // non-deleted form is exported.
                string cmdText = "select * from WorkForm WHERE DelFlag=0";
                dt = WorkFormService.getWorkFormsToDataTable(cmdText).Tables[0];
                // Extension method from the Excel helper that writes the DataTable to an .xlsx
                // file at newPath.
                dt.TableToExcelForXLSX(newPath);
                // Streams the file to the client, deletes it and ends the request, which is why
                // Print returns void instead of a view.
                downloadfile(newPath);
            }
            catch (Exception ee)
            {
                log.Error("导出WorkForm数据错误:" + ee.Message);
                throw;
            }
        }

        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// 更新表单的数据
        /// </summary>
        /// <param name="ID">表单的ID</param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ActionResult Update(string ID,string type)
        {
            // ID and type reach the view unchanged; an empty ID means a new form.
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            WorkForm workForm = new WorkForm();
            WorkFormType workFormType = new WorkFormType();
            // A non-empty ID is parsed and loaded. A parse failure, or a missing record (which
            // throws when WorkFormType is read from null), falls into the catch block.
            if (ID != "")
            {
                try
                {
                    workForm = WorkFormService.Get(Convert.ToInt32(ID));
                    workFormType = workForm.WorkFormType;
                }
                catch (Exception)
                {
                    // When the lookup failed, a blank form with ID 0 is used so the view treats
                    // the request as a new form. workFormType then stays a fresh, empty
                    // WorkFormType.
                    if (workForm == null) workForm = new WorkForm();//没有这个ID
                    workForm.ID = 0;
                }
            }
            else
            {
                // ID 0 is how the view and Save tell a new form apart from an existing one.
                workForm.ID = 0;
            }
            ViewData["workForm"] = workForm;
            ViewData["WorkFormType"] = workFormType;
            return View();
        }
        /// <summary>
        /// 树查询，取得全部WorkForms，以以存放正常的WorkForms
        /// </summary>
        /// <returns>以树形结构查询</returns>
        public string getRootWorkForms()
        {
            // The output is wrapped as {Rows:[...]}. With no root forms, or only deleted ones, the
            // result is {Rows:[]}.
            string str = "{Rows:[";
            IList workForms = WorkFormService.getRootWorkForms();
            str += childWorkForms(workForms);
            str += "]}";
            return str;
        }
        /// <summary>
        /// 以树形结构遍历WorkForms，将结果存入字符串返回
        /// </summary>
        /// <param name="workFormRoles">WorkForms列表</param>
        /// <returns>WorkForms列表（树形结构）</returns>
        public string childWorkForms(IList workForms)
        {
            string str = "";
            // Deleted items (DelFlag true) are skipped. A comma is added after each kept item
            // unless it sits at the last index of the list, so skipped items can leave a trailing
            // comma, which TrimEnd removes.
            for (int i = 0; i < workForms.Count; i++)
            {
                // The untyped list is cast item by item; an element that is not a WorkForm throws
                // InvalidCastException.
                WorkForm m = (WorkForm)workForms[i];
                if (m.DelFlag == false)
                {
                    string str1 = "{";
                    str1 += "ID:" + m.ID + ",";
                    // JavaScriptStringEncode escapes quotes and backslashes so a name cannot break
                    // out of its single-quoted value.
                    str1 += "Name:'" + HttpUtility.JavaScriptStringEncode(m.Name) + "',";
                    // The WorkFormType key is left out entirely when the form has no type, so
                    // client code must allow for it to be missing.
                    if (m.WorkFormType != null)
                        str1 += "WorkFormType:'" + HttpUtility.JavaScriptStringEncode(m.WorkFormType.Name) + "',";
                    str1 += "description:'" + HttpUtility.JavaScriptStringEncode(m.description) + "',";
                    str1 += "Remarks:'" + HttpUtility.JavaScriptStringEncode(m.Remarks) + "',";
                    string flag = "0";
                    if (m.DelFlag == true) flag = "1";
                    str1 += "DelFlag:'" + flag + "'";
                    str1 += "}";
                    str += str1;
                    if (i < workForms.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            // Example: three forms where the third is deleted yields "{..},{..}," and the trailing
            // comma is trimmed off.
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Returns a LoginResultDTO as a generic {Success, Message, ReturnUrl} envelope. Any
        /// exception becomes Success=false with the exception message.
        /// </summary>
        public JsonResult Save(WorkForm workForm)
        {
            WorkForm wr = new WorkForm();
            try
            {
                // A positive ID updates the stored entity by copying the editable fields onto it.
                // Otherwise the posted object itself is saved as a new record.
                if (workForm.ID > 0)
                {
                    // If no record has this ID, the assignments below throw on null and the catch
                    // returns the error as JSON.
                    wr = WorkFormService.Get(workForm.ID);

                    wr.Name = workForm.Name;
                    wr.description = workForm.description;
                    wr.Remarks = workForm.Remarks;
                    wr.DelFlag = workForm.DelFlag;
                    wr.WorkFormTypeID = workForm.WorkFormTypeID;
                    // The type entity is loaded again by ID so the navigation property matches
                    // WorkFormTypeID when the record is saved.
                    wr.WorkFormType = WorkFormTypeService.Get(workForm.WorkFormTypeID);
                }
                else
                {
                    wr = workForm;
                    wr.WorkFormTypeID = workForm.WorkFormTypeID;
                    wr.WorkFormType = WorkFormTypeService.Get(workForm.WorkFormTypeID);
                }
                WorkFormService.SaveOrUpdate(wr);
                LoginResultDTO lr = new LoginResultDTO();
                lr.Success = true;
                lr.Message = "成功";
                lr.ReturnUrl = "";
                return Json(lr);
            }
            catch (Exception ee)
            {
                LoginResultDTO lr = new LoginResultDTO();
                lr.Success = false;
                lr.Message = ee.Message;
                lr.ReturnUrl = "";
                return Json(lr);
            }
        }
        /// <summary>
        /// NonAction keeps MVC from exposing this helper as a URL; it is called only from Print.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {
            // FileInfo supplies the file name for Content-Disposition and the byte length for
            // Content-Length.
            System.IO.FileInfo file = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            // Clearing discards anything already buffered, so the response body holds only the
            // file.
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";//设置输出流的字符集为UTF-8  
            // The file name is URL-encoded as UTF-8 so non-ASCII characters survive inside the
            // header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + System.Web.HttpUtility.UrlEncode(file.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", file.Length.ToString());
            HttpContext.Response.WriteFile(file.FullName);
            // The file is deleted only after its content has been flushed to the client.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            // Ends the pipeline so the cleared response is not followed by any further output.
            HttpContext.ApplicationInstance.CompleteRequest();
        }

        #region 表单设计

        /// <summary>
        /// 按类型取得该类型下的表单
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string getWorkFormsByWorkFormType(string ID)
        {
            // An empty ID returns an empty string, not {Rows:[]}. A non-numeric ID makes
            // Convert.ToInt32 throw a FormatException.
            if ("".Equals(ID))
            {
                return "";
            }
            else
            {
                WorkFormType workFormType = WorkFormTypeService.Get(Convert.ToInt32(ID));
                if (workFormType != null)
                    //子节点

                    return childWorkFormType(workFormType);
                else
                    return "";
            }
        }

        /// <summary>
        /// 查询该类型的子表单
        /// </summary>
        /// <param name="dp">类型</param>
        /// <returns>该类型下的子表单</returns>
        public string childWorkFormType(WorkFormType workFormType)
        {
            // Returns {Rows:[]} when the type is null or has no forms; otherwise it lists the
            // type's non-deleted forms.
            string str = "{Rows:[";
            if (workFormType != null)
            {
                if (workFormType.WorkForms.Count > 0)
                {
                    str += childWorkFormsD(workFormType.WorkForms);
                }
            }
            str += "]}";
            return str;
        }

        /// <summary>
        /// 以树形结构遍历表单列表，存入字符串并返回
        /// </summary>
        /// <param name="userRoles">表单列表</param>
        /// <returns>表单列表（树形结构）</returns>
        public string childWorkFormsD(IList<WorkForm> workForms)
        {
            // Works the same way as childWorkForms, but over a typed list and with WorkFormType
            // placed after Remarks. The same trailing-comma rule applies.
            string str = "";
            for (int i = 0; i < workForms.Count; i++)
            {
                WorkForm m = workForms[i];
                if (m.DelFlag == false)
                {
                    string str1 = "{";
                    str1 += "ID:" + m.ID + ",";
                    str1 += "Name:'" + HttpUtility.JavaScriptStringEncode(m.Name) + "',";
                    str1 += "description:'" + HttpUtility.JavaScriptStringEncode(m.description) + "',";
                    str1 += "Remarks:'" + HttpUtility.JavaScriptStringEncode(m.Remarks) + "',";
                    if (m.WorkFormType != null)
                    {
                        str1 += "WorkFormType:'" + HttpUtility.JavaScriptStringEncode(m.WorkFormType.Name) + "',";
                    }
                    string flag = "0";
                    if (m.DelFlag == true) flag = "1";
                    str1 += "DelFlag:'" + flag + "'";
                    str1 += "}";
                    str += str1;
                    if (i < workForms.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            // Removes the comma left behind when the last items in the list are deleted ones.
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// 树型结构遍历表单类型列表
        /// </summary>
        /// <returns>树型结构的表单类型树</returns>
        public string getRootWorkFormTypes()
        {
            // Root form types wrapped in {Rows:[...]}, built the same way as getRootWorkForms.
            string str = "{Rows:[";
            IList workFormTypes = WorkFormTypeService.getRootWorkFormTypes();
            str += childWorkFormTypes(workFormTypes);
            str += "]}";
            return str;
        }
        /// <summary>
        /// 以树形结构遍历表单类型列表
        /// </summary>
        /// <param name="userRoles">ilist表单类型列表</param>
        /// <returns>表单类型字符数列</returns>
        public string childWorkFormTypes(IList workFormTypes)
        {
            string str = "";
            // Deleted types are skipped with the same comma handling as the form lists. Each
            // element is cast to WorkFormType, so an element of any other type throws.
            for (int i = 0; i < workFormTypes.Count; i++)
            {
                WorkFormType m = (WorkFormType)workFormTypes[i];
                if (m.DelFlag == false)
                {
                    string str1 = "{";
                    str1 += "ID:" + m.ID + ",";
                    str1 += "Name:'" + HttpUtility.JavaScriptStringEncode(m.Name) + "',";
                    str1 += "description:'" + HttpUtility.JavaScriptStringEncode(m.description) + "',";
                    str1 += "Remarks:'" + HttpUtility.JavaScriptStringEncode(m.Remarks) + "',";
                    string flag = "0";
                    if (m.DelFlag == true) flag = "1";
                    str1 += "DelFlag:'" + flag + "'";
                    str1 += "}";
                    str += str1;
                    if (i < workFormTypes.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }
        /// <summary>
        /// 表单设计
        /// </summary>
        /// <returns></returns>
        public ActionResult Designer(string WorkFormID)
        {
            // Passes only the form ID on to the designer view.
            ViewData["WorkFormID"] = WorkFormID;
            return View();
        }

        public string GetInnerHtml(string WorkFormID)
        {
            // Returns the stored HTML unchanged. ShowForm_ and ShowForm_Read URL-decode this same
            // value before rendering it. An unknown ID throws a NullReferenceException.
            string html = WorkFormService.Get(Convert.ToInt32(WorkFormID)).InnerHtml;
            return html;
        }
        /// <summary>
        /// param is the designed HTML. dataFiled is a JSON object whose values are themselves
        /// objects, each with an "id" naming the data column for one form element.
        /// </summary>
        public JsonResult SaveInnerHtml(string WorkFormID,string param, string dataFiled)
        {
            /*
            * 判断表单输入框name是否与关键字相同，
            * 其中dataFiled存储当前表单元素和字段对照关系，
            * 将该关系更新至数据库，以下关键字不可设置为字段进行更新
            */
            ArrayList alkeys= new ArrayList();
            // Every generated table gets id, delflag and createtime columns, so form elements may
            // not claim those names. The comparison below is done in lower case.
            alkeys.Add("id");//主键
            alkeys.Add("delflag");
            alkeys.Add("createtime");
            IList ilkeys = alkeys;
            string sql = "";
            WorkForm workForm = WorkFormService.Get(Convert.ToInt32(WorkFormID));
            // The new HTML is set on the entity now but written only inside the try block below.
            workForm.InnerHtml = param;
            
            // Malformed JSON throws here, outside the try block, so the exception escapes the
            // action instead of being returned as JSON.
            JObject ob = JObject.Parse(dataFiled.Trim());
            string fields = "";//字段
            if (ob.Count > 0)
            {
                string fielddescribles = "";
                foreach (KeyValuePair<string, JToken> o in ob)//解析更新字段对应关系
                {
                    // Each value is parsed again from its string form; entries without an "id" are
                    // skipped.
                    if (JObject.Parse(o.Value.ToString())["id"] != null)//去除默认得关系
                    {
                        string s = JObject.Parse(o.Value.ToString())["id"].ToString();
                        // Accepts only ids made of word characters (\w), so each one can be used
                        // as a bare column name. For example, "title" is accepted while "my title"
                        // and "ID" are rejected.
                        if (!ilkeys.Contains(s.ToLower()) && Regex.IsMatch(s, @"^\w+$"))
                        {
                            // fields keeps the id's original case, because SaveForm looks up
                            // Request.Form by these names. The column definitions use lower case,
                            // matching how PostgreSQL folds unquoted names.
                            fields += s + ",";
                            // Every form column is created as varchar(2000). Example: ids Title
                            // and Amount give " title    varchar(2000), amount    varchar(2000),".
                            fielddescribles += " "+s.ToLower()+"    varchar(2000),";
                        }        
                    }
                    
                }

                #region 判断表是否已经建立根据。添加或者修改。

                // One data table per form; its name comes from the raw WorkFormID string.
                string tbname = "JEWorkForm_" + WorkFormID;
                // pg_tables is the PostgreSQL catalog. The name is lowercased because unquoted
                // table names are stored in lower case.
                string sqlcheck = "select * from pg_tables where tablename='"+tbname.ToLower()+"'";
                 IList ilsqlcheck = WorkFormService.FindIListTBySql(sqlcheck);
                 if (ilsqlcheck!=null)//不为空说明有查询结果返回
                 {
                     // DDL is generated only when no table exists yet. If the table already
                     // exists, sql stays empty, Fields is not changed, and the HTML is still saved
                     // below.
                     if(ilsqlcheck.Count==0)//没有表建立
                     {
                         if (!"".Equals(fields))
                         {
                             // The reserved columns are appended so Fields describes the whole
                             // table, e.g. "Title,Amount,id,delflag,createtime".
                             fields += "id,delflag,createtime";
                             workForm.Fields = fields;
                             // In this branch the primary key is varchar(200). The CREATE TABLE
                             // statement is closed by the createtime column after the field
                             // definitions.
                             sql = "create table "+ tbname + "(ID varchar(200) primary key,DelFlag boolean not null default false,";
                             sql += fielddescribles;
                             sql += "CreateTime timestamp not null  default(now()))";
                         }
                     }
                 }
                 else//进行建表
                 {
                     if (!"".Equals(fields))
                     {
                         fields += "id,delflag,createtime";
                         workForm.Fields = fields;
                         // When the catalog query returns null, the table is created with a serial
                         // integer id instead of a varchar one.
                         sql = "create table " + tbname + "(id      serial     primary key,delflag boolean not null default false,";
                         sql += fielddescribles;
                         sql += "createtime timestamp not null  default(now()))";
                     }
                 }
                #endregion 
            }

            try
            {
                // The form update is issued before the DDL, so if CREATE TABLE fails the HTML
                // change has already been sent and the catch reports only the DDL error.
                WorkFormService.Update(workForm);               
                if (!"".Equals(sql))
                {
                    WorkFormService.ExcSql(sql);
                }
                else
                {
                    // An empty sql (the table exists, or no valid field ids were given) returns
                    // Success=false, saying the form was saved but the data table must be
                    // synchronised by hand.
                    LoginResultDTO s0 = new LoginResultDTO();
                    s0.Success = false;
                    s0.Message = "已修改表单，但尚未修改数据表，请手动同步";
                    s0.ReturnUrl = "";
                    return Json(s0);
                }
                LoginResultDTO s = new LoginResultDTO();
                s.Success = true;
                s.Message = "成功";
                s.ReturnUrl = "";
                return Json(s);
            }
            catch (Exception ee)
            {
                LoginResultDTO s = new LoginResultDTO();
                s.Success = false;
                s.Message = ee.Message;
                s.ReturnUrl = "";
                return Json(s);
            }
        }

        /// <summary>
        /// Only w.ID from the bound model is used; the workflow is reloaded from the service.
        /// </summary>
        public ActionResult ShowForm(WorkFlow w, string DataID)
        {
            // Reads the user ID from the "User" cookie; a missing cookie makes hc null before any
            // check.
            HttpCookie hc = Request.Cookies["User"];
            User user = UserService.Get(Convert.ToInt32(hc["ID"]));
            ViewData["User"] = user;
            WorkFlow workFlow = WorkFlowService.Get(w.ID);//传入ID
            WorkForm workForm = workFlow.WorkForm;
            ViewData["WorkForm"] = workForm;//将表单数据写入视图页面
            ViewData["WorkFlow"] = workFlow;
            // Finds the WorkFlowInfo for the workflow's current version; the first match is used,
            // and an empty WorkFlowInfo when none exists.
            IList list = WorkFlowInfoService.FindIListTByHql("FROM WorkFlowInfo Where DelFlag=0 AND version=" + workFlow.version + " And WorkFlowID=" + workFlow.ID);
            WorkFlowInfo workFlowInfo = new WorkFlowInfo();
            if (list.Count > 0)
            {
                workFlowInfo = (WorkFlowInfo)list[0];
            }
            ViewData["WorkFlowInfo"] = workFlowInfo;
            return View();
        }

        /// <summary>
        /// Renders the handling page for one approval step. The approval leads to its WorkFlowInfo,
        /// then to the WorkFlow, then to the WorkForm, whose data row is looked up by DataID.
        /// </summary>
        public ActionResult ShowForm_(WorkFlow w, string DataID, string WorkFlowApproveID)
        {
            HttpCookie hc = Request.Cookies["User"];
            User user = UserService.Get(Convert.ToInt32(hc["ID"]));
            ViewData["User"] = user;
            WorkFlowApprove wfa = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
            WorkFlowInfo workFlowInfo = wfa.WorkFlowInfo;
            WorkFlow workFlow = workFlowInfo.WorkFlow;
            
            // With no workflow, a blank form with ID 0 is used, so the queried table name becomes
            // JEWorkForm_0.
            WorkForm workForm = new WorkForm();
            if (workFlow != null)
                workForm = workFlow.WorkForm;
            ViewData["WorkFlowApprove"] = wfa;
            ViewData["WorkFlowInfo"] = workFlowInfo;
            ViewData["WorkForm"] = workForm;
            ViewData["WorkFlow"] = workFlow;
            string tbname = "JEWorkForm_" + workForm.ID;
            // The row whose id equals DataID is passed to the view as "ds"; DataID is
            // quote-escaped for the literal.
            string sql = "select * from " + tbname + " where id='" + SqlEscape(DataID) + "'";
            DataSet ds = WorkFlowService.FindIDataSetTBySql(sql);
            ViewData["ds"] = ds;
            // The page fragment is built by string concatenation and written with Response.Write
            // before View() runs, so it appears ahead of the view's own output.
            string content = "";
            content += "<link href=\"../../Content/table/table.css\" rel=\"stylesheet\" />";
            content += "<table style=\"font-size:12px;color: #000;\" >";
            content += "<tr><td>"; //approve
            content += "<div>";
            // Action buttons call client-side functions (quarorex_next, quarorex_over and so on)
            // that this controller does not define.
            content += "<input class='submit' type='button' onclick='quarorex_black()' id='QUAROREX_Black' value='退回' /><input class='submit' type='button' onclick='quarorex_next()' id='QUAROREX_Next' value='转下一步' /><input class='submit' type='button'  onclick='quarorex_over()' id='QUAROREX_Over' value='结束' /><input class='submit' type='button' onclick='quarorex_counter()' id='QUAROREX_Counter' value='会签' /><input class='submit' type='button' onclick='quarorex_print()' id='QUAROREX_Print' value='打印' /><input class='submit' type='button' onclick='quarorex_map()'id='QUAROREX_Map' value='流程图' />";
            content += "</div>";
            content += "</td></tr>";
            content += "<tr><td>";//
            content += "<div>";
            // Values from the database are HTML-encoded before being placed into attributes or
            // cells.
            content += "<label class='label'>流水号</label><input readonly=\"readonly\" style='width:300px' id=\"quarorex_liushuihao\" name=\"quarorex_liushuihao\" type=\"text\" value=\"" + HttpUtility.HtmlEncode(wfa.DataID) + "\" class=\"input\" />";
            content += "<label class='label'>标题</label><input readonly=\"readonly\" style='width:300px' id=\"quarorex_title\" name=\"quarorex_title\" type=\"text\" value=\"" + HttpUtility.HtmlEncode(wfa.Title) + "\" class=\"input\" />";
            content += "</div>";
            content += "</td></tr>";
            content += "<tr><td>";  //approve          
            content += "<div style=\"border:0px solid #26b6e3;height:150px; \">";
            content += "<div id=\"tab1\" style=\"width: auto; overflow: hidden; border: 1px solid #A3C0E8;\">";
            content += " <div title=\"您的办理\" style=\"height: 150px\"><table style=\"border-collapse:collapse;width:90%;font-size:12px;\">";
            content += "<tr>";
            content += "<td style='width:150px;'>";
            content += "上一步办理人:";
            content += "</td>";
            content += "<td>";
            // For a start node, the previous-handler cell shows the title. Otherwise it shows the
            // parent step's handler, time and opinion, or, when nobody has handled that step yet,
            // who forwarded it and when.
            if ("start round".Equals(wfa.Node.type))//开始节点
            {
                content += HttpUtility.HtmlEncode(wfa.Title);
            }
            else
            {
                if (wfa.parent.RegUser != null)
                {
                    content += HttpUtility.HtmlEncode(wfa.parent.RegUser.Name + "于" + wfa.parent.RegTime + "办理，意见为：" + wfa.parent.Info);
                }
                else
                {
                    content += HttpUtility.HtmlEncode(wfa.parent.SubUser.Name + "于" + wfa.parent.SubTime + "转交给你的[" + wfa.Title + "]");
                }
            }
            content += "</td>";
            content += "</tr>";
            content += "<tr>";
            content += "<td>";
            content += "您的办理意见:";
            content += "</td>";
            content += "<td >";
            content += "<textarea  value='同意' class=\"input_area\" name=\"advise\" id=\"advise\" style=\"background-color: #f8f8f8;width:100%;height:50px\"></textarea>";
            content += "</td>";
            content += "</tr>";
            content += "</table>";
            content += "</div>";
            content += "<div title=\"流程办理情况\" style=\"height: 150px\">";
            // History of every non-deleted approval sharing this DataID, in ID order.
            IList workFlowApproves = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove WHERE DelFlag=0 AND DataID='" + SqlEscape(DataID) + "' order by ID");
            if (workFlowApproves.Count > 0)
            {

                content += "<table class=\"zebra\">";
                content += "<thead><tr>";
                content += "<th>序号</th>";
                content += "<th>提交人</th>";
                content += "<th>提交时间</th>";
                content += "<th>办理人</th>";
                content += "<th>办理时间</th>";
                content += "<th>办理意见</th>";
                content += "<th>当前步骤</th>";
                content += "</tr></thead>";

                for (int i = 0; i < workFlowApproves.Count; i++)
                {
                    WorkFlowApprove approve = (WorkFlowApprove)workFlowApproves[i];
                    content += "<tr>";
                    // The sequence number starts at 0 because the loop index is printed directly.
                    content += "<td>" + i.ToString() + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.SubUser == null ? "" : approve.SubUser.Name) + "</td>";
                    content += "<td>" + approve.SubTime + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.RegUser == null ? "" : approve.RegUser.Name) + "</td>";
                    content += "<td>" + approve.RegTime + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.Info) + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.Node == null ? "" : approve.Node.name) + "</td>";
                    content += "</tr>";
                }
                content += "<tfoot><tr>";
                // The footer spans the seven columns of this table.
                content += "<td colspan=\"7\" style=\"text-align:right\"></td>";
                content += "</tr></tfoot>";
                content += "</table>";
            }
            content += " </div>";
            content += "<div title=\"流程任务\" style=\"height: 150px\">";
            content += "</div>";
            content += "</div>";
            content += "</div>";
            content += "</td></tr>";
            content += "<tr><td>"; //form
            // The form posts back to SaveForm with the form ID, the workflow ID (0 when there is
            // none) and the approval's DataID. Because DataID is non-empty, SaveForm updates the
            // existing row rather than inserting one.
            content += "<form name=\"form\" method=\"post\" action=\"/WorkForm/SaveForm?WorkForm_ID_=" + workForm.ID + "&WorkFlow_ID_=" + (workFlow == null ? 0 : workFlow.ID) + "&DataID=" + wfa.DataID + "\" id=\"form\">";
            content += "<div id=\"Content\" style=\"font-size:12px;margin:0;padding:0;border:0px solid #e0e0e0\">";
            // The stored designer HTML is URL-decoded and inserted without further encoding, so it
            // is expected in URL-encoded form.
            content += HttpUtility.UrlDecode(workForm.InnerHtml);
            content += "</div>";
            content += "</form>";
            content += "</td></tr>";
            content += " </table>";
            Response.Write(content);
            return View();
        }
        /// <summary>
        /// 数据表单内容
        /// </summary>
        /// <param name="w"></param>
        /// <param name="DataID"></param>
        /// <param name="WorkFlowApproveID"></param>
        /// <returns></returns>
        public ActionResult ShowForm_Read(WorkFlow w, string DataID, string WorkFlowApproveID)
        {
            HttpCookie hc = Request.Cookies["User"];
            User user = UserService.Get(Convert.ToInt32(hc["ID"]));
            ViewData["User"] = user;
            WorkFlowApprove wfa = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
            WorkFlowInfo workFlowInfo = wfa.WorkFlowInfo;
            WorkFlow workFlow = workFlowInfo.WorkFlow;

            WorkForm workForm = new WorkForm();
            if (workFlow != null)
                workForm = workFlow.WorkForm;
            ViewData["WorkFlowApprove"] = wfa;
            ViewData["WorkFlowInfo"] = workFlowInfo;
            ViewData["WorkForm"] = workForm;
            ViewData["WorkFlow"] = workFlow;

            string tbname = "JEWorkForm_" + workForm.ID;
            string sql = "select * from " + tbname + " where id='" + SqlEscape(DataID) + "'";
            DataSet ds = WorkFlowService.FindIDataSetTBySql(sql);
            ViewData["ds"] = ds;
            string content = "";
            content += "<link href=\"../../Content/table/table.css\" rel=\"stylesheet\" />";
            content += "<table style=\"font-size:12px;color: #000;\" >";
            content += "<tr><td>";//approve
            content += "<div>";
            // Only print and flow-chart actions are offered here.
            content += "<input class='submit' type='button' onclick='quarorex_print()' id='QUAROREX_Print' value='打印' /><input class='submit' type='button' onclick='quarorex_map()'id='QUAROREX_Map' value='流程图' />";
            content += "</div>";
            content += "</td></tr>";
            content += "<tr><td>";//
            content += "<div>";
            content += "<label class='label'>流水号</label><input readonly=\"readonly\" style='width:300px' id=\"quarorex_liushuihao\" name=\"quarorex_liushuihao\" type=\"text\" value=\"" + HttpUtility.HtmlEncode(wfa.DataID) + "\" class=\"input\" />";
            content += "<label class='label'>标题</label><input readonly=\"readonly\" style='width:300px' id=\"quarorex_title\" name=\"quarorex_title\" type=\"text\" value=\"" + HttpUtility.HtmlEncode(wfa.Title) + "\" class=\"input\" />";
            content += "</div>";
            content += "</td></tr>";
            content += "<tr><td>";  //approve          
            content += "<div style=\"border:0px solid #26b6e3;height:150px; \">";
            content += "<div id=\"tab1\" style=\"width: auto; overflow: hidden; border: 1px solid #A3C0E8;\">";
     
            content += "<div title=\"流程办理情况\" style=\"height: 150px\">";
            // Same history query as ShowForm_, matching on the escaped DataID.
            IList workFlowApproves = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove WHERE DelFlag=0 AND DataID='" + SqlEscape(DataID) + "' order by ID");
            if (workFlowApproves.Count > 0)
            {

                content += "<table class=\"zebra\">";
                content += "<thead><tr>";
                content += "<th>序号</th>";
                content += "<th>提交人</th>";
                content += "<th>提交时间</th>";
                content += "<th>办理人</th>";
                content += "<th>办理时间</th>";
                content += "<th>办理意见</th>";
                content += "<th>当前步骤</th>";
                // This eighth column shows each approval's description.
                content += "<th>备注</th>";
                content += "</tr></thead>";

                for (int i = 0; i < workFlowApproves.Count; i++)
                {
                    WorkFlowApprove approve = (WorkFlowApprove)workFlowApproves[i];
                    content += "<tr>";
                    content += "<td>" + i.ToString() + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.SubUser == null ? "" : approve.SubUser.Name) + "</td>";
                    content += "<td>" + approve.SubTime + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.RegUser == null ? "" : approve.RegUser.Name) + "</td>";
                    content += "<td>" + approve.RegTime + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.Info) + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.Node == null ? "" : approve.Node.name) + "</td>";
                    content += "<td>" + HttpUtility.HtmlEncode(approve.description) + "</td>";
                    content += "</tr>";
                }
                content += "<tfoot><tr>";
                content += "<td colspan=\"7\" style=\"text-align:right\"></td>";
                content += "</tr></tfoot>";
                content += "</table>";
            }
            content += " </div>";
            content += "<div title=\"流程任务\" style=\"height: 150px\">";
            content += "</div>";
            content += "</div>";

            content += "</div>";
            content += "</td></tr>";
            content += "<tr><td>"; //form
            // The same SaveForm target as ShowForm_, so the posted data would again update the row
            // named by the approval's DataID.
            content += "<form name=\"form\" method=\"post\" action=\"/WorkForm/SaveForm?WorkForm_ID_=" + workForm.ID + "&WorkFlow_ID_=" + (workFlow == null ? 0 : workFlow.ID) + "&DataID=" + wfa.DataID + "\" id=\"form\">";
            content += "<div id=\"Content\" style=\"font-size:12px;margin:0;padding:0;border:0px solid #e0e0e0\">";
            content += HttpUtility.UrlDecode(workForm.InnerHtml);
            content += "</div>";
            content += "</form>";
            content += "</td></tr>";
            content += " </table>";
            Response.Write(content);
            return View();
        }
        /// <summary>
        /// 填写表单并提交，内部根据有无ID维护更新数据表
        /// </summary>
        /// <param name="WorkForm_ID_"></param>
        /// <param name="WorkFlow_ID_"></param>
        /// <param name="DataID"></param>
        /// <returns></returns>
        /// <remarks>
        ///流程id用来取流程的内容
        ///数据ID用于维护流程的流程的中转，即数据表ID对应流程办理ID
        ///业务表ID对应数据表ID
        ///</remarks>
        public JsonResult SaveForm(string WorkForm_ID_, string WorkFlow_ID_, string DataID)
        {
            // The cookie is checked first; without it the user is told the login has expired and
            // nothing else runs.
            HttpCookie hc = Request.Cookies["User"];

            if (hc == null)
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "登录超时，请登录后再提交";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }
            User user = UserService.Get(Convert.ToInt32(hc["ID"]));
            //首先判断表单下的数据库表是否已经创建，否则返回该数据表尚未创建，请联系管理员
            string tbname = "JEWorkForm_" + WorkForm_ID_;
            // Data can be stored only after SaveInnerHtml has created JEWorkForm_<id>. Both a null
            // result and an empty result from the catalog are reported as "table not created".
            string sqlcheck = "select * from pg_tables where tablename='" + SqlEscape(tbname.ToLower()) + "'";
            IList ilsqlcheck = WorkFormService.FindIListTBySql(sqlcheck);
            if (ilsqlcheck != null)//不为空说明有查询结果返回
            {
                if (ilsqlcheck.Count == 0)//没有表建立
                {
                    LoginResultDTO lr = new LoginResultDTO();
                    lr.Success = false;
                    lr.Message = "尚未建立跟表单对应的数据表";
                    lr.ReturnUrl = "";
                    return Json(lr);
                }
            }
            else
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "尚未建立跟表单对应的数据表";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }

            // A blank DataID gets a new 32-character hex GUID as the row id. A non-blank one is
            // reused so the existing row is updated. This value is returned to the client below.
            string dataID = string.IsNullOrWhiteSpace(DataID) ? Guid.NewGuid().ToString("N") : DataID;//修改时沿用原记录的ID
            ArrayList alkeys = new ArrayList();
            alkeys.Add("id");//主键
            alkeys.Add("delflag");
            alkeys.Add("createtime");
            IList ilkeys = alkeys;
            WorkForm workForm = WorkFormService.Get(Convert.ToInt32(WorkForm_ID_));
            // A workflow ID that does not parse as an integer throws here, before any of the
            // checks below.
            WorkFlow workFlow = WorkFlowService.Get(Convert.ToInt32(WorkFlow_ID_));

            WorkFlowInfo wi = new WorkFlowInfo();

            //查找该workflow关联的workflowInfo信息，若无则提示该工作流获取错误

            //错误提示
            if (workFlow == null)
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "ID为[" + WorkFlow_ID_ + "的流程不存在]，不能使用，请联系管理员";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }
            if (workFlow.DelFlag == true)
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "该流程已删除，不能使用，请联系管理员";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }
            if (workFlow.Status == false)
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "该流程未发布，不能使用，请联系管理员";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }
            if (workFlow.version == 0)
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "该流程尚未选择版本，不能使用，请联系管理员";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }
            // Exactly one non-deleted WorkFlowInfo must match the workflow's current version. More
            // than one is rejected here, and none is rejected in the final else branch.
            IList l = WorkFlowInfoService.FindIListTByHql("FROM WorkFlowInfo Where DelFlag=0 AND version=" + workFlow.version + " And WorkFlowID=" + workFlow.ID);
            if (l.Count > 0)
            {
                if (l.Count > 1)
                {
                    LoginResultDTO lr5 = new LoginResultDTO();
                    lr5.Success = false;
                    lr5.Message = "名称[" + workFlow.Name + "]ID[" + workFlow.ID + "]不存在多个版本[" + workFlow.version + "]，不能使用，请联系管理员";
                    lr5.ReturnUrl = "";
                    return Json(lr5);
                }
                wi = (WorkFlowInfo)l[0];
                // The chosen version needs at least one GooFlow diagram; only the first one is
                // examined.
                if (wi.GooFlows.Count == 0)
                {
                    LoginResultDTO lr5 = new LoginResultDTO();
                    lr5.Success = false;
                    lr5.Message = "该流程选择版本不尚未设置流程，不能使用，请联系管理员";
                    lr5.ReturnUrl = "";
                    return Json(lr5);
                }
                /**
                 * 获得所有开始节点，
                 * 判断当前用户是否有权限发起该流程
                 * */
                string isstartnode = "";
                // Only the first diagram's nodes and lines are used for the permission check.
                GooFlow goo = wi.GooFlows[0];
                IList<Node> ns = goo.Nodes;
                IList<Line> lines = goo.Lines;
                IList<Node> startnodes = new List<Node>();
                if (ns.Count > 0)
                {
                    foreach (Node item in ns)
                    {
                        // Nodes whose type is "start round" are the start nodes, the same marker
                        // ShowForm_ tests.
                        if ("start round".Equals(item.type))
                        {
                            startnodes.Add(item);
                        }
                    }
                    if (startnodes.Count > 0)
                    {
                        // With no lines at all, isstartnode holds a diagnostic text instead of
                        // "1", and the request is refused.
                        if (lines.Count > 0)
                        {
                            foreach(Node item in startnodes)
                            {
                                // A start node with all four ID lists empty lets any user start
                                // the flow.
                                if ("".Equals(item.UserIDs) && "".Equals(item.DepartmentIDs) && "".Equals(item.StationIDs) && "".Equals(item.PositionsIDs))
                                {
                                    isstartnode = "1";
                                    break;
                                }
                                // Lists are comma-separated IDs compared as strings, e.g. UserIDs
                                // "3,7" matches a user whose ID is 7. An empty list splits to a
                                // single "" entry, which is why the emptiness tests come first.
                                string[] users = item.UserIDs.Split(',');
                                string[] departments = item.DepartmentIDs.Split(',');
                                string[] stations = item.StationIDs.Split(',');
                                string[] positions = item.PositionsIDs.Split(',');
                                // In "并集" (union) mode, a match in any one non-empty list grants
                                // permission.
                                if ("并集".Equals(item.JionType))//users,departments,stations,positions并集            
                                {
                                    //可以存在任意某一个用户属性
                                    if (!"".Equals(item.UserIDs))
                                        if (users.Contains(user.ID.ToString()))
                                        {
                                            isstartnode = "1";
                                            break;
                                        }
                                    if (!"".Equals(item.DepartmentIDs))
                                        if (departments.Contains(user.Department.ID.ToString()))
                                        {
                                            isstartnode = "1";
                                            break;
                                        }
                                    if (!"".Equals(item.StationIDs))
                                        if (stations.Contains(user.Station.ID.ToString()))
                                        {
                                            isstartnode = "1";
                                            break;
                                        }
                                    if (!"".Equals(item.PositionsIDs))
                                        if (positions.Contains(user.Positions.ID.ToString()))
                                        {
                                            isstartnode = "1";
                                            break;
                                        }
                                }
                                else//交集处理
                                {
                                    //必须同时满足user.UserIDs,user.DepartmentIDs,user.StationIDs,user.PositionsIDs
                                    if ((("".Equals(item.UserIDs)) || users.Contains(user.ID.ToString()))
                                        && (("".Equals(item.DepartmentIDs)) || departments.Contains(user.Department.ID.ToString()))
                                        && (("".Equals(item.StationIDs)) || stations.Contains(user.Station.ID.ToString()))
                                        && (("".Equals(item.PositionsIDs)) || positions.Contains(user.Positions.ID.ToString())))
                                    {
                                        isstartnode = "1";
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            isstartnode = "无连接线";
                        }
                    }
                    else
                    {
                        isstartnode = "0，无开始节点";
                    }

                }
                else
                {
                    isstartnode = "0,无节点";
                }
                // Any value other than "1" is a refusal, and the diagnostic text is appended to
                // the message.
                if (!"1".Equals(isstartnode))
                {
                    LoginResultDTO lr5 = new LoginResultDTO();
                    lr5.Success = false;
                    lr5.Message = "您没有权限发起该流程，或[" + isstartnode + "]";
                    lr5.ReturnUrl = "";
                    return Json(lr5);
                }
            }
            else
            {
                LoginResultDTO lr5 = new LoginResultDTO();
                lr5.Success = false;
                lr5.Message = "该流程选择版本不存在，不能使用，请联系管理员";
                lr5.ReturnUrl = "";
                return Json(lr5);
            }
            /**
             * 更新表单对有数据表
             * 若DataID为空则插入
             * 不为空则表示修改
             **/
            string fields = "";
            string values = "";
            string fieldvalues = "";
            // Fields is written by SaveInnerHtml and includes the reserved names, which the loop
            // skips. The line runs outside the try block, so a missing form or null Fields raises
            // instead of returning JSON.
            string[] s_fields = workForm.Fields.Split(',');
            for (int i = 0; i < s_fields.Length; i++)
            {
                // Column names are lowercased to match the table, but Request.Form is read with
                // the original-case name that the form element uses.
                string name = s_fields[i].ToLower();//所有字段设置为小写，否则插入数据时需要加双引号或者中括号,以避免区分大小写
                if (!ilkeys.Contains(name))
                {
                    fields += name + ",";
                    // A field absent from the post ends up as an empty '' literal. Each value is
                    // quote-escaped and stored as text.
                    values += "'" + SqlEscape(Convert.ToString(Request.Form[s_fields[i]])) + "',";
                    fieldvalues += "" + name + "='" + SqlEscape(Convert.ToString(Request.Form[s_fields[i]])) + "',";
                }
            }
            string sql = "";
            if (!"".Equals(fields))
            {
                // Blank DataID means insert with the generated id; otherwise the row whose id
                // equals DataID is updated.
                if ("".Equals((DataID ?? "").Trim()))
                {
                    sql = "insert into JEWorkForm_" + workForm.ID + " (id,";
                    // Substring drops the trailing comma. Example: fields "title,amount," with
                    // values "'a','5'," gives insert into JEWorkForm_12 (id,title,amount)
                    // values('<guid>','a','5').
                    sql += fields.Substring(0, fields.Length - 1);
                    sql = sql + ") values('" + dataID + "',";
                    sql += values.Substring(0, values.Length - 1);
                    sql += ")";
                }
                else
                {
                    sql = "update JEWorkForm_" + workForm.ID + " set ";
                    // Example: fieldvalues "title='a',amount='5'," becomes set
                    // title='a',amount='5' where id='<DataID>'.
                    sql += fieldvalues.Substring(0, fieldvalues.Length - 1);
                    sql = sql + " where id='" + SqlEscape(DataID) + "'";
                }
            }
            try
            {
                if (!"".Equals(sql))
                {
                    WorkFormService.ExcSql(sql);
                    LoginResultDTO lr = new LoginResultDTO();
                    lr.Success = true;
                    // On success, Message carries a query string (WorkFlowInfoID, DataID,
                    // SubUserID) that the client uses to open the next step, not text meant for
                    // the user.
                    lr.Message = "?WorkFlowInfoID=" + wi.ID.ToString() + "&DataID=" + dataID + "&SubUserID=" + hc["ID"];//转至待办页面，依赖于workflowinfoid
                    lr.ReturnUrl = "";
                    return Json(lr);
                }
                else
                {
                    // sql stays empty when the form lists no fields besides the reserved ones.
                    LoginResultDTO lr1 = new LoginResultDTO();
                    lr1.Success = false;
                    lr1.Message = "尚未提交任何数据";
                    lr1.ReturnUrl = "";
                    return Json(lr1);
                }
            }
            catch (Exception ee)
            {
                LoginResultDTO lr = new LoginResultDTO();
                lr.Success = false;
                lr.Message = ee.Message;
                lr.ReturnUrl = "";
                return Json(lr);
            }
        }
        #endregion
    }
}
