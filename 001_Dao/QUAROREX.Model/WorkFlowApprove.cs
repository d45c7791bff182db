/*
 * Records one approval entry tied to a Node, a WorkFlowInfo, two users and an optional parent
 * entry; unlike most models here it keeps only object references, with no integer ID beside them.
 */
namespace QUAROREX.Model
{
    public class WorkFlowApprove
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string Title { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual string DataID { get; set; }
        public virtual string Info { get; set; }
        /// <summary>
        /// The four times are plain strings, so no format or ordering is enforced.
        /// </summary>
        public virtual string BeginTime { get; set; }
        public virtual string EndTime { get; set; }
        public virtual string SubTime { get; set; }
        public virtual string RegTime { get; set; }
        public virtual bool OverFlag { get; set; }
        public virtual int TypeFlag { get; set; }
        public virtual Node Node { get; set; }
        public virtual User SubUser { get; set; }
        public virtual User RegUser { get; set; }
        public virtual WorkFlowInfo WorkFlowInfo { get; set; }
        public virtual WorkFlowApprove parent { get; set; }
    }
}
