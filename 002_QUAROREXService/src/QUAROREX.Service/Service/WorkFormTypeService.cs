/*
 * Implements the WorkFormType service as a thin layer over the inherited CurrentDao, cast to
 * WorkFormTypeDao in each method. Results come back as the DAO builds them, and every method's
 * try/catch rethrows, so errors surface to the caller.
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
    public class WorkFormTypeService : BaseService<WorkFormType>, IWorkFormTypeService
    { /// <summary>
        /// 查询WorkFormType数据集
        /// </summary>
        /// <returns>WorkFormType数据集</returns>
        public IList getWorkFormTypes(string sql)
        {
            try
            {
                // Needs CurrentDao to be a WorkFormTypeDao; otherwise the cast throws
                // InvalidCastException, which is rethrown like any other.
                return ((WorkFormTypeDao)CurrentDao).getWorkFormTypes(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根WorkFormType数据集
        /// </summary>
        /// <returns>根WorkFormType数据集</returns>
        public IList getRootWorkFormTypes()
        {
            try
            {
                // No arguments; the root set comes from WorkFormTypeDao.
                return ((WorkFormTypeDao)CurrentDao).getRootWorkFormTypes();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询WorkFormType数据集
        /// </summary>
        /// <returns>WorkFormType数据集</returns>
        public DataSet getWorkFormTypesToDataTable(string sql)
        {
            try
            {
                return ((WorkFormTypeDao)CurrentDao).getWorkFormTypesToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
