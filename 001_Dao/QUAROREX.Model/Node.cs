/*
 * Holds one node of a GooFlow diagram: key, name, type, a layout box of doubles, and ID and name
 * strings for users, departments, stations and positions; GooFlow points back to the diagram,
 * while GooFlow.Nodes is a separate list.
 */
namespace QUAROREX.Model
{
    public class Node
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        /// <summary>
        /// Every string property starts as an empty string, so a new Node has no null text.
        /// </summary>
        public virtual string key_ { get; set; } = "";
        public virtual string name { get; set; } = "";
        public virtual string type { get; set; } = "";
        public virtual string JionType { get; set; } = "";
        public virtual string QUAROREX_Black { get; set; } = "";
        public virtual string QUAROREX_Next { get; set; } = "";
        public virtual string QUAROREX_Over { get; set; } = "";
        /// <summary>
        /// Each IDs string has a matching Names string further down; they are set independently, so
        /// nothing here checks that they agree.
        /// </summary>
        public virtual string UserIDs { get; set; } = "";
        public virtual string DepartmentIDs { get; set; } = "";
        public virtual string StationIDs { get; set; } = "";
        public virtual string PositionsIDs { get; set; } = "";
        public virtual string UserNames { get; set; } = "";
        public virtual string DepartmentNames { get; set; } = "";
        public virtual string StationNames { get; set; } = "";
        public virtual string PositionsNames { get; set; } = "";
        public virtual string Require { get; set; } = "";
        public virtual string Step { get; set; } = "";
        public virtual double left_ { get; set; }
        public virtual double top_ { get; set; }
        public virtual double width { get; set; }
        public virtual double height { get; set; }
        public virtual bool alt_ { get; set; }
        public virtual GooFlow GooFlow { get; set; }
    }
}
