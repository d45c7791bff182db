/*
 * Contract for work-form-type queries: a list from raw SQL, a list of root form types, and a
 * DataSet filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IWorkFormTypeDao 
    {
        IList getWorkFormTypes(string sql);
        IList getRootWorkFormTypes();

        DataSet getWorkFormTypesToDataTable(string sql);
    }
}
