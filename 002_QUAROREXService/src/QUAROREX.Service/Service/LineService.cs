/*
 * Implements the Line service over the inherited CurrentDao, which each method casts to LineDao
 * before calling the method of the same name. Results come back unchanged, and each call is
 * wrapped in a try/catch that rethrows.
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
    public class LineService : BaseService<Line>, ILineService
    { /// <summary>
        /// 查询Line数据集
        /// </summary>
        /// <returns>Line数据集</returns>
        public IList getLines(string sql)
        {
            try
            {
                // If CurrentDao holds anything other than a LineDao, the cast throws before the
                // DAO is reached, and that exception is rethrown too.
                return ((LineDao)CurrentDao).getLines(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Line数据集
        /// </summary>
        /// <returns>根Line数据集</returns>
        public IList getRootLines()
        {
            try
            {
                return ((LineDao)CurrentDao).getRootLines();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Line数据集
        /// </summary>
        /// <returns>Line数据集</returns>
        public DataSet getLinesToDataTable(string sql)
        {
            try
            {
                // DataSet form of the same kind of query; its tables come from LineDao unchanged.
                return ((LineDao)CurrentDao).getLinesToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
