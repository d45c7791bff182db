/*
 * Implements the Station service by forwarding each query to the inherited CurrentDao cast to
 * StationDao. No result is changed here, and every method catches and rethrows, leaving error
 * handling to the caller.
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
    public class StationService : BaseService<Station>, IStationService
    { /// <summary>
        /// 查询Station数据集
        /// </summary>
        /// <returns>Station数据集</returns>
        public IList getStations(string sql)
        {
            try
            {
                // CurrentDao must be a StationDao for this cast to succeed; the caller's SQL
                // string is forwarded as is.
                return ((StationDao)CurrentDao).getStations(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Station数据集
        /// </summary>
        /// <returns>根Station数据集</returns>
        public IList getRootStations()
        {
            try
            {
                // Takes no input; the set of root stations comes from StationDao.
                return ((StationDao)CurrentDao).getRootStations();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Station数据集
        /// </summary>
        /// <returns>Station数据集</returns>
        public DataSet getStationsToDataTable(string sql)
        {
            try
            {
                return ((StationDao)CurrentDao).getStationsToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
