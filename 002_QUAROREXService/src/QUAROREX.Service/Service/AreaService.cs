/*
 * Implements the Area service by forwarding each query to the inherited CurrentDao, cast to
 * AreaDao, and returning the DAO's result without change. Each of the three methods wraps its one
 * call in a try/catch that rethrows, so DAO errors reach the caller.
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
    public class AreaService : BaseService<Area>, IAreaService
    { /// <summary>
        /// 查询Area数据集
        /// </summary>
        /// <returns>Area数据集</returns>
        public IList getAreas(string sql)
        {
            try
            {
                // The cast fails with InvalidCastException unless CurrentDao holds an AreaDao, and
                // the SQL text goes to the DAO as given.
                return ((AreaDao)CurrentDao).getAreas(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Area数据集
        /// </summary>
        /// <returns>根Area数据集</returns>
        public IList getRootAreas()
        {
            try
            {
                return ((AreaDao)CurrentDao).getRootAreas();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Area数据集
        /// </summary>
        /// <returns>Area数据集</returns>
        public DataSet getAreasToDataTable(string sql)
        {
            try
            {
                return ((AreaDao)CurrentDao).getAreasToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
