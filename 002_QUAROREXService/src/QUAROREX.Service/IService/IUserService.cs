/*
 * Extends the generic service contract for User entities with a login check that takes a login
 * code and a password, a parameterless initData call, lookups by query string that return an IList
 * or a DataSet, and a root lookup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using QUAROREX.Model;

namespace QUAROREX.Service.IService
{
    /// <summary>
    /// User Interface
    /// </summary>
    public interface IUserService : IBaseService<User>
    {
        /// <summary>
        /// 验证用户名、密码是否正确，并且用户登录信息集合
        /// </summary>
        /// <param name="LoginCode">用户名</param>
        /// <param name="Password">密码</param>
        IList Login(string LoginCode, string Password);
        void initData();
       
        IList getUsers(string sql);
        IList getRootUsers();


        DataSet getUsersToDataTable(string sql);

    }
}
