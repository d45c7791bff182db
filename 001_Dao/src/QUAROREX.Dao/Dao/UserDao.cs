/*
 * Handles user login, password hashing and first-run seeding. Login hashes the supplied password
 * with HashPassword and matches the stored hash in an HQL query, so the stored hash and the login
 * hash must come from the same function. initData creates the admin account only if none exists.
 * It seeds one role, a menu tree under that role, a position, a station and a department, then
 * links them to the user. The other methods run caller-supplied SQL, either through NHibernate or
 * through an Npgsql adapter into a DataSet.
 */
using System;
using System.Collections.Generic;

using QUAROREX.Dao.Base;
using QUAROREX.Dao.IDao;
using QUAROREX.Model;
using System.Collections;

namespace QUAROREX.Dao.Dao
{
    /// <summary>
    /// The generic CRUD comes from BaseDao&lt;User&gt;, and IUserDao adds the user-specific queries
    /// below.
    /// </summary>
    public class UserDao : BaseDao<User>, IUserDao
    {
        /// <summary>
        /// Returns the users whose LoginCode and password hash both match. A wrong password or
        /// unknown login gives an empty list rather than an exception.
        /// </summary>
        public IList Login(string LoginCode, string Password)
        {
            // Positional parameters carry both values, so the login code and the hash are never
            // spliced into the HQL text.
            string hql = "FROM User WHERE LoginCode = ? AND Password = ?";
            // The plain password is never compared. It is hashed with the login code first,
            // exactly as initData hashes the admin password.
            return HibernateTemplate.Find(hql,LoginCode,HashPassword(LoginCode, Password));
        }

        //密码只存散列：PBKDF2，盐取自登录名
        public static string HashPassword(string LoginCode, string Password)
        {
            // The salt is UTF-8 of "QUAROREX:" plus the login code, with 10000 iterations. A null
            // password is hashed as an empty string. Changing the prefix, the iteration count or
            // the output length would stop every stored hash from matching.
            using (var pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(Password ?? "", System.Text.Encoding.UTF8.GetBytes("QUAROREX:" + LoginCode), 10000))
            {
                // 32 derived bytes encode to a 44-character Base64 string. The result is
                // deterministic for a given login code and password, which is what lets Login
                // match it inside a query.
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        public void initData()
        {
            if (HibernateTemplate.Find("FROM User WHERE LoginCode = ?", "admin").Count > 0) return;//已初始化：再建一个 admin 会让两个都无法登录
            // The role is saved first so its ID exists before every menu and the admin user
            // reference it.
            MenuRole superRole = new MenuRole("系统管理组");
            superRole.Menus = new List<Menu>();
            superRole.ID=Convert.ToInt32(HibernateTemplate.Save(superRole));

            Menu menu1 = new Menu("系统管理");
            menu1.url = "/System/Index";
            menu1.MenuRoles = new List<MenuRole>();
            menu1.MenuRoles.Add(superRole);
            // menu1 has no parent and acts as the top of the seeded tree, and the next nine menus
            // hang directly under it.
            menu1.ID = Convert.ToInt32(HibernateTemplate.Save(menu1));

            Menu menu1_1 = new Menu("菜单管理");
            menu1_1.url = "/Menu/Index";
            menu1_1.MenuRoles = new List<MenuRole>();
            menu1_1.MenuRoles.Add(superRole);
            menu1_1.parent = menu1;
            menu1_1.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_1));

            Menu menu1_2 = new Menu("部门管理");
            menu1_2.url = "/Department/Index";
            menu1_2.MenuRoles = new List<MenuRole>();
            menu1_2.MenuRoles.Add(superRole);
            menu1_2.parent = menu1;
            menu1_2.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_2));

