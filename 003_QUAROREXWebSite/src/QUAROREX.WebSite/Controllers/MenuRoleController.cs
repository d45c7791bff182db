/*
 * Serves the menu-role admin pages: an edit view, a grid row list, a save endpoint that also
 * handles deletion, and an Excel export. getRootMenuRoles takes the service's role list and passes
 * it to childMenuRoles, which writes one object literal for each role not flagged as deleted. Save
 * loads the stored role and refuses deletion while any menu or user still uses it, then copies the
 * posted fields and calls SaveOrUpdate. Print writes a temporary .xlsx file under ~/File, and
 * downloadfile streams that file and deletes it. MenuRoleService is never created inside the
 * class, so it must be assigned before any action that uses it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Data;
using QUAROREX.Model;
using QUAROREX.Service.IService;
using QUAROREX.Tool;
using System.Text;
using log4net;

namespace QUAROREX.WebSite.Controllers
{
    public class MenuRoleController : Controller
    {

        #region
        /// <summary>
        /// Backing field for MenuRoleService. Nothing in this class assigns it, so it has to be set
        /// from outside before the actions run.
        /// </summary>
        private IMenuRoleService _menuRoleService;
        public IMenuRoleService MenuRoleService
        {
            get { return _menuRoleService; }
            set { _menuRoleService = value; }
        }
        #endregion

        #region Excel导出

        public void Print()
        {
            try
            {
                // A yyyyMMddHHmmss timestamp plus a GUID without hyphens keeps temporary file
                // names distinct when two exports run in the same second.
                string rand = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string fileName = Server.MapPath("~/File/MenuRole_Temp_XLS" + rand +".xlsx");
                DataTable dt1 = new DataTable();
                // Only rows with DelFlag 0 go into the sheet, which matches the rows
                // childMenuRoles writes.
                string sql = "select * from MenuRole WHERE DelFlag=0";
                dt1 = MenuRoleService.getMenuRolesToDataTable(sql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt1, fileName);
                // downloadfile sends the file and then deletes it, so a successful export leaves
                // no copy under ~/File.
                downloadfile(fileName);
            }
            catch (Exception ex)
            {
                log.Error("导出MenuRole数据错误:" + ex.Message);
                // Rethrown after logging, so the request still fails instead of returning an empty
                // download.
                throw;
            }
        }
        #endregion

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// An empty ID gives a blank role with ID 0. A non-empty ID is converted and loaded. If the
        /// conversion or the load throws, the blank role is kept with ID 0, so the view treats it
        /// as a new role.
        /// </summary>
        public ActionResult Update(string ID, string type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            MenuRole menuRole = new MenuRole();
            if (ID != "")
            {
                try
                {
                    menuRole = MenuRoleService.Get(Convert.ToInt32(ID));
                }
                catch (Exception e)
                {
                    menuRole.ID = 0;
                }
            }
            else
            {
                menuRole.ID = 0;
            }
            ViewData["menuRole"] = menuRole;
            return View();
        }

        /// <summary>
        /// Returns text with unquoted keys and single-quoted values, shaped {Rows:[...]}. This is a
        /// JavaScript object literal, not strict JSON.
        /// </summary>
        public string getRootMenuRoles()
        {
            string str = "{Rows:[";
            IList menuRoles = MenuRoleService.getRootMenuRoles();
            str += childMenuRoles(menuRoles);
            str += "]}";
            return str;
        }
        /// <summary>
        /// Roles flagged DelFlag are skipped, so every written DelFlag is '0'. A comma follows each
        /// kept row except the one at the last index. If that last row is skipped, the comma left
        /// by the row before it is trimmed. Example: roles A, B and C with C deleted give 'A,B,',
        /// and TrimEnd leaves 'A,B'.
        /// </summary>
        public string childMenuRoles(IList menuRoles)
        {
            string str = "";
            for (int i = 0; i < menuRoles.Count; i++)
            {
                MenuRole role = (MenuRole)menuRoles[i];
                if (!role.DelFlag)
                {
                    string s = "{";
                    s += "ID:" + role.ID + ",";
                    // JavaScriptStringEncode escapes quotes and backslashes, so a value cannot
                    // close its single-quoted string.
                    s = s + "Name:'" + HttpUtility.JavaScriptStringEncode(role.Name) + "',";
                    s = s + "description:'" + HttpUtility.JavaScriptStringEncode(role.description) + "',";
                    s = s + "Remarks:'" + HttpUtility.JavaScriptStringEncode(role.Remarks) + "',";
                    string DelFlag = "0";
                    if (role.DelFlag)
                        DelFlag = "1";
                    s = s + "DelFlag:'" + DelFlag + "'";
                    s += "}";
                    str += s;
                    if (i < menuRoles.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// An ID above 0 edits the stored role; otherwise the posted object is saved as a new role.
        /// Every outcome, including an exception, returns a LoginResultDTO with Success, Message
        /// and an empty ReturnUrl.
        /// </summary>
        public JsonResult Save(MenuRole menuRole)
        {
            MenuRole mr = new MenuRole();
            try
            {
                if (menuRole.ID > 0)
                {
                    mr = MenuRoleService.Get(menuRole.ID);
                    // Deleting only sets DelFlag. It is refused while any menu or user still holds
                    // the role, and both checks run before any field is copied.
                    if (menuRole.DelFlag)
                    {
                        if (mr.Menus.Count > 0)
                        {
                            LoginResultDTO loginResult1 = new LoginResultDTO();
                            loginResult1.Success = false;
                            loginResult1.Message = "尚有菜单在使用该角色，不能删除";
                            loginResult1.ReturnUrl = "";
                            return Json(loginResult1);
                        }
                        if (mr.Users.Count > 0)
                        {
                            LoginResultDTO loginResult2 = new LoginResultDTO();
                            loginResult2.Success = false;
                            loginResult2.Message = "尚有用户在使用该角色，不能删除";
                            loginResult2.ReturnUrl = "";
                            return Json(loginResult2);
                        }
                    }
                    // Only these four fields come from the post; every other field on the stored
                    // role keeps its saved value.
                    mr.Name = menuRole.Name;
                    mr.description = menuRole.description;
                    mr.Remarks = menuRole.Remarks;
                    mr.DelFlag = menuRole.DelFlag;
                }
                else
                {
                    mr = menuRole;
                }
                MenuRoleService.SaveOrUpdate(mr);

                LoginResultDTO loginResult = new LoginResultDTO();
                loginResult.Success = true;
                loginResult.Message = "成功";
                loginResult.ReturnUrl = "";
                return Json(loginResult);
            }
            catch (Exception e)
            {
                LoginResultDTO loginResult = new LoginResultDTO();
                loginResult.Success = false;
                // The exception's own message goes back to the client with Success false.
                loginResult.Message = e.Message;
                loginResult.ReturnUrl = "";
                return Json(loginResult);
            }
        }

        #region Excel导出

        /// <summary>
        /// NonAction keeps MVC from routing a request to this public method. Callers pass a full
        /// physical path.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {
            System.IO.FileInfo file = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";

            // The file name is URL-encoded as UTF-8, so non-ASCII names survive in the header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(file.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", file.Length.ToString());
            HttpContext.Response.WriteFile(file.FullName);
            // Flushing sends the buffered file to the client before the file is deleted from disk.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            // Ends the request after the download, so nothing further is written to the response.
            HttpContext.ApplicationInstance.CompleteRequest();

        }
        #endregion
        private ILog log = log4net.LogManager.GetLogger(typeof(MenuRoleController));
    }
}
