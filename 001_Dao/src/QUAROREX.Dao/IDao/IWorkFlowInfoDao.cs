/*
 * Contract for workflow-info queries: a list from raw SQL, a list of root workflow infos, and a
 * DataSet filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IWorkFlowInfoDao 
    {
        IList getWorkFlowInfos(string sql);
        IList getRootWorkFlowInfos();

        DataSet getWorkFlowInfosToDataTable(string sql);
    }
}
