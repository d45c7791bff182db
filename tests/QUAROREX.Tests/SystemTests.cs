/*
 * End-to-end xUnit tests that drive the system-management screens of a running site over HTTP,
 * using a Site helper logged in as admin. They cover departments, menus, menu roles, users,
 * stations, positions, the desk and uploads. Each test creates its own records with names from
 * Site.Unique, so tests sharing one database do not collide. Most tests follow one path: add a
 * record, then save it again with an apostrophe in its name. They then check the list JSON, the
 * picker HTML and the Xlsx export. Finally they check that deleting is refused while something
 * still uses the record, and that deleting a fresh, unused record succeeds.
 */
using System.Net;
using Xunit;

namespace QUAROREX.Tests
{
    /// <summary>System management: departments, menus, menu roles, users, stations, positions, desk, uploads.</summary>
    public class SystemTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own admin Site.
        /// </summary>
        private readonly Site site = Site.Admin();

        [Fact]
        public void DepartmentsAddEditMoveDeleteExportAndPick()
        {
            string parentName = Site.Unique("研发"), childName = Site.Unique("一组");
            string parent = site.Add("Department", "getRootDepartments", parentName, ("PID", "0"));
            string child = site.Add("Department", "getRootDepartments", childName, ("PID", "0"));
            site.Json("/Department/Save", true, ("ID", child), ("DelFlag", "false"), ("Name", childName + "'s"), ("description", "改"), ("PID", parent));
            Assert.Contains("children:[{ID:" + child + ",PID:" + parent + ",Name:'" + childName + "\\u0027s',description:'改'", site.Get("/Department/getRootDepartments"));
            Assert.Contains("{id:" + child + ",pid:" + parent + ",text:'" + childName + "\\u0027s',}", site.Get("/Department/GetDepartments"));
            // The edit page names the current parent in its hint.
            Assert.Contains("（当前：" + parentName + "）", site.Get("/Department/Update?ID=" + child + "&type=edit"));
            // An ID with no department must still give a 200 page rather than an error.
            Assert.Equal(HttpStatusCode.OK, site.Send("/Department/Update?ID=999999&type=edit").StatusCode);
            Assert.Contains("value=\"" + child + "\" text=\"" + childName + "&#39;s\"", site.Get("/Department/SelectDepartment"));
            Assert.Contains(childName, site.Xlsx("/Department/Print"));

            // Order matters here. The parent's delete is tried while the child still sits under
            // it, which gives the has-children refusal. The child's delete is tried only after a
            // user has been put in it, which gives the has-users refusal.
            Assert.Equal("该部门有下级部门，不能删除", site.Json("/Department/Save", false, ("ID", parent), ("DelFlag", "true"), ("PID", "0")));
            string staff = Site.Unique("员工");
            site.Json("/User/Save", true, ("ID", "0"), ("Name", staff), ("LoginCode", Site.Unique("u")), ("DepartmentID", child), ("MenuRoles", ""));
            // Asking for users by the parent ID returns a user who belongs to the child
            // department.
            Assert.Contains("Name:'" + staff + "'", site.Get("/User/getUsersByDepartment?ID=" + parent));
            Assert.Equal("该部门下存在用户，不能删除", site.Json("/Department/Save", false, ("ID", child), ("DelFlag", "true"), ("PID", parent)));
            // A department with neither children nor users is the case where deletion goes
            // through.
            string empty = site.Add("Department", "getRootDepartments", Site.Unique("空"), ("PID", parent));
            site.Json("/Department/Save", true, ("ID", empty), ("DelFlag", "true"), ("PID", parent));
            string departments = site.Get("/Department/getRootDepartments");
            Assert.DoesNotContain("ID:" + empty + ",", departments);
            // Removing a row must not leave a separator just before the closing bracket.
            Assert.DoesNotContain(",]", departments);
        }

