/*
 * Implements the Node service by casting the inherited CurrentDao to NodeDao and returning the
 * result of the matching DAO method. Each method holds one call in a try/catch that rethrows, so
 * failures are left to the caller.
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
    public class NodeService : BaseService<Node>, INodeService
    { /// <summary>
        /// 查询Node数据集
        /// </summary>
        /// <returns>Node数据集</returns>
        public IList getNodes(string sql)
        {
            try
            {
                // The caller's SQL string reaches NodeDao as given; this layer does not check or
                // change it.
                return ((NodeDao)CurrentDao).getNodes(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Node数据集
        /// </summary>
        /// <returns>根Node数据集</returns>
        public IList getRootNodes()
        {
            try
            {
                // Which nodes are root is decided by NodeDao.
                return ((NodeDao)CurrentDao).getRootNodes();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Node数据集
        /// </summary>
        /// <returns>Node数据集</returns>
        public DataSet getNodesToDataTable(string sql)
        {
            try
            {
                return ((NodeDao)CurrentDao).getNodesToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
