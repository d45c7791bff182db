/*
 * Implements the WorkFlowApprove service by casting the inherited CurrentDao to WorkFlowApproveDao
 * and calling the matching DAO method. Each method returns the DAO's result unchanged and rethrows
 * any exception it catches, so nothing is handled at this layer.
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
    public class WorkFlowApproveService : BaseService<WorkFlowApprove>, IWorkFlowApproveService
    { /// <summary>
        /// 查询WorkFlowApprove数据集
        /// </summary>
        /// <returns>WorkFlowApprove数据集</returns>
        public IList getWorkFlowApproves(string sql)
        {
            try
            {
                // The cast throws InvalidCastException if CurrentDao holds another DAO type, and a
                // null CurrentDao makes the call throw NullReferenceException.
                return ((WorkFlowApproveDao)CurrentDao).getWorkFlowApproves(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根WorkFlowApprove数据集
        /// </summary>
        /// <returns>根WorkFlowApprove数据集</returns>
        public IList getRootWorkFlowApproves()
        {
            try
            {
                return ((WorkFlowApproveDao)CurrentDao).getRootWorkFlowApproves();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询WorkFlowApprove数据集
        /// </summary>
        /// <returns>WorkFlowApprove数据集</returns>
        public DataSet getWorkFlowApprovesToDataTable(string sql)
        {
            try
            {
                // The DataSet is the DAO's own; this method adds nothing to it.
                return ((WorkFlowApproveDao)CurrentDao).getWorkFlowApprovesToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
