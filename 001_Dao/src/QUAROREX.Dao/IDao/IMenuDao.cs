/*
 * Contract for menu queries: a list from raw SQL, a list of root menus, and a DataSet filled from
 * raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IMenuDao 
    {
        IList getMenus(string sql);
        IList getRootMenus();

        DataSet getMenusToDataTable(string sql);
    }
}
