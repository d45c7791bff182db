/*
 * Data access for Area entities. It inherits the CRUD of BaseDao<Area> and adds three queries: a
 * raw-SQL list on the current session, an HQL fetch of Area rows whose DelFlag is 0, and a raw-SQL
 * fill of a DataSet over a separately opened session that is always closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spring.Data.NHibernate;
using Npgsql;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Dao.IDao;
using QUAROREX.Model;
using System.Data.Common;
using NHibernate;
namespace QUAROREX.Dao.Dao
{
	public class AreaDao : BaseDao<Area>, IAreaDao
	{
		/// <summary>
		/// SQL通用查询 返回list
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		public IList getAreas(string sql)
		{
			// Needs an open current session; multi-column rows come back as object[], single
			// columns as bare values.
			return HibernateTemplate.SessionFactory.GetCurrentSession().CreateSQLQuery(sql).List();
		}
		/// <summary>
		/// 获取未删除的记录
		/// </summary>
		/// <returns></returns>
		public IList getRootAreas()
		{
			// HQL filters on the mapped DelFlag property, so any value other than 0 is left out;
			// no ordering is applied.
			var hql = @"FROM Area WHERE  DelFlag=0";
			return HibernateTemplate.Find(hql);
		}
        /// <summary>
        /// 返回二维数组
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet getAreasToDataTable(string sql)
		{

			// Opens a session of its own, so the query does not depend on, or join, the
			// context-bound session.
			var session = HibernateTemplate.SessionFactory.OpenSession();
			DataSet ds = new DataSet();
			ITransaction transaction = null;
			try
			{
				NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, (NpgsqlConnection)session.Connection);
				// Each result set of the SQL becomes one DataTable in ds.
				adapter.Fill(ds);
			}
			catch (Exception ex)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw ex;

			}
			finally
			{
				if (session != null)
				{
					session.Close();
				}
			}
			return ds;
		}


	}
}
