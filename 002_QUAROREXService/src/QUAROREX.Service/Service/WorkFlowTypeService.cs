/*
 * Implements the WorkFlowType service over the inherited CurrentDao, which each method casts to
 * WorkFlowTypeDao before calling its namesake. Nothing is converted here; results return as the
 * DAO gives them, and caught exceptions are rethrown to the caller.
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
    public class WorkFlowTypeService : BaseService<WorkFlowType>, IWorkFlowTypeService
    { /// <summary>
        /// 查询WorkFlowType数据集
        /// </summary>
        /// <returns>WorkFlowType数据集</returns>
        public IList getWorkFlowTypes(string sql)
        {
            try
            {
                // If CurrentDao is not a WorkFlowTypeDao, the cast throws here and that exception
                // is rethrown; the SQL string passes through untouched.
                return ((WorkFlowTypeDao)CurrentDao).getWorkFlowTypes(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根WorkFlowType数据集
        /// </summary>
        /// <returns>根WorkFlowType数据集</returns>
        public IList getRootWorkFlowTypes()
        {
            try
            {
                // Takes no input; the root rows are chosen by WorkFlowTypeDao.
                return ((WorkFlowTypeDao)CurrentDao).getRootWorkFlowTypes();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询WorkFlowType数据集
        /// </summary>
        /// <returns>WorkFlowType数据集</returns>
        public DataSet getWorkFlowTypesToDataTable(string sql)
        {
            try
            {
                return ((WorkFlowTypeDao)CurrentDao).getWorkFlowTypesToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
