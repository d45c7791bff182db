/*
 * Contract for node queries: a list from raw SQL, a list of root nodes, and a DataSet filled from
 * raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface INodeDao 
    {
        IList getNodes(string sql);
        IList getRootNodes();

        DataSet getNodesToDataTable(string sql);
    }
}
