/*
 * Contract for menu-role queries: a list from raw SQL, a list of root menu roles, and a DataSet
 * filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IMenuRoleDao 
    {
        IList getMenuRoles(string sql);
        IList getRootMenuRoles();

        DataSet getMenuRolesToDataTable(string sql);
    }
}
