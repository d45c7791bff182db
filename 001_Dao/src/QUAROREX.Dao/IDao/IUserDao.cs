/*
 * User contract implemented by UserDao: hashed-password login, one-time admin seeding, raw-SQL
 * user lists, undeleted users and a DataSet from SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IUserDao  
    {
        IList Login(string LoginCode, string Password);

        void initData();

        IList getUsers(string sql);
        IList getRootUsers();

        DataSet getUsersToDataTable(string sql);
    }
}
