/*
 * Models a department tree: PID and parent both point upward but nothing here keeps them in step,
 * and children and Users start as empty lists, so a new instance has no null collections.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class Department
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual int PID { get; set; }
        public virtual Department parent { get; set; }
        public virtual IList<Department> children { get; set; } = new List<Department>();
        public virtual IList<User> Users { get; set; } = new List<User>();

        public Department() { }
        public Department(string name) { Name = name; }
    }
}
