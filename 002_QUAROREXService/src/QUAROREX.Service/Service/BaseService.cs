/*
 * Implements the generic service contract by forwarding every call to the IBaseDao<T> held in
 * CurrentDao, so the DAO does all the persistence and querying. The DAO must be assigned through
 * the property before any method is used, because nothing here creates it. Most methods first
 * screen out trivial input (a null id or entity, an empty id list or an empty query string) and
 * return null or do nothing without reaching the DAO. All the methods are virtual, so
 * entity-specific services can replace single operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using QUAROREX.Service.IService;
using QUAROREX.Dao.Base;

namespace QUAROREX.Service.Service
{
    public class BaseService<T> : IBaseService<T> where T : class
    {
        /// <summary>
        /// This field stays null until the CurrentDao setter runs, and any call that gets past its
        /// input check then fails with a NullReferenceException.
        /// </summary>
        private IBaseDao<T> currentDao;


        public IBaseDao<T> CurrentDao
        {
            get
            {
                return currentDao;
            }
            set
            {
                currentDao = value;
            }
        }

        /// <summary>
        /// 根据Id查询一个实体
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>实体</returns>
        public virtual T Get(object id)
        {
            // A null id returns null straight away, without any DAO lookup.
            if (id == null)
            {
                return null;
            }


            return CurrentDao.Get(id);
        }

        /// <summary>
        /// 根据Id延迟加载一个实体
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>实体</returns>
        public virtual T Load(object id)
        {
            if (id == null)
            {
                return null;
            }


            return CurrentDao.Load(id);
        }


        /// <summary>
        /// 保存一个实体
        /// </summary>
        /// <param name="entity">实体</param>
        /// <returns>id</returns>
        public virtual object Save(T entity)
        {
            // A null entity returns null instead of a generated id, and nothing is saved.
            if (entity == null)
            {
                return null;
            }

            return CurrentDao.Save(entity);
        }

        /// <summary>
        /// 更新一个实体
        /// </summary>
        /// <param name="entity">实体</param>
        public virtual void Update(T entity)
        {
            // A null entity is silently ignored here and raises no exception.
            if (entity == null)
            {
                return;
            }

            CurrentDao.Update(entity);
        }

        /// <summary>
        /// 根据Id删除一个实体
        /// </summary>
        /// <param name="id">Id</param>
        public virtual void Delete(object id)
        {
            if (id == null)
            {
                return;
            }

            CurrentDao.Delete(id);
        }

        /// <summary>
        /// 删除一组实体
        /// </summary>
        /// <param name="idList">实体集合</param>
        public virtual void Delete(IList<object> idList)
        {
            // Both a null list and an empty list are ignored, so the DAO only ever receives a list
            // holding at least one id.
            if (idList == null || idList.Count == 0)
            {
                return;
            }

            CurrentDao.Delete(idList);
        }

        /// <summary>
        /// 保存或者更新一个实体
        /// </summary>
        /// <param name="entity">实体</param>
        public virtual void SaveOrUpdate(T entity)
        {
            if (entity == null)
            {
                return;
            }
            CurrentDao.SaveOrUpdate(entity);
        }

        /// <summary>
        /// 通过Hql语句查询实体
        /// </summary>
        /// <param name="hql">T的hql语句</param>
        /// <returns>IList</returns>
        public virtual IList FindIListTByHql(string hql)
        {
            // Only the exact empty string returns null early, because "".Equals(null) is false; a
            // null or whitespace-only query is passed to the DAO unchanged.
            if ("".Equals(hql))
            {
                return null;
            }

            return CurrentDao.FindIListTByHql(hql);
        }

        /// <summary>
        /// 通过Sql语句查询IList
        /// </summary>
        /// <param name="sql">T的sql语句</param>
        /// <returns>IList</returns>
        public virtual IList FindIListTBySql(string sql)
        {
            if ("".Equals(sql))
            {
                return null;
            }
            return CurrentDao.FindIListTBySql(sql);
        }

        /// <summary>
        /// 通过Sql语句查询IDataSet
        /// </summary>
        /// <param name="sql">T的sql语句</param>
        /// <returns>IDataSet</returns>
        public virtual DataSet FindIDataSetTBySql(string sql)
        {
            if ("".Equals(sql))
            {
                return null;
            }

            return CurrentDao.FindIDataSetTBySql(sql);
        }


        /// <summary>
        /// 执行Sql语句
        /// </summary>
        /// <param name="sql">Sql语句</param>
        public virtual void ExcSql(string sql)
        {
            // Unlike the other methods, this one has no input check: the sql string goes to the
            // DAO as given, and any exception it raises reaches the caller.
            try
            {
                CurrentDao.ExcSql(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