            Menu menu1_3 = new Menu("用户管理");
            menu1_3.url = "/User/Index";
            menu1_3.MenuRoles = new List<MenuRole>();
            menu1_3.MenuRoles.Add(superRole);
            menu1_3.parent = menu1;
            menu1_3.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_3));

            Menu menu1_4 = new Menu("菜单角色管理");
            menu1_4.url = "/MenuRole/Index";
            menu1_4.MenuRoles = new List<MenuRole>();
            menu1_4.MenuRoles.Add(superRole);
            menu1_4.parent = menu1;
            menu1_4.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_4));

            Menu menu1_5 = new Menu("岗位管理");
            menu1_5.url = "/Station/Index";
            menu1_5.MenuRoles = new List<MenuRole>();
            menu1_5.MenuRoles.Add(superRole);
            menu1_5.parent = menu1;
            menu1_5.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_5));

            Menu menu1_6 = new Menu("职位管理");
            menu1_6.url = "/Positions/Index";
            menu1_6.MenuRoles = new List<MenuRole>();
            menu1_6.MenuRoles.Add(superRole);
            menu1_6.parent = menu1;
            menu1_6.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_6));


            Menu menu1_7 = new Menu("流程管理");
            menu1_7.url = "/WorkFlow/Index";
            menu1_7.MenuRoles = new List<MenuRole>();
            menu1_7.MenuRoles.Add(superRole);
            menu1_7.parent = menu1;
            menu1_7.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_7));


            // This child repeats its parent menu1_7's name and URL. The same pattern appears for
            // menu1_8_1 and menu1_9_1.
            Menu menu1_7_1 = new Menu("流程管理");
            menu1_7_1.url = "/WorkFlow/Index";
            menu1_7_1.MenuRoles = new List<MenuRole>();
            menu1_7_1.MenuRoles.Add(superRole);
            menu1_7_1.parent = menu1_7;
            menu1_7_1.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_7_1));

            Menu menu1_7_2 = new Menu("流程类型");
            menu1_7_2.url = "/WorkFlowType/Index";
            menu1_7_2.MenuRoles = new List<MenuRole>();
            menu1_7_2.MenuRoles.Add(superRole);
            menu1_7_2.parent = menu1_7;
            menu1_7_2.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_7_2));

            Menu menu1_8 = new Menu("表单管理");
            menu1_8.url = "/WorkForm/Index";
            menu1_8.MenuRoles = new List<MenuRole>();
            menu1_8.MenuRoles.Add(superRole);
            menu1_8.parent = menu1;
            menu1_8.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_8));

            Menu menu1_8_1 = new Menu("表单管理");
            menu1_8_1.url = "/WorkForm/Index";
            menu1_8_1.MenuRoles = new List<MenuRole>();
            menu1_8_1.MenuRoles.Add(superRole);
            menu1_8_1.parent = menu1_8;
            menu1_8_1.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_8_1));


            Menu menu1_8_2 = new Menu("表单类型");
            menu1_8_2.url = "/WorkFormType/Index";
            menu1_8_2.MenuRoles = new List<MenuRole>();
            menu1_8_2.MenuRoles.Add(superRole);
            menu1_8_2.parent = menu1_8;
            menu1_8_2.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_8_2));

            Menu menu1_9 = new Menu("我的流程");
            menu1_9.url = "/WorkFlow/MyFlow";
            menu1_9.MenuRoles = new List<MenuRole>();
            menu1_9.MenuRoles.Add(superRole);
            menu1_9.parent = menu1;
            menu1_9.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_9));

            Menu menu1_9_1 = new Menu("我的流程");
            menu1_9_1.url = "/WorkFlow/MyFlow";
            menu1_9_1.MenuRoles = new List<MenuRole>();
            menu1_9_1.MenuRoles.Add(superRole);
            menu1_9_1.parent = menu1_9;
            menu1_9_1.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_9_1));

      

            Menu menu1_9_2 = new Menu("流程查询");
            menu1_9_2.url = "/WorkFlow/ShowMyFlow";
            menu1_9_2.MenuRoles = new List<MenuRole>();
            menu1_9_2.MenuRoles.Add(superRole);
            menu1_9_2.parent = menu1_9;
            menu1_9_2.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_9_2));

            Menu menu1_9_3 = new Menu("流程监控");
            menu1_9_3.url = "/WorkFlow/ShowAllFlows";
            menu1_9_3.MenuRoles = new List<MenuRole>();
            menu1_9_3.MenuRoles.Add(superRole);
            menu1_9_3.parent = menu1_9;
            menu1_9_3.ID = Convert.ToInt32(HibernateTemplate.Save(menu1_9_3));

            // The position, station and department are saved before the user so the user row can
            // point at existing records.
            Positions superPosition = new Positions("超级管理员");
            superPosition.ID=Convert.ToInt32(HibernateTemplate.Save(superPosition));

            Station superStation = new Station("超级管理员");
            superStation.ID = Convert.ToInt32(HibernateTemplate.Save(superStation));

            Department superDep = new Department("JEOS系统");
            superDep.ID = Convert.ToInt32(HibernateTemplate.Save(superDep));



            User user = new User("admin");
            // The hash is salted with "admin", which must equal the LoginCode set next or Login
            // will never match. A missing AdminPassword setting hashes as an empty password.
            user.Password = HashPassword("admin", System.Configuration.ConfigurationManager.AppSettings["AdminPassword"]);
            user.LoginCode = "admin";
            user.UserID = "admin";
            user.MenuRoles = new List<MenuRole>();
            user.MenuRoles.Add(superRole);
            user.Positions = superPosition;
            user.Station = superStation;
            user.Department = superDep;
            user.ID = Convert.ToInt32(HibernateTemplate.Save(user));


        }


        /// <summary>
        /// Runs raw SQL on the current NHibernate session and returns the untyped row list. A
        /// current session must already be bound when this is called.
        /// </summary>
        public IList getUsers(string sql)
        {
            return HibernateTemplate.SessionFactory.GetCurrentSession().CreateSQLQuery(sql).List();
        }


        /// <summary>
        /// Unlike getUsers, this opens its own session, and the finally block closes it. The
        /// connection is cast to NpgsqlConnection, so it only works against PostgreSQL.
        /// </summary>
        public System.Data.DataSet getUsersToDataTable(string sql)
        {
            NHibernate.ISession session = HibernateTemplate.SessionFactory.OpenSession();
            System.Data.DataSet ds = new System.Data.DataSet();
            NHibernate.ITransaction transaction = null;
            try
            {
                Npgsql.NpgsqlDataAdapter adapter = new Npgsql.NpgsqlDataAdapter(sql, (Npgsql.NpgsqlConnection)session.Connection);
                adapter.Fill(ds);
            }
            catch (Exception e)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                throw e;
            }
            finally
            {
                if (session != null)
                {
                    session.Close();
                }
            }
            return ds;
        }


        /// <summary>
        /// Returns only users whose DelFlag is 0.
        /// </summary>
        public IList getRootUsers()
        {
            return HibernateTemplate.Find("FROM User WHERE  DelFlag=0");
        }
    }
}
