/*
 * Implements the WorkFlow service by forwarding each query to the inherited CurrentDao cast to
 * WorkFlowDao. Each method returns the DAO's result unchanged inside a try/catch that rethrows,
 * leaving all error handling to the caller.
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
    public class WorkFlowService : BaseService<WorkFlow>, IWorkFlowService
    { /// <summary>
        /// 查询WorkFlow数据集
        /// </summary>
        /// <returns>WorkFlow数据集</returns>
        public IList getWorkFlows(string sql)
        {
            try
            {
                // Needs CurrentDao to be a WorkFlowDao; the SQL string is forwarded without change
                // or checks.
                return ((WorkFlowDao)CurrentDao).getWorkFlows(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根WorkFlow数据集
        /// </summary>
        /// <returns>根WorkFlow数据集</returns>
        public IList getRootWorkFlows()
        {
            try
            {
                // Takes no input; the root rows are chosen by WorkFlowDao.
                return ((WorkFlowDao)CurrentDao).getRootWorkFlows();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询WorkFlow数据集
        /// </summary>
        /// <returns>WorkFlow数据集</returns>
        public DataSet getWorkFlowsToDataTable(string sql)
        {
            try
            {
                // DataSet variant of getWorkFlows; the table layout comes from the DAO.
                return ((WorkFlowDao)CurrentDao).getWorkFlowsToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
