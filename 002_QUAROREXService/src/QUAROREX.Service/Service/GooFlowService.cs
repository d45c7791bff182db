/*
 * Implements the GooFlow service by casting the inherited CurrentDao to GooFlowDao and handing
 * each query straight to it. The three methods add no logic of their own; each catches and
 * rethrows, leaving errors for the caller to handle.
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
    public class GooFlowService : BaseService<GooFlow>, IGooFlowService
    { /// <summary>
        /// 查询GooFlow数据集
        /// </summary>
        /// <returns>GooFlow数据集</returns>
        public IList getGooFlows(string sql)
        {
            try
            {
                // The SQL string is passed through untouched, so the statement the caller builds
                // is exactly what the DAO receives.
                return ((GooFlowDao)CurrentDao).getGooFlows(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根GooFlow数据集
        /// </summary>
        /// <returns>根GooFlow数据集</returns>
        public IList getRootGooFlows()
        {
            try
            {
                // Takes no input; which rows count as root is decided inside GooFlowDao.
                return ((GooFlowDao)CurrentDao).getRootGooFlows();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询GooFlow数据集
        /// </summary>
        /// <returns>GooFlow数据集</returns>
        public DataSet getGooFlowsToDataTable(string sql)
        {
            try
            {
                return ((GooFlowDao)CurrentDao).getGooFlowsToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
