/*
 * Contract for position queries: a list from raw SQL, a list of root positions, and a DataSet
 * filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IPositionsDao 
    {
        IList getPositions(string sql);
        IList getRootPositions();

        DataSet getPositionsToDataTable(string sql);
    }
}
