/*
 * Sits between WorkFlow and GooFlow: WorkFlowID and WorkFlow both name the owner without syncing,
 * its own version is separate from WorkFlow.version, and GooFlows starts empty.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class WorkFlowInfo
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual int version { get; set; }
        public virtual int WorkFlowID { get; set; }
        public virtual WorkFlow WorkFlow { get; set; }
        public virtual IList<GooFlow> GooFlows { get; set; } = new List<GooFlow>();
    }
}