        [Fact]
        public void MenusWithRolesRefuseDeleteAndExport()
        {
            string role = site.Add("MenuRole", "getRootMenuRoles", Site.Unique("角色"));
            string name = Site.Unique("菜单");
            // Attaches the new role to the menu so that both delete refusals below can be
            // triggered.
            string menu = site.Add("Menu", "getRootMenus", name, ("url", "/x/Index"), ("PID", "1"), ("MenuRoles", role));
            Assert.Contains("ID:" + menu + ",PID:1,Name:'" + name + "',description:'',url:'/x/Index'", site.Get("/Menu/getRootMenus"));
            // The edit page preselects the attached role.
            Assert.Contains("'MenuRoles', '" + role + "'", site.Get("/Menu/Update?ID=" + menu + "&type=edit"));
            // The menu–role link blocks deletion from both sides: the menu while it has roles, and
            // the role while a menu holds it.
            Assert.Equal("尚有群组在使用该菜单，不能删除", site.Json("/Menu/Save", false, ("ID", menu), ("DelFlag", "true"), ("PID", "1")));
            Assert.Equal("尚有菜单在使用该角色，不能删除", site.Json("/MenuRole/Save", false, ("ID", role), ("DelFlag", "true")));
            Assert.Contains(name, site.Xlsx("/Menu/Print"));
            // with its roles cleared the menu can go
            site.Json("/Menu/Save", true, ("ID", menu), ("DelFlag", "false"), ("Name", name), ("url", "/x/Index"), ("PID", "1"), ("MenuRoles", ""));
            site.Json("/Menu/Save", true, ("ID", menu), ("DelFlag", "true"), ("PID", "1"));
            Assert.DoesNotContain(",]", site.Get("/Menu/getRootMenus"));
        }

        [Fact]
        public void MenuRolesEditDeleteAndExport()
        {
            string name = Site.Unique("角色");
            string role = site.Add("MenuRole", "getRootMenuRoles", name);
            // The trailing apostrophe in Remarks checks that this field is escaped too.
            site.Json("/MenuRole/Save", true, ("ID", role), ("DelFlag", "false"), ("Name", name), ("Remarks", "备注'"));
            Assert.Contains("Name:'" + name + "',description:'',Remarks:'备注\\u0027'", site.Get("/MenuRole/getRootMenuRoles"));
            Assert.Contains(name, site.Xlsx("/MenuRole/Print"));
            // A user holding the role is enough to block deleting it.
            site.Json("/User/Save", true, ("ID", "0"), ("Name", Site.Unique("员工")), ("LoginCode", Site.Unique("u")), ("MenuRoles", role));
            Assert.Equal("尚有用户在使用该角色，不能删除", site.Json("/MenuRole/Save", false, ("ID", role), ("DelFlag", "true")));
            string free = site.Add("MenuRole", "getRootMenuRoles", Site.Unique("闲"));
            site.Json("/MenuRole/Save", true, ("ID", free), ("DelFlag", "true"));
            Assert.DoesNotContain("ID:" + free + ",", site.Get("/MenuRole/getRootMenuRoles"));
        }

        [Fact]
        public void NewUserGetsDefaultPasswordAndIsListedPickedAndExported()
        {
            string dep = site.Add("Department", "getRootDepartments", Site.Unique("部"), ("PID", "0"));
            string station = site.Add("Station", "getRootStations", Site.Unique("岗"));
            string positions = site.Add("Positions", "getRootPositions", Site.Unique("职"));
            string name = Site.Unique("用户"), login = Site.Unique("login");
            // Role 1 is the one the department listing below shows by name.
            string user = site.Add("User", "getRootUsers", name, ("LoginCode", login), ("StationID", station), ("PositionsID", positions), ("DepartmentID", dep), ("MenuRoles", "1"));
            // saved again without roles, they stay
            site.Json("/User/Save", true, ("ID", user), ("Name", name + "'s"), ("StationID", station), ("PositionsID", positions), ("DepartmentID", dep));
            // A user saved with DelFlag true must vanish from the department listing without
            // leaving a dangling separator.
            string gone = site.Add("User", "getRootUsers", Site.Unique("离职"), ("LoginCode", Site.Unique("g")), ("DepartmentID", dep), ("MenuRoles", ""));
            site.Json("/User/Save", true, ("ID", gone), ("DelFlag", "true"), ("DepartmentID", dep), ("MenuRoles", ""));
            string listed = site.Get("/User/getUsersByDepartment?ID=" + dep);
            Assert.Contains("ID:" + user + ",Name:'" + name + "\\u0027s'", listed);
            Assert.Contains("MenuRoles:'系统管理组'", listed);
            Assert.DoesNotContain(",]", listed);
            Assert.Contains("name=\"user\" value=\"" + user + "\" text=\"" + name + "&#39;s\"", site.Get("/User/SelectUser"));
            string xlsx = site.Xlsx("/User/Print");
            Assert.Contains(name, xlsx);
            // The export must not carry the default password as a cell value.
            Assert.DoesNotContain(">123456<", xlsx);
            Assert.Contains("用户测试页", site.Get("/User/Test"));

            // A separate Site without the admin session logs in with 123456, a password the test
            // never set, and the test expects the reply "1".
            var newcomer = new Site();
            Assert.Equal("1", newcomer.Post("/Login/Login", ("LoginCode", login), ("Password", "123456")));
            Assert.Contains("欢迎，" + name, newcomer.Get("/Home/Main"));
        }

