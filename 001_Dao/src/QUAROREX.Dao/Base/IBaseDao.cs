/*
 * Data-access contract for one entity type T. It covers get, load, save, update and delete by id.
 * It also runs HQL or SQL queries that return untyped lists or a DataSet, and executes plain SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;

namespace QUAROREX.Dao.Base
{
    public interface IBaseDao<T>
    {

        T Get(object id);

        T Load(object id);

        /// <summary>
        /// Save returns the stored entity's identifier as object, and UserDao.initData turns it
        /// into an int with Convert.ToInt32.
        /// </summary>
        object Save(T entity);

        void Update(T entity);

        void SaveOrUpdate(T entity);

        void Delete(object id);

        /// <summary>
        /// This overload deletes by a list of identifiers instead of a single id.
        /// </summary>
        void Delete(IList<object> idList);


        /// <summary>
        /// 根据Hql语句获取持久化对象列表
        /// </summary>
        IList FindIListTByHql(string hql);

        /// <summary>
        /// 根据Sql语句获取持久化对象列表
        /// </summary>
        IList FindIListTBySql(string sql);


        /// <summary>
        /// 根据Sql获取数据集
        /// </summary>
        DataSet FindIDataSetTBySql(string sql);

        /// <summary>
        /// 执行普通Sql
        /// </summary>
        void ExcSql(string sql);
    }
}
