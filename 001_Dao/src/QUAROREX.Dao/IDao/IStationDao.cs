/*
 * Contract for station queries: a list from raw SQL, a list of root stations, and a DataSet filled
 * from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IStationDao 
    {
        IList getStations(string sql);
        IList getRootStations();

        DataSet getStationsToDataTable(string sql);
    }
}
