/*
 * Contract for line queries: a list from raw SQL, a list of root lines, and a DataSet filled from
 * raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface ILineDao 
    {
        IList getLines(string sql);
        IList getRootLines();

        DataSet getLinesToDataTable(string sql);
    }
}
