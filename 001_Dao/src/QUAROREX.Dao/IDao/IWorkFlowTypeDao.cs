/*
 * Contract for workflow-type queries: a list from raw SQL, a list of root workflow types, and a
 * DataSet filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IWorkFlowTypeDao 
    {
        IList getWorkFlowTypes(string sql);
        IList getRootWorkFlowTypes();

        DataSet getWorkFlowTypesToDataTable(string sql);
    }
}
