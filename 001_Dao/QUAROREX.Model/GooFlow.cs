/*
 * Holds one flow diagram of a WorkFlowInfo, keeping nodes, lines and areas both as the strings
 * nodes_, lines_ and areas_ and as lists that start empty; this class neither converts between the
 * two nor syncs WorkFlowInfoID with WorkFlowInfo.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class GooFlow
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string title { get; set; }
        public virtual string Param { get; set; }
        public virtual string nodes_ { get; set; }
        public virtual string lines_ { get; set; }
        public virtual string areas_ { get; set; }
        public virtual int initNum { get; set; }
        public virtual int WorkFlowInfoID { get; set; }
        public virtual WorkFlowInfo WorkFlowInfo { get; set; }
        public virtual IList<Node> Nodes { get; set; } = new List<Node>();
        public virtual IList<Line> Lines { get; set; } = new List<Line>();
        public virtual IList<Area> Areas { get; set; } = new List<Area>();
    }
}
