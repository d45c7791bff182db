/*
 * Defines a workflow with a Status flag and an int version; WorkFlowTypeID and WorkFormID sit
 * beside their references without syncing, and WorkFlowInfos starts empty, the first link of the
 * WorkFlow, WorkFlowInfo, GooFlow chain.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class WorkFlow
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual bool Status { get; set; }
        public virtual int version { get; set; }
        public virtual int WorkFlowTypeID { get; set; }
        public virtual int WorkFormID { get; set; }
        public virtual WorkFlowType WorkFlowType { get; set; }
        public virtual WorkForm WorkForm { get; set; }
        public virtual IList<WorkFlowInfo> WorkFlowInfos { get; set; } = new List<WorkFlowInfo>();
    }
}
