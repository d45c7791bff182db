/*
 * Contract for area queries: a list from raw SQL, a list of root areas, and a DataSet filled from
 * raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IAreaDao 
    {
        IList getAreas(string sql);
        IList getRootAreas();

        DataSet getAreasToDataTable(string sql);
    }
}
