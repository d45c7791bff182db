/*
 * Serves the user admin pages: an edit view, a save endpoint, an Excel export and an HTML checkbox
 * tree for picking users. Several list endpoints also write users, menu roles, stations, positions
 * and departments as JavaScript object-literal text shaped {Rows:[...]}. Five services are set
 * through properties and must be assigned before the actions run. Save turns the posted station,
 * position, department and role IDs into entities through those services, then calls
 * UserService.SaveOrUpdate. The department builders recurse over children: childDepartments nests
 * child arrays, childDepartment gathers the users of a department and all its descendants into one
 * flat list, and DepartmentStr nests ul/li markup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Data;
using QUAROREX.Model;
using QUAROREX.Tool;
using QUAROREX.Service.IService;
using log4net;
using System.Text;
using System.Linq;

namespace QUAROREX.WebSite.Controllers
{
    public class UserController : Controller
    {

        /// <summary>
        /// Follows the same export flow as the menu-role export. A temporary .xlsx of users with
        /// DelFlag 0 is built, then streamed and deleted by downloadfile. Failures are logged and
        /// rethrown.
        /// </summary>
        public void Print()
        {
            try
            {
                string rand = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string fileName = Server.MapPath("~/File/User_Temp_XLS" + rand + ".xlsx");
                DataTable dt1 = new DataTable();
                string sql = "select * from Users WHERE DelFlag=0";
                dt1 = UserService.getUsersToDataTable(sql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt1, fileName);
                downloadfile(fileName);
            }
            catch (Exception ex)
            {
                log.Error("导出User数据错误:" + ex.Message);
                throw;
            }
        }

        #region

        /// <summary>
        /// Backing fields for the five services. None of them is assigned inside this class.
        /// </summary>
        private IMenuRoleService _menuRoleService;
        private IUserService _userService;
        private IStationService _StationService;
        private IPositionsService _PositionsService;
        private IDepartmentService _DepartmentService;
        public IMenuRoleService MenuRoleService
        {
            get { return _menuRoleService; }
            set { _menuRoleService = value; }
        }
        public IUserService UserService
        {
            get { return _userService; }
            set { _userService = value; }
        }
        public IStationService StationService
        {
            get { return _StationService; }
            set { _StationService = value; }
        }
        public IPositionsService PositionsService
        {
            get { return _PositionsService; }
            set { _PositionsService = value; }
        }
        public IDepartmentService DepartmentService
        {
            get { return _DepartmentService; }
            set { _DepartmentService = value; }
        }
        #endregion

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Loads the user for editing together with its roles, station, position and department,
        /// each placed in ViewData under its own key. The placeholder objects created here reach
        /// the view only when ID is empty, or when loading throws before they are replaced. A
        /// loaded user without a station, for example, passes null for Station.
        /// </summary>
        public ActionResult Update(string ID, string type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            User user = new User();
            IList<MenuRole> MenuRoles = new List<MenuRole>();
            Station Station = new Station();
            Positions Positions = new Positions();
            Department Department = new Department();
            if (ID != "")
            {
                try
                {
                    user = UserService.Get(Convert.ToInt32(ID));
                    // Roles are taken only when the user has at least one; otherwise the view gets
                    // the empty list created above.
                    if (user.MenuRoles.Count > 0)
                    {
                        MenuRoles = user.MenuRoles;
                    }
                    Station = user.Station;
                    Positions = user.Positions;
                    Department = user.Department;
                }
                catch (Exception e)
                {
                    // If Get returns null, reading user.MenuRoles throws and control lands here.
                    // Replacing the null keeps ViewData["user"] usable by the view.
                    if (user == null) user = new User();//没有这个ID
                    user.ID = 0;
                }
            }
            else
            {
                user.ID = 0;
            }
            ViewData["user"] = user;
            ViewData["MenuRoles"] = MenuRoles;
            ViewData["Station"] = Station;
            ViewData["Positions"] = Positions;
            ViewData["Department"] = Department;
            return View();
        }

        /// <summary>
        /// MenuRoles is a comma-separated list of role IDs. For an existing user, the stored entity
        /// is loaded and the posted fields are copied onto it. For ID 0 or below, the posted object
        /// itself becomes the new record. Both branches end in SaveOrUpdate, and any exception
        /// comes back as Success false with its message.
        /// </summary>
        public JsonResult Save(User user, string MenuRoles)
        {
            User u = new User();
            try
            {
                if (user.ID > 0)
                {
                    u = UserService.Get(user.ID);
                    if (MenuRoles != null)//提交了角色（空即清除全部）
                    {
                        IList<MenuRole> ms = new List<MenuRole>();
                        // RemoveEmptyEntries drops blank pieces. '3,,5,' yields IDs 3 and 5, and
                        // an empty string yields an empty list, which clears every role.
                        string[] strs = MenuRoles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < strs.Length; i++)
                        {
                            MenuRole ms1 = MenuRoleService.Get(Convert.ToInt32(strs[i]));
                            ms.Add(ms1);
                        }
                        u.MenuRoles = ms;
                    }
                    // Station, position and department are reloaded from their services by ID, so
                    // each foreign-key ID and its navigation property point at the same record.
                    u.StationID = user.StationID;
                    u.PositionsID = user.PositionsID;
                    u.DepartmentID = user.DepartmentID;
                    u.Station = StationService.Get(user.StationID);
                    u.Positions = PositionsService.Get(user.PositionsID);
                    u.Department = DepartmentService.Get(user.DepartmentID);
                    // Name, description, Remarks and DelFlag come from the post. Other stored
                    // fields, Password among them, keep their saved values.
                    u.Name = user.Name;
                    u.description = user.description;
                    u.Remarks = user.Remarks;
                    u.DelFlag = user.DelFlag;
                }
                else
                {
                    // The model-bound object is saved as it is, so every field bound from the
                    // request goes into the new record.
                    u = user;
                    // New users get the DefaultPassword app setting, hashed by
                    // UserDao.HashPassword together with the login code. Any posted Password is
                    // overwritten.
                    u.Password = QUAROREX.Dao.Dao.UserDao.HashPassword(u.LoginCode, System.Configuration.ConfigurationManager.AppSettings["DefaultPassword"]);
                    u.Station = StationService.Get(user.StationID);
                    u.Positions = PositionsService.Get(user.PositionsID);
                    u.Department = DepartmentService.Get(user.DepartmentID);
                    // Roles are set only when a non-empty list arrives. This split keeps empty
                    // pieces, so '3,5,' gives a trailing '' that Convert.ToInt32 rejects, and the
                    // catch then returns Success false.
                    if (!string.IsNullOrEmpty(MenuRoles))
                    {
                        IList<MenuRole> ms = new List<MenuRole>();
                        string[] strs = MenuRoles.Split(',');
                        for (int i = 0; i < strs.Length; i++)
                        {
                            MenuRole ms1 = MenuRoleService.Get(Convert.ToInt32(strs[i]));
                            ms.Add(ms1);
                        }
                        u.MenuRoles = ms;
                    }
                }
                UserService.SaveOrUpdate(u);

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
                loginResult.Message = e.Message;
                loginResult.ReturnUrl = "";
                return Json(loginResult);
            }
        }

        #region Excel导出

        /// <summary>
        /// Same download routine as in MenuRoleController. It sends the file as an attachment,
        /// deletes it after flushing and ends the request.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {
            System.IO.FileInfo file = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";

            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(file.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", file.Length.ToString());
            HttpContext.Response.WriteFile(file.FullName);
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            HttpContext.ApplicationInstance.CompleteRequest();

        }
        #endregion

        /// <summary>
        /// Wraps the output of childUsers in {Rows:[...]} for the user grid.
        /// </summary>
        public string getRootUsers()
        {
            string str = "{Rows:[";
            IList users = UserService.getRootUsers();
            str += childUsers(users);
            str += "]}";
            return str;
        }
        /// <summary>
        /// Uses the same row format, comma handling and skipping of deleted rows as childMenuRoles.
        /// It also writes the Station, Department and Positions names, each only when that relation
        /// is not null, so the set of keys can differ between rows.
        /// </summary>
        public string childUsers(IList users)
        {
            string str = "";
            for (int i = 0; i < users.Count; i++)
            {
                User user = (User)users[i];
                if (!user.DelFlag)
                {
                    string s = "{";
                    s += "ID:" + user.ID + ",";
                    s = s + "Name:'" + HttpUtility.JavaScriptStringEncode(user.Name) + "',";
                    s = s + "description:'" + HttpUtility.JavaScriptStringEncode(user.description) + "',";
                    s = s + "Remarks:'" + HttpUtility.JavaScriptStringEncode(user.Remarks) + "',";
                    if (user.Station != null)
                    {
                        s = s + "Station:'" + HttpUtility.JavaScriptStringEncode(user.Station.Name) + "',";
                    }
                    if (user.Department != null)
                    {
                        s = s + "Department:'" + HttpUtility.JavaScriptStringEncode(user.Department.Name) + "',";
                    }
                    if (user.Positions != null)
                    {
                        s = s + "Positions:'" + HttpUtility.JavaScriptStringEncode(user.Positions.Name) + "',";
                    }
                    // Role names are joined with commas into one string. The Count check
                    // guarantees a trailing comma for Substring to remove. Example: roles Admin
                    // and Clerk give 'Admin,Clerk,', then 'Admin,Clerk'.
                    if (user.MenuRoles.Count > 0)
                    {
                        string strr = "";
                        foreach (MenuRole r in user.MenuRoles)
                        {
                            strr = strr + r.Name + ",";
                        }
                        strr = strr.Substring(0, strr.Length - 1);
                        s = s + "MenuRoles:'" + HttpUtility.JavaScriptStringEncode(strr) + "',";
                    }
                    string DelFlag = "0";
                    if (user.DelFlag)
                        DelFlag = "1";
                    s = s + "DelFlag:'" + DelFlag + "'";
                    s += "}";
                    str += s;
                    if (i < users.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Produces the same output as the menu-role controller's version of this method, served
        /// from this controller as well.
        /// </summary>
        public string getRootMenuRoles()
        {
            string str = "{Rows:[";
            IList menuRoles = MenuRoleService.getRootMenuRoles();
            str += childMenuRoles(menuRoles);
            str += "]}";
            return str;
        }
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
        /// Stations are written in the same flat row format as childMenuRoles, with deleted rows
        /// skipped.
        /// </summary>
        public string getRootStations()
        {
            string str = "{Rows:[";
            IList stations = StationService.getRootStations();
            str += childStations(stations);
            str += "]}";
            return str;
        }
        public string childStations(IList stations)
        {
            string str = "";
            for (int i = 0; i < stations.Count; i++)
            {
                Station station = (Station)stations[i];
                if (!station.DelFlag)
                {
                    string s = "{";
                    s += "ID:" + station.ID + ",";
                    s = s + "Name:'" + HttpUtility.JavaScriptStringEncode(station.Name) + "',";
                    s = s + "description:'" + HttpUtility.JavaScriptStringEncode(station.description) + "',";
                    s = s + "Remarks:'" + HttpUtility.JavaScriptStringEncode(station.Remarks) + "',";
                    string DelFlag = "0";
                    if (station.DelFlag)
                        DelFlag = "1";
                    s = s + "DelFlag:'" + DelFlag + "'";
                    s += "}";
                    str += s;
                    if (i < stations.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Positions are written in the same flat row format as childMenuRoles, with deleted rows
        /// skipped.
        /// </summary>
        public string getRootPositions()
        {
            string str = "{Rows:[";
            IList positionsList = PositionsService.getRootPositions();
            str += childPositions(positionsList);
            str += "]}";
            return str;
        }
        public string childPositions(IList positionsList)
        {
            string str = "";
            for (int i = 0; i < positionsList.Count; i++)
            {
                Positions positions = (Positions)positionsList[i];
                if (!positions.DelFlag)
                {
                    string s = "{";
                    s += "ID:" + positions.ID + ",";
                    s = s + "Name:'" + HttpUtility.JavaScriptStringEncode(positions.Name) + "',";
                    s = s + "description:'" + HttpUtility.JavaScriptStringEncode(positions.description) + "',";
                    s = s + "Remarks:'" + HttpUtility.JavaScriptStringEncode(positions.Remarks) + "',";
                    string DelFlag = "0";
                    if (positions.DelFlag)
                        DelFlag = "1";
                    s = s + "DelFlag:'" + DelFlag + "'";
                    s += "}";
                    str += s;
                    if (i < positionsList.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        public string getRootDepartments()
        {
            string str = "{Rows:[";
            IList departments = DepartmentService.getRootDepartments();
            str += childDepartments(departments);
            str += "]}";
            return str;
        }
        /// <summary>
        /// Builds the department tree. Each kept department carries its PID and, when it has
        /// children, a nested children array built by recursion. A deleted department is skipped
        /// together with its whole subtree, because recursion only runs for kept departments.
        /// </summary>
        public string childDepartments(IList departments)
        {
            string str = "";
            for (int i = 0; i < departments.Count; i++)
            {
                Department department = (Department)departments[i];
                if (!department.DelFlag)
                {
                    string s = "{";
                    // PID comes from the loaded parent when there is one; otherwise it comes from
                    // the stored PID value.
                    if (department.parent != null)
                    {
                        s += "ID:" + department.ID + ",";
                        s = s + "PID:" + department.parent.ID + ",";

                    }
                    else
                    {
                        s += "ID:" + department.ID + ",";
                        s = s + "PID:" + department.PID + ",";
                    }
                    s = s + "Name:'" + HttpUtility.JavaScriptStringEncode(department.Name) + "',";
                    s = s + "description:'" + HttpUtility.JavaScriptStringEncode(department.description) + "',";
                    s = s + "Remarks:'" + HttpUtility.JavaScriptStringEncode(department.Remarks) + "',";
                    string DelFlag = "0";
                    if (department.DelFlag)
                        DelFlag = "1";
                    s = s + "DelFlag:'" + DelFlag + "'";
                    if (department.children.Count > 0)
                    {
                        s += ",children:[";
                        // The cast lets the children be passed back into this same method, which
                        // takes a non-generic IList.
                        s += childDepartments((IList)department.children);
                        s += "]";
                    }
                    s += "}";
                    str += s;
                    if (i < departments.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Returns '' rather than an empty Rows list when ID is empty or no department has that ID.
        /// Otherwise it returns the users of the department and all its descendants.
        /// </summary>
        public string getUsersByDepartment(string ID)
        {
            if ("".Equals(ID))
            {
                return "";
            }
            Department dp = DepartmentService.Get(Convert.ToInt32(ID));
            if (dp != null)
                return childDepartment(dp);
            return "";
        }
        /// <summary>
        /// Lists the department's own non-deleted users first, then appends the rows of each child
        /// department by recursion. Child departments are visited whatever their DelFlag.
        /// </summary>
        public string childDepartment(Department dp)
        {
            string str = "{Rows:[";
            if (dp != null)
            {
                if (dp.Users.Count > 0)
                {
                    str += childUsersD(dp.Users);
                }
                if (dp.children.Count > 0)
                {
                    foreach (Department d in dp.children)
                    {
                        string rows = childDepartment(d);//下级部门的用户
                        // Cuts the '{Rows:[' prefix (7 characters) and the ']}' suffix (2
                        // characters) from the child's result. Example: '{Rows:[{ID:1}]}' has 15
                        // characters, so Substring(7, 15 - 9) gives '{ID:1}'. An empty child,
                        // '{Rows:[]}', gives ''.
                        rows = rows.Substring("{Rows:[".Length, rows.Length - "{Rows:[]}".Length);
                        // A comma is added only when str already holds a row, that is, when it no
                        // longer ends with '['. Empty child results add nothing.
                        if (rows != "") str += (str.EndsWith("[") ? "" : ",") + rows;
                    }
                }
            }
            str += "]}";
            return str;
        }
        /// <summary>
        /// Same as childUsers, but takes the typed IList&lt;User&gt; from Department.Users.
        /// </summary>
        public string childUsersD(IList<User> users)
        {
            string str = "";
            for (int i = 0; i < users.Count; i++)
            {
                User user = users[i];
                if (!user.DelFlag)
                {
                    string s = "{";
                    s += "ID:" + user.ID + ",";
                    s = s + "Name:'" + HttpUtility.JavaScriptStringEncode(user.Name) + "',";
                    s = s + "description:'" + HttpUtility.JavaScriptStringEncode(user.description) + "',";
                    s = s + "Remarks:'" + HttpUtility.JavaScriptStringEncode(user.Remarks) + "',";
                    if (user.Station != null)
                    {
                        s = s + "Station:'" + HttpUtility.JavaScriptStringEncode(user.Station.Name) + "',";
                    }
                    if (user.Department != null)
                    {
                        s = s + "Department:'" + HttpUtility.JavaScriptStringEncode(user.Department.Name) + "',";
                    }
                    if (user.Positions != null)
                    {
                        s = s + "Positions:'" + HttpUtility.JavaScriptStringEncode(user.Positions.Name) + "',";
                    }
                    if (user.MenuRoles.Count > 0)
                    {
                        string strr = "";
                        foreach (MenuRole r in user.MenuRoles)
                        {
                            strr = strr + r.Name + ",";
                        }
                        strr = strr.Substring(0, strr.Length - 1);
                        s = s + "MenuRoles:'" + HttpUtility.JavaScriptStringEncode(strr) + "',";
                    }
                    string DelFlag = "0";
                    if (user.DelFlag)
                        DelFlag = "1";
                    s = s + "DelFlag:'" + DelFlag + "'";
                    s += "}";
                    str += s;
                    if (i < users.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }

        /// <summary>
        /// Builds the user-picker markup in memory. If building throws, the exception message is
        /// put into ViewData["Html"] in place of the markup.
        /// </summary>
        public ActionResult SelectUser()
        {
            IList Departments = DepartmentService.getRootDepartments();
            string Html = "";
            try
            {
                Html = DepartmentStr(Departments);
            }
            catch (Exception e)
            {
                Html = e.Message;
            }
            ViewData["Html"] = Html;
            return View();
        }

        /// <summary>
        /// Each department becomes its own &lt;ul&gt;&lt;li&gt;. It holds a checkbox, then the
        /// department name with a minus-sign icon when it has children or a leaf icon otherwise.
        /// Next comes one checkbox per user, with the user ID as value and the name in a text
        /// attribute. The children's markup is nested inside the same &lt;li&gt;. DelFlag is not
        /// checked here. Names are HTML-encoded.
        /// </summary>
        public string DepartmentStr(IList DepartmentList)
        {
            string str = "";
            try
            {
                if (DepartmentList.Count > 0)
                {
                    for (int i = 0; i < DepartmentList.Count; i++)
                    {
                        Department department = (Department)DepartmentList[i];
                        string s = "<ul><li>";
                        s += "<input type=\"checkbox\" name=\"select\" value=\"checkbox\" />";
                        if (department.children.Count > 0)
                        {

                            s += "<span><i class=\"icon-minus-sign\"></i> " + HttpUtility.HtmlEncode(department.Name) + "</span>";
                        }
                        else
                        {
                            s += "<span><i class=\"icon-leaf\"></i>" + HttpUtility.HtmlEncode(department.Name) + "</span>";
                        }

                        if (department.Users.Count > 0)
                        {
                            foreach (User user in department.Users)
                            {
                                s = s + "<input type=\"checkbox\" name=\"user\" value=\"" + user.ID + "\" text=\"" + HttpUtility.HtmlEncode(user.Name) + "\" />" + HttpUtility.HtmlEncode(user.Name) + "  ";
                            }
                        }
                        if (department.children.Count > 0)
                        {
                            // ToArray turns the children collection into an array, which
                            // implements IList, so it can be passed back into this method.
                            IList CDepartmentList = department.children.ToArray();
                            s += DepartmentStr(CDepartmentList);
                        }
                        s += "</li></ul>";
                        str += s;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return str;
        }

        /// <summary>
        /// Logger that Print uses for export failures.
        /// </summary>
        private ILog log = log4net.LogManager.GetLogger(typeof(UserController));

        public ActionResult Test()
        {
            return View();
        }
    }
}
