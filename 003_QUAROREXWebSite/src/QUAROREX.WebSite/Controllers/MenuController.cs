/*
 * Manages menus and the menu roles that grant access to them. GetMenus builds the signed-in user's
 * navigation: it collects the IDs of the user's menu roles and queries the distinct non-deleted
 * menus linked to any of them. It returns a flat id/pid/text/url/description JavaScript literal.
 * getRootMenus with childMenus, and getRootMenuRoles with childMenuRoles, build Rows lists for
 * grids. Update fills the edit form, including the assigned roles. Save writes the fields and the
 * role list and refuses a soft delete while roles still use the menu. Print and downloadfile
 * export the live rows to an xlsx file and stream it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    public class MenuController : Controller
    {
        #region 初始化属性

        /// <summary>
        /// The menu, user and menu-role services are set only through their public properties.
        /// </summary>
        private IMenuService _MenuService;

        private IUserService _UserService;

        private IMenuRoleService _MenuRoleService;

        private ILog log = LogManager.GetLogger(typeof(MenuController));

        public IMenuService MenuService { get { return _MenuService; } set { _MenuService = value; } }

        public IUserService UserService { get { return _UserService; } set { _UserService = value; } }

        public IMenuRoleService MenuRoleService { get { return _MenuRoleService; } set { _MenuRoleService = value; } }

        #endregion


        /// <summary>
        /// Builds a uniquely named temporary xlsx file and hands it to downloadfile, which streams
        /// it and deletes it.
        /// </summary>
        public void Print()
        {
            try
            {
                // A timestamp plus a dashless GUID keeps concurrent exports from sharing a file
                // name.
                string TimeNow = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");

                string strPath = Server.MapPath("~/File/Menu_Temp_XLS" + TimeNow + ".xlsx");

                DataTable dt = new DataTable();
                String commandText = "select * from Menu WHERE DelFlag=0";
                // Only the first table of the returned DataSet is written.
                dt = MenuService.getMenusToDataTable(commandText).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt, strPath);

                //Download
                downloadfile(strPath);

            }
            catch (Exception ex)
            {
                log.Error("导出Menu数据错误:" + ex.Message);
                // Logged and then rethrown, so the request still fails.
                throw;
            }
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Wraps the flat role list from childMenuRoles in {Rows:[...]}.
        /// </summary>
        public string getRootMenuRoles()
        {
            string json = "{Rows:[";

            IList list = MenuRoleService.getRootMenuRoles();
            json = json + childMenuRoles(list);

            json = json + "]}";
            return json;
        }

        /// <summary>
        /// Unlike childMenus, this method does not recurse and writes no PID. Deleted roles are
        /// skipped, and TrimEnd removes a comma left behind when the last entries were skipped; for
        /// example, roles R1 and R2 with R2 deleted give "{R1},", which is trimmed to "{R1}".
        /// </summary>
        public string childMenuRoles(IList userRoles)
        {
            string json = "";
            for (int i = 0; i < userRoles.Count; i++)
            {
                Model.MenuRole node = (Model.MenuRole)userRoles[i];
                if (!node.DelFlag)
                {
                    string childjson = "{";
                    childjson = childjson + "ID:" + node.ID + ",";

                    childjson = childjson + "Name:'" + HttpUtility.JavaScriptStringEncode(node.Name) + "',";
                    childjson = childjson + "description:'" + HttpUtility.JavaScriptStringEncode(node.description) + "',";
                    childjson = childjson + "Remarks:'" + HttpUtility.JavaScriptStringEncode(node.Remarks) + "',";
                    String delFlagStr = "0";
                    if (node.DelFlag) delFlagStr = "1";
                    childjson = childjson + "DelFlag:'" + delFlagStr + "'";

                    childjson = childjson + "}";
                    json = json + childjson;
                    if (i < userRoles.Count - 1)
                    {
                        json = json + ",";
                    }
                }

            }
            return json.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Like the department form, plus a MenuRoles list that starts empty, so the view always
        /// receives a list.
        /// </summary>
        public ActionResult Update(String ID, String type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            int pid = 0;
            String pname = "";

            Model.Menu menu = new Model.Menu();
            IList<Model.MenuRole> menuroles = new List<Model.MenuRole>();
            if (ID != "")
            {
                try
                {
                    // A non-numeric ID makes Convert.ToInt32 throw, which lands in the catch and
                    // gives a blank form.
                    menu = MenuService.Get(Convert.ToInt32(ID));
                    if (menu.parent == null)
                    {
                        pid = 0;
                        pname = "";
                    }
                    else
                    {
                        pid = menu.parent.ID;
                        pname = menu.parent.Name;
                    }
                    if (menu.MenuRoles.Count > 0)
                    {
                        // The stored collection replaces the empty default only when it has
                        // entries.
                        menuroles = menu.MenuRoles;
                    }
                }
                catch (Exception e)
                {
                    // If Get returned null, reading parent threw; an empty menu then takes its
                    // place.
                    if (menu == null) menu = new Model.Menu();//没有这个ID
                    menu.ID = 0;
                    pid = 0;
                    pname = "";
                }
            }
            else
            {
                menu.ID = 0;
                pid = 0;
                pname = "";
            }
            ViewData["menu"] = menu;
            ViewData["PID"] = pid;
            ViewData["PIDName"] = pname;
            ViewData["MenuRoles"] = menuroles;
            return View();
        }

        /// <summary>
        /// Returns an empty string when there is no cookie, when the user has no menu roles, or
        /// when the query finds no menus.
        /// </summary>
        public String GetMenus()
        {
            String jsonstr = "";
            HttpCookie user = Request.Cookies["User"];
            if (user != null)
            {
                Model.User currentuser = UserService.Get(Convert.ToInt32(user["ID"]));


                // Starting with "0" means the IN list is never empty; for example, roles 3 and 7
                // give "0,3,7".
                String menuroleIDs = "0";
                if (currentuser.MenuRoles.Count > 0)
                {
                    IEnumerator<Model.MenuRole> myEnumerator = currentuser.MenuRoles.GetEnumerator();
                    while (myEnumerator.MoveNext())
                    {
                        Model.MenuRole menuRole = myEnumerator.Current;
                        menuroleIDs = menuroleIDs + "," + menuRole.ID;
                    }


                    // distinct stops a menu linked through several of the user's roles from
                    // appearing once per role.
                    String cmdText = " select distinct a.id,isnull(a.PID,0) pid,isnull(a.Name,'') text,isnull(a.url,''),isnull(a.description,'') description from Menu a inner join Menu_MenuRole  b on a.ID=b.MenuID where a.DelFlag=0 and b.MenuRoleID in(" + menuroleIDs + ") ";
                    IList results = MenuService.getMenus(cmdText);
                    if (results.Count > 0)
                    {
                        jsonstr = "[";
                        // Columns in select order: [0] id, [1] pid, [2] text, [3] url, [4]
                        // description; the isnull defaults make the casts succeed.
                        foreach (object[] r in results)
                        {
                            jsonstr = jsonstr + "{";
                            jsonstr = jsonstr + "id:" + ((int)r[0]) + ",";
                            jsonstr = jsonstr + "pid:" + ((int)r[1]) + ",";
                            jsonstr = jsonstr + "text:'" + HttpUtility.JavaScriptStringEncode((string)r[2]) + "',";
                            jsonstr = jsonstr + "url:'" + HttpUtility.JavaScriptStringEncode((string)r[3]) + "',";

                            jsonstr = jsonstr + "description:'" + HttpUtility.JavaScriptStringEncode((string)r[4]) + "'";

                            jsonstr = jsonstr + "},";
                        }
                        // There is at least one row here, so the final character is always the
                        // comma to remove.
                        jsonstr = jsonstr.Substring(0, jsonstr.Length - 1); //将最后的逗号删了
                        jsonstr = jsonstr + "]";
                    }
                }

            }

            return jsonstr;
        }

        /// <summary>
        /// Wraps the recursive childMenus output in {Rows:[...]}.
        /// </summary>
        public string getRootMenus()
        {
            string json = "{Rows:[";

            IList list = MenuService.getRootMenus();
            json = json + childMenus(list);

            json = json + "]}";
            return json;
        }

        /// <summary>
        /// Same walk and comma handling as childMenuRoles, but it adds PID and url and recurses
        /// into non-empty children arrays.
        /// </summary>
        public string childMenus(IList menus)
        {
            string json = "";
            for (int i = 0; i < menus.Count; i++)
            {
                Model.Menu node = (Model.Menu)menus[i];
                if (!node.DelFlag)
                {
                    string childjson = "{";
                    childjson = childjson + "ID:" + node.ID + ",";
                    // The attached parent's ID is preferred, with the PID property as the
                    // fallback.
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
                    childjson = childjson + "url:'" + HttpUtility.JavaScriptStringEncode(node.url) + "',";
                    childjson = childjson + "Remarks:'" + HttpUtility.JavaScriptStringEncode(node.Remarks) + "',";
                    String delFlagStr = "0";
                    if (node.DelFlag) delFlagStr = "1";
                    childjson = childjson + "DelFlag:'" + delFlagStr + "'";

                    if (node.children.Count > 0)
                    {
                        childjson = childjson + ",children:[";
                        childjson = childjson + childMenus((IList)node.children);
                        childjson = childjson + "]";
                    }
                    childjson = childjson + "}";
                    json = json + childjson;
                    if (i < menus.Count - 1)
                    {
                        json = json + ",";
                    }
                }

            }
            return json.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// MenuRoles is a comma-separated list of menu-role IDs, e.g. "3,7". The result is JSON
        /// with Success and Message in every case.
        /// </summary>
        public JsonResult Save(Model.Menu menu, String MenuRoles)
        {
            Model.Menu cuMenu = new Model.Menu();



            try
            {
                // The parent is loaded before branching so that both paths save it.
                if (menu.PID > 0)
                {
                    menu.parent = MenuService.Get(menu.PID);

                }

                if (menu.ID > 0)
                {
                    cuMenu = MenuService.Get(menu.ID);
                    // The check reads the stored role links before any posted MenuRoles are
                    // applied, so a single request that clears the roles and also deletes is still
                    // refused if roles are stored.
                    if (menu.DelFlag) //删除的话 查询是否有下级节点 有则不能删
                    {
                        if (cuMenu.MenuRoles.Count > 0)
                        {
                            LoginResultDTO r = new LoginResultDTO();
                            r.Success = false;
                            r.Message = "尚有群组在使用该菜单，不能删除";
                            r.ReturnUrl = "";
                            return Json(r);
                        }
                    }

                    // A null value means the field was not posted, so the stored roles stay. An
                    // empty string clears them, and RemoveEmptyEntries turns "3,,7," into the IDs
                    // 3 and 7.
                    if (MenuRoles != null)//提交了角色（空即清除全部）
                    {
                        IList<Model.MenuRole> menuroles = new List<Model.MenuRole>();
                        String[] ids = MenuRoles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < ids.Length; i++)
                        {
                            // A non-numeric ID throws here, and the outer catch reports it as a
                            // failure without saving.
                            Model.MenuRole menurole = MenuRoleService.Get(Convert.ToInt32(ids[i]));
                            menuroles.Add(menurole);
                        }
                        cuMenu.MenuRoles = menuroles;
                    }

                    // Only these form fields are copied onto the stored entity; any other stored
                    // values are kept.
                    cuMenu.PID = menu.PID;
                    cuMenu.parent = menu.parent;
                    cuMenu.Name = menu.Name;
                    cuMenu.url = menu.url;
                    cuMenu.description = menu.description;
                    cuMenu.Remarks = menu.Remarks;
                    cuMenu.DelFlag = menu.DelFlag;




                }
                else
                {

                    // New menu: the posted object is saved, and roles are attached only when
                    // MenuRoles is non-empty.
                    cuMenu = menu;
                    if (!string.IsNullOrEmpty(MenuRoles))
                    {
                        IList<Model.MenuRole> menuroles = new List<Model.MenuRole>();
                        String[] ids = MenuRoles.Split(',');
                        for (int i = 0; i < ids.Length; i++)
                        {
                            Model.MenuRole menurole = MenuRoleService.Get(Convert.ToInt32(ids[i]));
                            menuroles.Add(menurole);
                        }
                        cuMenu.MenuRoles = menuroles;
                    }

                }

                // The same call handles both insert and update.
                MenuService.SaveOrUpdate(cuMenu);
                LoginResultDTO r1 = new LoginResultDTO();
                r1.Success = true;
                r1.Message = "成功";
                r1.ReturnUrl = "";
                return Json(r1);
            }
            catch (Exception ex)
            {
                // The exception message goes back with Success false instead of being thrown.
                LoginResultDTO r2 = new LoginResultDTO();
                r2.Success = false;
                r2.Message = ex.Message;
                r2.ReturnUrl = "";
                return Json(r2);
            }
        }

        /// <summary>
        /// NonAction keeps this helper out of routing. It streams the file as an attachment,
        /// deletes it after the flush, and ends the request so nothing else is written.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {
            System.IO.FileInfo FI = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The name is URL-encoded as UTF-8 so that non-ASCII file names survive in the header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FI.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", FI.Length.ToString());
            HttpContext.Response.WriteFile(FI.FullName);
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            HttpContext.ApplicationInstance.CompleteRequest();
        }


    }
}
