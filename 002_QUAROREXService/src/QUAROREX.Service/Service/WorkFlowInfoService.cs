/*
 * Implements the WorkFlowInfo service as a pass-through to the inherited CurrentDao, cast to
 * WorkFlowInfoDao in each method. Lists and the DataSet come back as the DAO returns them, and
 * each try/catch rethrows so failures reach the caller.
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
    public class WorkFlowInfoService : BaseService<WorkFlowInfo>, IWorkFlowInfoService
    { /// <summary>
        /// 查询WorkFlowInfo数据集
        /// </summary>
        /// <returns>WorkFlowInfo数据集</returns>
        public IList getWorkFlowInfos(string sql)
        {
            try
            {
                // The caller's SQL text goes to WorkFlowInfoDao as given; the cast throws if
                // CurrentDao is some other DAO.
                return ((WorkFlowInfoDao)CurrentDao).getWorkFlowInfos(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根WorkFlowInfo数据集
        /// </summary>
        /// <returns>根WorkFlowInfo数据集</returns>
        public IList getRootWorkFlowInfos()
        {
            try
            {
                // No arguments; which records count as root is decided by the DAO.
                return ((WorkFlowInfoDao)CurrentDao).getRootWorkFlowInfos();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询WorkFlowInfo数据集
        /// </summary>
        /// <returns>WorkFlowInfo数据集</returns>
        public DataSet getWorkFlowInfosToDataTable(string sql)
        {
            try
            {
                return ((WorkFlowInfoDao)CurrentDao).getWorkFlowInfosToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
