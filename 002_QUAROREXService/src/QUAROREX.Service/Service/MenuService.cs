/*
 * Implements the Menu service as a pass-through to the inherited CurrentDao, cast to MenuDao in
 * each method. Results are returned as the DAO produces them, and each method's try/catch rethrows
 * whatever it catches.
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
    public class MenuService : BaseService<Menu>, IMenuService
    {


        /// <summary>
        /// 查询Menu数据集
        /// </summary>
        /// <returns>Menu数据集</returns>
        public IList getMenus(string sql)
        {
            try
            {
                // Requires CurrentDao to be a MenuDao; a different type throws
                // InvalidCastException, a null one NullReferenceException, and both reach the
                // caller.
                return ((MenuDao)CurrentDao).getMenus(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Menu数据集
        /// </summary>
        /// <returns>根Menu数据集</returns>
        public IList getRootMenus()
        {
            try
            {
                return ((MenuDao)CurrentDao).getRootMenus();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Menu数据集
        /// </summary>
        /// <returns>Menu数据集</returns>
        public DataSet getMenusToDataTable(string sql)
        {
            try
            {
                // The DataSet comes from the DAO untouched.
                return ((MenuDao)CurrentDao).getMenusToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
