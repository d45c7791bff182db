/*
 * Contract for work-form queries: a list from raw SQL, a list of root work forms, and a DataSet
 * filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IWorkFormDao 
    {
        IList getWorkForms(string sql);
        IList getRootWorkForms();

        DataSet getWorkFormsToDataTable(string sql);
    }
}
