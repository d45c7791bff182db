/*
 * Implements user operations by casting the inherited CurrentDao to UserDao in each method and
 * returning what the DAO gives: a login check, a data initialization, SQL and root list queries,
 * and a DataSet query. Each method wraps its one call in a try/catch that rethrows, so DAO errors
 * reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using QUAROREX.Dao.Dao;
using QUAROREX.Model;
using QUAROREX.Service.IService;

namespace QUAROREX.Service.Service
{
    public class UserService : BaseService<User>, IUserService
    {

      
        /// <summary>
        /// 验证用户名、密码是否正确，并且用户登录信息集合
        /// </summary>
        /// <param name="LoginCode">用户名</param>
        /// <param name="Password">密码</param>
        public IList Login(string LoginCode, string Password)
        {
            try
            {
                // The login code and password go to UserDao as given; the content of the returned
                // list is decided there.
                return ((UserDao)CurrentDao).Login(LoginCode, Password);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 初始化所有数据
        /// </summary>
        public void initData()
        {
            // Returns nothing, so finishing without an exception is the only sign that the DAO
            // call completed.
            try
            {
                ((UserDao)CurrentDao).initData();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询User数据集
        /// </summary>
        /// <returns>User数据集</returns>
        public IList getUsers(string sql)
        {
            try
            {
                // The SQL string is forwarded unchanged.
                return ((UserDao)CurrentDao).getUsers(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询User数据集
        /// </summary>
        /// <returns>User数据集</returns>
        public DataSet getUsersToDataTable(string sql)
        {
            try
            {
                return ((UserDao)CurrentDao).getUsersToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 查询根User数据集
        /// </summary>
        /// <returns>根User数据集</returns>
        public IList getRootUsers()
        {
            try
            {
                // Which users count as root is decided by UserDao.
                return ((UserDao)CurrentDao).getRootUsers();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
