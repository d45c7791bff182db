/*
 * Implements the Positions service as a thin layer over the inherited CurrentDao, which each
 * method casts to PositionsDao. Lists and the DataSet are returned as the DAO builds them; each
 * call's try/catch rethrows, so errors surface to the caller.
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
    public class PositionsService : BaseService<Positions>, IPositionsService
    { /// <summary>
        /// 查询Positions数据集
        /// </summary>
        /// <returns>Positions数据集</returns>
        public IList getPositions(string sql)
        {
            try
            {
                // The cast throws unless CurrentDao is a PositionsDao; the SQL text is handed over
                // unchanged.
                return ((PositionsDao)CurrentDao).getPositions(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Positions数据集
        /// </summary>
        /// <returns>根Positions数据集</returns>
        public IList getRootPositions()
        {
            try
            {
                return ((PositionsDao)CurrentDao).getRootPositions();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Positions数据集
        /// </summary>
        /// <returns>Positions数据集</returns>
        public DataSet getPositionsToDataTable(string sql)
        {
            try
            {
                // Same pass-through as getPositions, but the DAO returns a DataSet instead of a
                // list.
                return ((PositionsDao)CurrentDao).getPositionsToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
