/*
 * Contract for department queries: a list from raw SQL, a list of root departments, and a DataSet
 * filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IDepartmentDao 
    {
        IList getDepartments(string sql);
        IList getRootDepartments();

        DataSet getDepartmentsToDataTable(string sql);
    }
}
