/*
 * Serves the department tree to the browser and edits it through the injected department service.
 * GetDepartments turns a raw SQL query into a flat id/pid/text list, getRootDepartments with
 * childDepartments builds a nested Rows/children tree, and DepartmentStr builds nested ul/li HTML
 * with checkboxes for a picker view. Update loads one department and its parent into ViewData for
 * the edit form. Save either copies posted fields onto the stored entity or saves the posted
 * object as new, and it refuses a soft delete while sub-departments or users remain. Print writes
 * live rows to a temporary xlsx under ~/File, and downloadfile streams that file and then deletes
 * it.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using log4net;
using QUAROREX.Tool.ExcelHelper;
using QUAROREX.Tool;
using QUAROREX.Model;
using QUAROREX.Service.Service;
using QUAROREX.Service.IService;
using System.Text;

namespace QUAROREX.WebSite.Controllers
{
    public class DepartmentController : Controller
    {
        #region 初始化属性

        /// <summary>
        /// Backing field for DepartmentService; it is set only through the public property, so
        /// every action depends on that property being assigned first.
        /// </summary>
        private IDepartmentService _DepartmentService;

        private ILog log = LogManager.GetLogger(typeof(DepartmentController));

        public IDepartmentService DepartmentService { get { return _DepartmentService; } set { _DepartmentService = value; } }

        #endregion


        /// <summary>
        /// The output is a JavaScript literal rather than strict JSON: keys are unquoted and
        /// strings use single quotes, e.g. [{id:1,pid:0,text:'Sales',}]; it returns an empty string
        /// when the query yields no rows.
        /// </summary>
        public String GetDepartments()
        {
            String jsonstr = "";

            // isnull turns a missing PID into 0 and a missing Name into '', so the int and string
            // casts below never meet a database null; only rows with delflag=0 are listed.
            String cmdText = " select ID id,isnull(PID,0) pid,isnull(Name,'') text from department where delflag=0 ";
            IList results = DepartmentService.getDepartments(cmdText);
            if (results.Count > 0)
            {
                jsonstr = "[";
                // Each row comes back as object[] in select order: [0] id, [1] pid, [2] text.
                foreach (object[] r in results)
                {
                    jsonstr = jsonstr + "{";
                    jsonstr = jsonstr + "id:" + ((int)r[0]) + ",";
                    jsonstr = jsonstr + "pid:" + ((int)r[1]) + ",";
                    // JavaScriptStringEncode escapes quotes and backslashes, so a name containing
                    // ' cannot end the single-quoted literal early.
                    jsonstr = jsonstr + "text:'" + HttpUtility.JavaScriptStringEncode((string)r[2]) + "',";

                    jsonstr = jsonstr + "},";
                }
                // Runs only when at least one row was added, so the string always ends with ","
                // here, e.g. "[{...},{...}," becomes "[{...},{...}".
                jsonstr = jsonstr.Substring(0, jsonstr.Length - 1); //将最后的逗号删了
                jsonstr = jsonstr + "]";
            }
            return jsonstr;
        }
        /// <summary>
        /// Writes the response itself through downloadfile instead of returning a result, so the
        /// action is void.
        /// </summary>
        public void Print()
        {
            try
            {
                // A timestamp plus a dashless GUID gives each export its own file name, even when
                // two exports start in the same second.
                string TimeNow = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");

                string strPath = Server.MapPath("~/File/Department_Temp_XLS" + TimeNow + ".xlsx");

                DataTable dt = new DataTable();
                String commandText = "select * from Department WHERE DelFlag=0";
                // Only the first table of the returned DataSet is exported.
                dt = DepartmentService.getDepartmentsToDataTable(commandText).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt, strPath);

                //Download
                downloadfile(strPath);

            }
            catch (Exception ex)
            {
                log.Error("导出Department数据错误:" + ex.Message);
                // The error is logged and then rethrown, so the request still fails with the
                // original exception.
                throw;
            }
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// An empty ID opens a blank form for a new department; type is only passed through to the
        /// view.
        /// </summary>
        public ActionResult Update(String ID, String type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            int pid = 0;
            String pname = "";

            Model.Department department = new Model.Department();
            if (ID != "")
            {
                try
                {
                    // Convert.ToInt32 throws on a non-numeric ID, which sends control to the catch
                    // block and yields a blank form.
                    department = DepartmentService.Get(Convert.ToInt32(ID));
                    if (department.parent == null)
                    {
                        pid = 0;
                        pname = "";
                    }
                    else
                    {
                        pid = department.parent.ID;
                        pname = department.parent.Name;
                    }
                }
                catch (Exception e)
                {
                    // If Get returned null, reading parent above threw, and here an empty
                    // department replaces the null so the view still receives an object.
                    if (department == null) department = new Model.Department();//没有这个ID
                    // ID 0 makes the form treat the record as new, so a later Save inserts instead
                    // of updating.
                    department.ID = 0;
                    pid = 0;
                    pname = "";
                }
            }
            else
            {
                department.ID = 0;
                pid = 0;
                pname = "";
            }
            ViewData["department"] = department;
            ViewData["PID"] = pid;
            ViewData["PIDName"] = pname;
            return View();
        }


        /// <summary>
        /// Wraps the tree in {Rows:[...]}; the root list comes from the service, and
        /// childDepartments walks downward from it.
        /// </summary>
        public string getRootDepartments()
        {
            string json = "{Rows:[";

            IList list = DepartmentService.getRootDepartments();
            json = json + childDepartments(list);

            json = json + "]}";
            return json;
        }

        /// <summary>
        /// Recursive: each non-deleted node becomes an object with ID, PID, Name, description,
        /// Remarks, DelFlag and, if it has children, a nested children array. For example, with
        /// nodes A and B where B is deleted, A gets a trailing comma because i=0 &lt; 1 and B adds
        /// nothing, so TrimEnd strips that last comma.
        /// </summary>
        public string childDepartments(IList departments)
        {
            string json = "";
            for (int i = 0; i < departments.Count; i++)
            {
                Model.Department node = (Model.Department)departments[i];
                if (!node.DelFlag)
                {
                    string childjson = "{";
                    childjson = childjson + "ID:" + node.ID + ",";
                    // The loaded parent entity's ID is preferred; the PID property is used only
                    // when no parent object is attached.
                    if (node.parent != null)
                    {
                        childjson = childjson + "PID:" + node.parent.ID + ",";
                    }
                    else
                    {
                        childjson = childjson + "PID:" + node.PID + ",";
                    }

                    childjson = childjson + "Name:'" + HttpUtility.JavaScriptStringEncode(node.Name) + "',";
                    childjson = childjson + "description:'" + HttpUtility.JavaScriptStringEncode(node.description) + "',";
                    childjson = childjson + "Remarks:'" + HttpUtility.JavaScriptStringEncode(node.Remarks) + "',";
                    String delFlagStr = "0";
                    if (node.DelFlag) delFlagStr = "1";
                    childjson = childjson + "DelFlag:'" + delFlagStr + "'";

                    // The children key is written only for non-empty child lists, so leaf nodes
                    // carry no children property; recursion depth follows tree depth.
                    if (node.children.Count > 0)
                    {
                        childjson = childjson + ",children:[";
                        childjson = childjson + childDepartments((IList)node.children);
                        childjson = childjson + "]";
                    }
                    childjson = childjson + "}";
                    json = json + childjson;
                    if (i < departments.Count - 1)
                    {
                        json = json + ",";
                    }
                }

            }
            return json.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Returns a LoginResultDTO as JSON in every case: Success true with "成功", or Success false
        /// with a reason or an exception message.
        /// </summary>
        public JsonResult Save(Model.Department department)
        {
            Model.Department cuDepartment = new Model.Department();



            try
            {
                // The parent is resolved before branching so that both the edit path and the
                // new-record path save with the parent entity attached.
                if (department.PID > 0)
                {
                    department.parent = DepartmentService.Get(department.PID);

                }

                // Editing loads the stored entity and copies only the form's fields onto it, so
                // stored fields that the form does not post keep their values.
                if (department.ID > 0)
                {
                    cuDepartment = DepartmentService.Get(department.ID);

                    // Deletion is a soft delete (DelFlag saved as true). The checks use the stored
                    // entity's collections, not anything posted.
                    if (department.DelFlag) //删除的话 查询是否有下级节点 有则不能删
                    {
                        if (cuDepartment.children.Count > 0)
                        {
                            LoginResultDTO r1 = new LoginResultDTO();
                            r1.Success = false;
                            r1.Message = "该部门有下级部门，不能删除";
                            r1.ReturnUrl = "";
                            return Json(r1);
                        }

                        if (cuDepartment.Users.Count > 0)
                        {
                            LoginResultDTO r2 = new LoginResultDTO();
                            r2.Success = false;
                            r2.Message = "该部门下存在用户，不能删除";
                            r2.ReturnUrl = "";
                            return Json(r2);
                        }

                    }


                    cuDepartment.PID = department.PID;
                    cuDepartment.parent = department.parent;
                    cuDepartment.Name = department.Name;
                    cuDepartment.description = department.description;
                    cuDepartment.Remarks = department.Remarks;
                    cuDepartment.DelFlag = department.DelFlag;

                }
                else
                {

                    // New record: the model-bound object is saved as posted, with the parent that
                    // was resolved above.
                    cuDepartment = department;

                }

                DepartmentService.SaveOrUpdate(cuDepartment);
                LoginResultDTO r = new LoginResultDTO();
                r.Success = true;
                r.Message = "成功";
                r.ReturnUrl = "";
                return Json(r);
            }
            catch (Exception ex)
            {
                // Exceptions are reported in the JSON body rather than thrown, so the client
                // always gets a 200 with Success false.
                LoginResultDTO r = new LoginResultDTO();
                r.Success = false;
                r.Message = ex.Message;
                r.ReturnUrl = "";
                return Json(r);
            }
        }


        /// <summary>
        /// NonAction keeps this public helper from being routed as an action.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {
            System.IO.FileInfo FI = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The name is URL-encoded as UTF-8 so that non-ASCII characters survive inside the
            // header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FI.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", FI.Length.ToString());
            HttpContext.Response.WriteFile(FI.FullName);
            HttpContext.Response.Flush();
            // The file is deleted only after the response has been flushed.
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            // CompleteRequest skips the rest of the pipeline, so no view or other output is
            // appended after the file bytes.
            HttpContext.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// If building the tree throws, the exception message is shown in place of the tree.
        /// </summary>
        public ActionResult SelectDepartment()
        {
            IList list = DepartmentService.getRootDepartments();

            String treeHTML = "";
            try
            {
                treeHTML = DepartmentStr(list);
            }
            catch (Exception ex)
            {
                treeHTML = ex.Message;
            }
            ViewData["Html"] = treeHTML;
            return View();
        }

        /// <summary>
        /// Each node becomes its own &lt;ul&gt;&lt;li&gt; holding a checkbox (value = ID, text =
        /// HTML-encoded name) and a label; its children are nested inside that li by recursion.
        /// Unlike childDepartments, this method does not filter on DelFlag.
        /// </summary>
        public String DepartmentStr(IList DepartmentList)
        {

            String str = "";
            try
            {
                if (DepartmentList.Count > 0)
                {
                    for (int i = 0; i < DepartmentList.Count; i++)
                    { //主ul
                        QUAROREX.Model.Department DepartmentA = (QUAROREX.Model.Department)DepartmentList[i];

                        //主ul 
                        String strA = "<ul><li>";
                        strA = strA + "<input type=\"checkbox\" name=\"select\" value=\"" + DepartmentA.ID + "\" text=\"" + HttpUtility.HtmlEncode(DepartmentA.Name) + "\" />";
                        // The minus-sign icon marks nodes that have children, and the leaf icon
                        // marks nodes that have none.
                        if (DepartmentA.children.Count > 0)
                        {
                            strA = strA + "<span><i class=\"icon-minus-sign\"></i> " + HttpUtility.HtmlEncode(DepartmentA.Name) + "</span>";
                        }
                        else
                        {
                            strA = strA + "<span><i class=\"icon-leaf\"></i>" + HttpUtility.HtmlEncode(DepartmentA.Name) + "</span>";
                        }
                        //二级
                        if (DepartmentA.children.Count > 0)
                        {
                            // An array implements IList, so the child array can be passed straight
                            // into the recursive call.
                            QUAROREX.Model.Department[] DepartmentBs = DepartmentA.children.ToArray();
                            strA = strA + DepartmentStr(DepartmentBs);//二级
                        }
                        strA = strA + "</li></ul>";//主为一级 ul 闭合

                        str = str + strA;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return str;
        }


    }
}