        [Theory]
        [InlineData("Station", "getRootStations", "SelectStation", "尚有用户在使用该岗位，不能删除", "StationID")]
        [InlineData("Positions", "getRootPositions", "SelectPositions", "尚有用户在使用该职务，不能删除", "PositionsID")]
        public void StationsAndPositionsRefuseDeleteWhileHeld(string controller, string list, string picker, string refusal, string userField)
        {
            string name = Site.Unique("名");
            string id = site.Add(controller, list, name);
            site.Json("/" + controller + "/Save", true, ("ID", id), ("DelFlag", "false"), ("Name", name + "'s"));
            Assert.Contains("ID:" + id + ",Name:'" + name + "\\u0027s'", site.Get("/" + controller + "/" + list));
            Assert.Contains("value=\"" + id + "\" text=\"" + name + "&#39;s\"", site.Get("/" + controller + "/" + picker));
            Assert.Contains(name, site.Xlsx("/" + controller + "/Print"));
            // Two exports of the same data must give different LastExport values.
            string export = site.LastExport;
            site.Xlsx("/" + controller + "/Print");
            Assert.NotEqual(export, site.LastExport);
            // Filling the user field named by the case (StationID or PositionsID) with this record
            // is what makes the delete refusal appear.
            site.Json("/User/Save", true, ("ID", "0"), ("Name", Site.Unique("员工")), ("LoginCode", Site.Unique("u")), (userField, id), ("MenuRoles", ""));
            Assert.Equal(refusal, site.Json("/" + controller + "/Save", false, ("ID", id), ("DelFlag", "true")));
            string free = site.Add(controller, list, Site.Unique("闲"));
            site.Json("/" + controller + "/Save", true, ("ID", free), ("DelFlag", "true"), ("Name", "x"));
            Assert.DoesNotContain("ID:" + free + ",", site.Get("/" + controller + "/" + list));
        }

        [Fact]
        public void DeskShowsServerTimeAndPendingCount()
        {
            // The server time comes back as plain yyyy-MM-dd HH:mm:ss text.
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", site.Get("/Home/GetServerDateTime"));
            // The pending count for ID 1 is bare digits with nothing around them.
            Assert.Matches("^\\d+$", site.Json("/Home/GetMessage", true, ("ID", "1")));
        }

        [Fact]
        public void UploadsAreStored()
        {
            var form = new MultipartFormDataContent();
            // The file field must be named Filedata. A .png is accepted, the reply is its file
            // name, and the same three bytes are then served from /upload/images.
            form.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), "Filedata", "shot.png");
            Assert.Equal("shot.png", site.Post("/Shared/UploadFile", form));
            Assert.Equal(3, site.Send("/upload/images/shot.png").Content.ReadAsByteArrayAsync().Result.Length);
            var doc = new MultipartFormDataContent();
            doc.Add(new ByteArrayContent(new byte[] { 1 }), "file", "a.doc");
            // This endpoint takes a field named file and answers "true" for a .doc.
            Assert.Equal("true", site.Post("/upload.aspx", doc));
            var text = new MultipartFormDataContent();
            text.Add(new ByteArrayContent(new byte[] { 1 }), "Filedata", "notes.txt");
            // A .txt file gets an empty reply instead of a file name.
            Assert.Equal("", site.Post("/Shared/UploadFile", text));
        }
    }
}
