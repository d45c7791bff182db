/*
 * Implements the WorkForm service by casting the inherited CurrentDao to WorkFormDao and returning
 * the result of the matching call. The three methods add no logic; each catches and rethrows, so
 * DAO failures reach the caller.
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
    public class WorkFormService : BaseService<WorkForm>, IWorkFormService
    { /// <summary>
        /// 查询WorkForm数据集
        /// </summary>
        /// <returns>WorkForm数据集</returns>
        public IList getWorkForms(string sql)
        {
            try
            {
                // The SQL string reaches WorkFormDao as given, and the cast throws if CurrentDao
                // holds a different DAO.
                return ((WorkFormDao)CurrentDao).getWorkForms(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根WorkForm数据集
        /// </summary>
        /// <returns>根WorkForm数据集</returns>
        public IList getRootWorkForms()
        {
            try
            {
                // No arguments; the root set is chosen by WorkFormDao.
                return ((WorkFormDao)CurrentDao).getRootWorkForms();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询WorkForm数据集
        /// </summary>
        /// <returns>WorkForm数据集</returns>
        public DataSet getWorkFormsToDataTable(string sql)
        {
            try
            {
                // Returns the DAO's DataSet without adding or removing tables.
                return ((WorkFormDao)CurrentDao).getWorkFormsToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
