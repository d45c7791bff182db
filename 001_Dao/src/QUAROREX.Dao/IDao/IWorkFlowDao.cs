/*
 * Contract for workflow queries: a list from raw SQL, a list of root workflows, and a DataSet
 * filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IWorkFlowDao 
    {
        IList getWorkFlows(string sql);
        IList getRootWorkFlows();

        DataSet getWorkFlowsToDataTable(string sql);
    }
}
