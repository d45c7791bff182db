/*
 * Declares the generic service contract for entity type T: get, lazy-load, save, update and delete
 * by object id, queries by HQL or SQL string, and SQL execution.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
namespace QUAROREX.Service.IService
{
    public interface IBaseService<T> where T : class
    {
        T Get(object id);

        T Load(object id);

        object Save(T entity);

        void Update(T entity);

        void SaveOrUpdate(T entity);

        void Delete(object id);

        void Delete(IList<object> idList);

        IList FindIListTByHql(string hql);

        IList FindIListTBySql(string sql);

        DataSet FindIDataSetTBySql(string sql);

        void ExcSql(string sql);
    }
}
