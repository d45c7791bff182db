/*
 * Holds a named position with description and remarks; Users starts empty and is not linked by
 * code here to User.Positions or User.PositionsID.
 */
using System.Collections.Generic;

namespace QUAROREX.Model
{
    public class Positions
    {
        public virtual int ID { get; set; }
        public virtual bool DelFlag { get; set; }
        public virtual string Name { get; set; }
        public virtual string description { get; set; }
        public virtual string Remarks { get; set; }
        public virtual IList<User> Users { get; set; } = new List<User>();

        public Positions() { }
        public Positions(string name) { Name = name; }
    }
}
