/*
 * Contract for GooFlow queries: a list from raw SQL, a list of root GooFlows, and a DataSet filled
 * from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IGooFlowDao 
    {
        IList getGooFlows(string sql);
        IList getRootGooFlows();

        DataSet getGooFlowsToDataTable(string sql);
    }
}
