/*
 * Generic data access for one entity type T, built on a Spring.NET HibernateTemplate. Entity calls
 * (save, get, load, update, delete, save-or-update) go through the template. Raw SQL takes one of
 * two routes: either the session bound to the current context, returning an IList, or a freshly
 * opened session whose Npgsql connection is used directly and then closed in a finally block.
 * Every method dereferences HibernateTemplate, so it must be assigned before any call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spring.Data.NHibernate;
using Npgsql;
using System.Data;

namespace QUAROREX.Dao.Base
{
    public class BaseDao<T> : IBaseDao<T>
    {
        #region 属性
        /// <summary>
        /// Holds the template for the life of the DAO; it stays null until the property setter
        /// runs, and any method called before that throws NullReferenceException.
        /// </summary>
        private HibernateTemplate hibernateTemplate;
        /// <summary>
        /// hibernate操作模板
        /// </summary>
        public HibernateTemplate HibernateTemplate { get => hibernateTemplate; set => hibernateTemplate = value; }
        /// <summary>
        /// 保存对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual object Save(T entity)
        {
            // NHibernate Save returns the identifier assigned to the new row, boxed as object, so
            // callers cast it to the key type themselves.
            return HibernateTemplate.Save(entity);
        }
        /// <summary>
        ///根据主键获取对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual T Get(Object id)
        {
            // Get checks the session cache, then the database, and gives null when no row has this
            // id, so callers must test for null.
            return (T)HibernateTemplate.Get(typeof(T), id);
        }
        /// <summary>
        /// get的反向操作 get是执行sql取数据， load是取代理对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual T Load(Object id)
        {
            // Load returns a proxy without querying; a missing row shows up only when the proxy is
            // first used, as an ObjectNotFoundException.
            return (T)HibernateTemplate.Load(typeof(T), id);
        }
        /// <summary>
        /// 更新对象  有会话相关
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual void Update(T entity)
        {
            // Merge copies the passed, possibly detached, object onto the instance the session
            // tracks (loading it if needed) and returns that instance. Updating the merged copy
            // avoids a clash when the session already holds another object with the same id.
            entity = (T)HibernateTemplate.Merge(entity);
            HibernateTemplate.Update(entity);
        }
        /// <summary>
        /// 根据主键删除对象
        /// </summary>
        /// <param name="id"></param>
        public virtual void Delete(Object id)
        {
            // The template deletes entities rather than ids, so the row is fetched first; an id
            // with no row is ignored instead of raising an error.
            T entity = (T)HibernateTemplate.Get(typeof(T), id);
            if (entity == null) return;
            HibernateTemplate.Delete(entity);
        }
        /// <summary>
        /// 根据主键序列删除多个对象
        /// </summary>
        /// <param name="idList"></param>
        public virtual void Delete(IList<Object> idList)
        {
            // Each id is fetched and deleted on its own; ids with no matching row are skipped, and
            // a null list throws when enumerated.
            foreach (Object id in idList)
            {
                T entity = (T)HibernateTemplate.Get(typeof(T), id);
                if (entity == null)
                {
                    continue;
                }
                HibernateTemplate.Delete(entity);
            }


        }
        /// <summary>
        /// 更新或保存 有会话相关 
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public virtual void SaveOrUpdate(T entity)
        {
            // The same merge-then-write order as Update: the session-tracked copy is saved or
            // updated, not the caller's object.
            entity = (T)HibernateTemplate.Merge(entity);
            HibernateTemplate.SaveOrUpdate(entity);
        }
        /// <summary>
        /// HQL通用查询 返回T类型list
        /// </summary>
        /// <param name="hql"></param>
        /// <returns></returns>
        public IList FindIListTByHql(string hql)
        {
            // The HQL runs as given; rows are entity instances or projected values, depending on
            // its select clause.
            return HibernateTemplate.Find(hql);
        }
        /// <summary>
        /// 执行查询SQL返回IList
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public IList FindIListTBySql(string sql)
        {
            // Uses the context-bound session, so a current-session context must be open. Each row
            // comes back as an object[] when several columns are selected, or as a bare value for
            // a single column.
            return HibernateTemplate.SessionFactory.GetCurrentSession().CreateSQLQuery(sql).List();
        }

        /// <summary>
        /// Opens its own session rather than the current one; the connection cast needs an Npgsql
        /// connection. Fill puts each result set into its own DataTable, named Table, Table1 and so
        /// on.
        /// </summary>
        public DataSet FindIDataSetTBySql(string sql)
        {
            var session = HibernateTemplate.SessionFactory.OpenSession();
            var ds = new DataSet();
            try
            {
                NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, (NpgsqlConnection)session.Connection);
                adapter.Fill(ds);
            }
            catch (Exception ex)
            {
                // The exception is thrown again after the finally block has run, so the session is
                // closed either way.
                throw ex;
            }
            finally
            {
                // Closing the session releases the connection it opened, on success and on failure
                // alike.
                if (session != null)
                {
                    session.Close();
                }
            }
            return ds;
        }


        /// <summary>
        /// Runs a statement that returns no rows, on a newly opened session; the affected-row count
        /// from ExecuteNonQuery is discarded. The using block disposes the connection before the
        /// finally block closes the session.
        /// </summary>
        public void ExcSql(string sql)
        {
            var session = HibernateTemplate.SessionFactory.OpenSession();
            try
            {
                using (NpgsqlConnection conn = (NpgsqlConnection)session.Connection)
                {

                    using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (session != null)
                {
                    session.Close();
                }
            }
        }
        #endregion
    }
}
