/*
 * Contract for workflow-approval queries: a list from raw SQL, a list of root approvals, and a
 * DataSet filled from raw SQL.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using QUAROREX.Dao.Base;
using QUAROREX.Model;

namespace QUAROREX.Dao.IDao
{
    public interface IWorkFlowApproveDao 
    {
        IList getWorkFlowApproves(string sql);
        IList getRootWorkFlowApproves();

        DataSet getWorkFlowApprovesToDataTable(string sql);
    }
}
