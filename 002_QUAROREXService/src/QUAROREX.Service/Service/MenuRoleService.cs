/*
 * Implements the MenuRole service by forwarding each query to the inherited CurrentDao cast to
 * MenuRoleDao. Nothing is filtered, cached or converted here: lists and the DataSet come straight
 * from the DAO, and exceptions are caught and rethrown to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Dao.Dao;
using QUAROREX.Model;
using QUAROREX.Service.IService;
namespace QUAROREX.Service.Service
{
    public class MenuRoleService : BaseService<MenuRole>, IMenuRoleService
    { /// <summary>
        /// 查询MenuRole数据集
        /// </summary>
        /// <returns>MenuRole数据集</returns>
        public IList getMenuRoles(string sql)
        {
            try
            {
                // The raw SQL string goes to MenuRoleDao as given; the cast throws if CurrentDao
                // holds another DAO type.
                return ((MenuRoleDao)CurrentDao).getMenuRoles(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根MenuRole数据集
        /// </summary>
        /// <returns>根MenuRole数据集</returns>
        public IList getRootMenuRoles()
        {
            try
            {
                // No arguments; the root set is chosen by the DAO.
                return ((MenuRoleDao)CurrentDao).getRootMenuRoles();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询MenuRole数据集
        /// </summary>
        /// <returns>MenuRole数据集</returns>
        public DataSet getMenuRolesToDataTable(string sql)
        {
            try
            {
                return ((MenuRoleDao)CurrentDao).getMenuRolesToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
