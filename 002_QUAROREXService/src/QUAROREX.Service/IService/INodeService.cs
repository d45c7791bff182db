/*
 * Extends the generic service contract for Node entities with lookups by query string that return
 * an IList or a DataSet, and a parameterless root lookup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Dao.Dao;
using QUAROREX.Model;
using QUAROREX.Service.IService;
namespace QUAROREX.Service.IService
{
    public interface INodeService : IBaseService<Node>
    {
        IList getNodes(string sql);
        IList getRootNodes();


        DataSet getNodesToDataTable(string sql);

    }
}
