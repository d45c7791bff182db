/*
 * Implements the Department service as a thin pass-through: each method casts the inherited
 * CurrentDao to DepartmentDao and returns what its matching method gives. Every call sits in a
 * try/catch that rethrows, so the caller sees the DAO's exceptions.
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
    public class DepartmentService : BaseService<Department>, IDepartmentService
    { /// <summary>
        /// 查询Department数据集
        /// </summary>
        /// <returns>Department数据集</returns>
        public IList getDepartments(string sql)
        {
            try
            {
                // Needs CurrentDao to be a DepartmentDao, otherwise the cast throws; if CurrentDao
                // is null the call throws NullReferenceException instead.
                return ((DepartmentDao)CurrentDao).getDepartments(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询根Department数据集
        /// </summary>
        /// <returns>根Department数据集</returns>
        public IList getRootDepartments()
        {
            try
            {
                return ((DepartmentDao)CurrentDao).getRootDepartments();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 查询Department数据集
        /// </summary>
        /// <returns>Department数据集</returns>
        public DataSet getDepartmentsToDataTable(string sql)
        {
            try
            {
                // Returns the DAO's DataSet as is; no tables or rows are added here.
                return ((DepartmentDao)CurrentDao).getDepartmentsToDataTable(sql);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
